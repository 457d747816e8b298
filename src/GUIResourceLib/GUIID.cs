namespace DSS.GUIResourceLib
{
    /// <summary>Ids of the screen texts in the string table.</summary>
    public static class GUIID
    {
        /// <summary>Question whether to encrypt every item of a folder ({0} = folder name).</summary>
        public const int COMPLETE_ENCRYPT_FOLDER = 2001;
        /// <summary>Caption of the folder encryption question.</summary>
        public const int ENCRYPT_FOLDER = 2002;
        /// <summary>Question whether to replace an existing file on restore ({0} = file name).</summary>
        public const int FILE_ALREADY_EXIST_AUTO_RENAME = 2003;
        /// <summary>The restore command.</summary>
        public const int RESTORE = 2004;
    }
}
