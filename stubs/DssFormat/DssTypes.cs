// Stand-in for the audio format library's value types (file format, header words, priority,
// licence, quality, option items, verbal comments).
using System;

namespace DSS.DssFormat
{
    /// <summary>Audio file format (stored in management files as its number).</summary>
    public enum DssFileFormat
    {
        Unknown = 0,
        UNKWOWN = Unknown,
        DSS,
        DS2,
        WAV,
        WMA,
        MP3
    }

    /// <summary>Registration flag in a dictation header.</summary>
    public enum DssAttributeFlag
    {
        COMPLETE,
        TARGET
    }

    /// <summary>Recording state word in a dictation header.</summary>
    public enum DssStatusWord
    {
        NONE,
        COMPLETE
    }

    /// <summary>Process word in a dictation header.</summary>
    public enum DssProcessWord
    {
        NONE,
        IDLE
    }

    /// <summary>Priority of a dictation.</summary>
    public enum DssPriorityStatus
    {
        Normal,
        Urgently
    }

    /// <summary>Licensee that recorded a dictation.</summary>
    public enum DssLicenseID
    {
        NotUsed,
        DESPLAYER2000,
        DESPLAYER2002,
        DESPLAYER2004
    }

    /// <summary>Object word of a dictation header.</summary>
    public enum DssObjectWord
    {
    }

    /// <summary>Recording quality (stored in management files as its number).</summary>
    public enum DssQuality
    {
        BusinessIndividuals
    }

    /// <summary>Result of encrypting or decrypting a dictation file.</summary>
    public enum DssCryptResult
    {
        Success,
        InvalidPassword,
        InvalidFile,
        Cancel
    }

    /// <summary>Progress callback of encryption/decryption; returning 1 aborts.</summary>
    public delegate byte DssCryptCallback(int progress, int param);

    /// <summary>One option item (label id and value) of a dictation.</summary>
    [Serializable]
    public struct DssOptionItem
    {
        public string Id;
        public string Name;
    }

    /// <summary>Quality details of a recording.</summary>
    [Serializable]
    public struct DssQualityDetail
    {
        public DssQuality Quality;
        public int SamplesPerSec;
        public int BitsPerSec;
        public int BitsPerSample;
        public int Channels;
    }

    /// <summary>A verbal comment: start and end position.</summary>
    [Serializable]
    public struct DssVerbalComment
    {
        public DssVerbalComment(int startTime, int endTime)
        {
            this.StartTime = startTime;
            this.EndTime = endTime;
        }

        public int StartTime;
        public int EndTime;
    }
}
