// Stand-in for the audio format library's header access: reads and writes the header fields of a
// dictation file (DssFile layout) that the callers use.
using System;
using System.IO;
using System.Linq;

namespace DSS.DssFormat
{
    internal sealed class DssHeaderControl : IDisposable
    {
        private readonly string path;
        private readonly DssFile file;

        private DssHeaderControl(string path, DssFile file)
        {
            this.path = path;
            this.file = file;
        }

        /// <summary>Header of the dictation file at path; null when it is not a dictation file.</summary>
        /// <param name="remoteVpn">Remote access over VPN; files are local here.</param>
        public static DssHeaderControl GetHeaderControl(string path, bool remoteVpn)
        {
            return DssFile.IsDssFile(path) ? new DssHeaderControl(path, DssFile.Load(path)) : null;
        }

        /// <summary>Registration flag; setting it writes the file at once.</summary>
        public DssAttributeFlag AttributeFlag
        {
            get { return this.GetField("AttributeFlag", DssAttributeFlag.COMPLETE); }
            set { this.SetField("AttributeFlag", value.ToString()); }
        }

        /// <summary>Author ID; empty when the header has none.</summary>
        public string AuthorID
        {
            get { return this.file.Fields.TryGetValue("AuthorID", out string text) ? text : string.Empty; }
        }

        /// <summary>Index marks (positions in milliseconds); setting them writes the file at once.</summary>
        public int[] IndexMarks
        {
            get { return this.SplitField("IndexMark").Select(int.Parse).ToArray(); }
            set { this.SetField("IndexMark", string.Join(",", value)); }
        }

        /// <summary>Verbal comments (start-end in milliseconds); setting them writes the file at once.</summary>
        public DssVerbalComment[] VerbalComments
        {
            get
            {
                return this.SplitField("VerbalComment").Select(text => text.Split('-'))
                    .Select(span => new DssVerbalComment(int.Parse(span[0]), int.Parse(span[1]))).ToArray();
            }
            set { this.SetField("VerbalComment", string.Join(",", value.Select(c => c.StartTime + "-" + c.EndTime))); }
        }

        /// <summary>Format from the header, else from the extension.</summary>
        public DssFileFormat FileFormat
        {
            get
            {
                DssFileFormat byExtension = string.Equals(Path.GetExtension(this.path), ".ds2", StringComparison.OrdinalIgnoreCase)
                    ? DssFileFormat.DS2 : DssFileFormat.DSS;
                return this.GetField("FileFormat", byExtension);
            }
        }

        public DssStatusWord StatusWord { get { return this.GetField("StatusWord", DssStatusWord.NONE); } }

        public DssProcessWord ProcessWord { get { return this.GetField("ProcessWord", DssProcessWord.NONE); } }

        /// <summary>Recording length in milliseconds.</summary>
        public int RecTimeLength { get { return (int)this.file.DurationMs; } }

        /// <summary>Nothing is held open: the file is read once and written on each change.</summary>
        public void Dispose()
        {
        }

        private string[] SplitField(string key)
        {
            return this.file.Fields.TryGetValue(key, out string text) && text.Length > 0 ? text.Split(',') : new string[0];
        }

        private void SetField(string key, string value)
        {
            this.file.Fields[key] = value;
            this.file.Save(this.path);
        }

        private T GetField<T>(string key, T missing) where T : struct
        {
            T value;
            return this.file.Fields.TryGetValue(key, out string text) && Enum.TryParse(text, out value) ? value : missing;
        }
    }
}
