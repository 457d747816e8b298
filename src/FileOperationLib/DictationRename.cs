using System.Collections;
using System.Collections.Generic;
using System.IO;
using DSS.DictationLib;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// File name of a dictation after the download rename format: the format's field codes
    /// (0 original name, 1 author ID, 2 work type ID, 3 job number, 4 recording date and time)
    /// joined by the separator (a character code; 0 for none), with the item's extension.
    /// </summary>
    internal class DictationRename
    {
        private ArrayList format;
        private uint separator;

        internal DictationRename(ArrayList format, uint separator)
        {
            this.format = format;
            this.separator = separator;
        }

        /// <summary>The item's file name made from the format; the item's own name when there is no format.</summary>
        internal string GetFileName(DictationReference item)
        {
            if (this.format == null || this.format.Count == 0)
            {
                return item.FileName;
            }
            List<string> parts = new List<string>();
            foreach (object element in this.format)
            {
                string part;
                switch (System.Convert.ToUInt32(element))
                {
                    case 1:
                        part = item.AuthorID;
                        break;
                    case 2:
                        part = item.WorkTypeID;
                        break;
                    case 3:
                        part = item.JobNumber.ToString("D7");
                        break;
                    case 4:
                        part = item.CreatedDate.ToString("yyyyMMddHHmmss");
                        break;
                    default:
                        part = Path.GetFileNameWithoutExtension(item.FileName);
                        break;
                }
                if (!string.IsNullOrEmpty(part))
                {
                    parts.Add(part);
                }
            }
            string sep = this.separator == 0 ? string.Empty : ((char)this.separator).ToString();
            return string.Join(sep, parts) + Path.GetExtension(item.FileName);
        }
    }
}
