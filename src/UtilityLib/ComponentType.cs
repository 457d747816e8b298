namespace DSS.UtilityLib
{
    /// <summary>Module of the program that is running.</summary>
    public enum ComponentType
    {
        /// <summary>Not set.</summary>
        None,
        /// <summary>Dictation module.</summary>
        DictationModule,
        /// <summary>Transcription module.</summary>
        TranscriptionModule,
    }
}
