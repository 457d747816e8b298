namespace DSS.FileOperationLib
{
    /// <summary>
    /// Module that started the library (decides which trays are handled).
    /// </summary>
    public enum ModuleType
    {
        /// <summary>Dictation / transcription module (dictation tray)</summary>
        TranscriptionModule,
        /// <summary>Document module (document tray)</summary>
        DSSDocumentModule,
    }
}
