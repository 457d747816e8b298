// Stand-in for the audio format library's header access: reads and writes the header fields of a
// dictation file (DssFile layout) that the callers use.
using System;
using System.IO;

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
            set
            {
                this.file.Fields["AttributeFlag"] = value.ToString();
                this.file.Save(this.path);
            }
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

        private T GetField<T>(string key, T missing) where T : struct
        {
            T value;
            return this.file.Fields.TryGetValue(key, out string text) && Enum.TryParse(text, out value) ? value : missing;
        }
    }
}
