using OptionManagement;

namespace DSS.FolderLib
{
    /// <summary>Path of a referenced folder.</summary>
    public class FolderPathInfo
    {
        public FolderPathInfo(string path) { this.PathIs = path; }
        public string PathIs { get; private set; }
        public override string ToString() { return this.PathIs; }
    }

    /// <summary>Display name of a referenced folder.</summary>
    public class FolderNameInfo
    {
        public FolderNameInfo(string name) { this.NameIs = name; }
        public string NameIs { get; set; }
    }

    /// <summary>Whether the folder is in use.</summary>
    public class FolderEnabled
    {
        public FolderEnabled(bool enabled) { this.Enabled = enabled; }
        public bool Enabled { get; private set; }
    }

    /// <summary>Password of the folder's automatic encryption.</summary>
    public class FolderPassword
    {
        public FolderPassword(string password)
        {
            this.PasswordIs = password;
            this.Enabled = !string.IsNullOrEmpty(password);
        }
        public bool Enabled { get; private set; }
        public string PasswordIs { get; private set; }
    }

    /// <summary>Items copied into the folder are encrypted.</summary>
    public class FolderAutoEncryption
    {
        public FolderAutoEncryption(bool enabled) { this.Enabled = enabled; }
        public bool Enabled { get; private set; }
    }

    /// <summary>Items downloaded into the folder are converted to Format.</summary>
    public class FolderAutoConversion
    {
        public FolderAutoConversion(bool enabled, AudioFormat format, bool originalDeletion)
        {
            this.Enabled = enabled;
            this.Format = format;
            this.OriginalDeletion = originalDeletion;
        }
        public bool Enabled { get; private set; }
        public AudioFormat Format { get; private set; }
        /// <summary>The original is deleted after the conversion.</summary>
        public bool OriginalDeletion { get; private set; }
    }

    /// <summary>Items downloaded into the folder are also copied to the backup folder.</summary>
    public class FolderAutoBackup
    {
        public FolderAutoBackup(bool enabled) { this.Enabled = enabled; }
        public bool Enabled { get; private set; }
    }

    /// <summary>The folder takes part in auto download.</summary>
    public class FolderAutoDownload
    {
        public FolderAutoDownload(bool enabled) { this.Enabled = enabled; }
        public bool Enabled { get; private set; }
    }
}
