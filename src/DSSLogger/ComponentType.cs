namespace DSS.DSSLogger
{
    /// <summary>Module whose logging is switched on or off.</summary>
    public enum ComponentType
    {
        /// <summary>Dictation module.</summary>
        DictationModule,
        /// <summary>Transcription module.</summary>
        TranscriptionModule,
    }
}
