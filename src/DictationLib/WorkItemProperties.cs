/*
 * Declares the kinds, locations, steps and states of a work item, and the serializable property
 * set of one dictation or document. The copy constructor first copies every field of
 * WorkItemProperties by reflection, then replaces the XML document and four collections with
 * copies of their own, so that editing a copy's history, marks, options or comments leaves the
 * source untouched. FilePath is combined from folder and file name and also serves as the item's
 * hash key. DictationReference and DocumentReference are built only by copying an existing
 * property set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DSS.DssFormat;

namespace DSS.DictationLib
{
    /// <summary>Marks a class that manages one work item (dictation or document).</summary>
    public interface IWorkItem
    {
    }

    /// <summary>Kind of a work item.</summary>
    public enum WorkItemKind
    {
        /// <summary>
        /// Unknown is 0, the default, so an instance built without a kind reports Unknown.
        /// </summary>
        Unknown,
        Dictation,
        Document
    }

    /// <summary>Where a work item lies.</summary>
    public enum LocationStatus
    {
        Unknown,
        On_Network
    }

    /// <summary>Production step of a dictation (stored as its number).</summary>
    public enum DictationProcess
    {
        /// <summary>
        /// Values follow declaration order from 0 (Recording 0 up to WaitAssignment 7), so
        /// inserting or reordering members changes what stored numbers mean.
        /// </summary>
        Recording,
        WaitTranscription,
        Transcription,
        WaitCheckout,
        Checkout,
        Checkin,
        Confirmation,
        WaitAssignment
    }

    /// <summary>Work state of a dictation (stored as its number).</summary>
    public enum DictationStatus
    {
        /// <summary>
        /// Numbered from 0 in order (None 0 up to Failed 5); reordering changes the meaning of
        /// stored values.
        /// </summary>
        None,
        New,
        Revision,
        InProgress,
        Completed,
        Failed
    }

    /// <summary>
    /// Properties of one dictation or document, as held in its management file.
    /// </summary>
    [Serializable]
    public class WorkItemProperties
    {
        /// <summary>
        /// Left out of binary serialization, so a deserialized instance has XmlDoc null until it is
        /// set again.
        /// </summary>
        [NonSerialized]
        private XmlDocument xmlDoc;

        public WorkItemProperties()
        {
        }

        public WorkItemProperties(WorkItemKind kind)
        {
            this.ObjectKind = kind;
        }

        /// <summary>Copy; the document and the collections are copied too.</summary>
        public WorkItemProperties(WorkItemProperties source)
        {
            // The source must not be null. After this step, other reference values such as Author,
            // LastSentInfo or ReplyEncryption are shared with the source.
            this.MemberwiseCopyFrom(source);
            // XmlNode.Clone copies the whole node tree, so edits to the copy's document do not
            // reach the source's.
            this.xmlDoc = source.xmlDoc == null ? null : (XmlDocument)source.xmlDoc.Clone();
            // The queue itself is new, but its EditJobHistory entries are the same objects as the
            // source's.
            this.EditHistory = source.EditHistory == null ? null : new Queue<EditJobHistory>(source.EditHistory);
            this.IndexMark = source.IndexMark == null ? null : new List<int>(source.IndexMark);
            this.OptionItemData = source.OptionItemData == null ? null : new Queue<DssOptionItem>(source.OptionItemData);
            this.VerbalComment = source.VerbalComment == null ? null : new List<DssVerbalComment>(source.VerbalComment);
        }

        private void MemberwiseCopyFrom(WorkItemProperties source)
        {
            // Only the fields of WorkItemProperties are enumerated, including auto-property
            // backing fields such as ObjectKind's; a subclass field would be skipped, but the two
            // subclasses here declare none.
            foreach (System.Reflection.FieldInfo field in typeof(WorkItemProperties).GetFields(
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                field.SetValue(this, field.GetValue(source));
            }
        }

        /// <summary>Key of this item in a folder's item table: its file path.</summary>
        public string GetHashKey()
        {
            // Two items with the same folder and file name give the same key.
            return this.FilePath;
        }

        public XmlDocument XmlDoc { get { return this.xmlDoc; } set { this.xmlDoc = value; } }
        /// <summary>
        /// Set only by the constructors, through the reflective copy in the copy constructor.
        /// </summary>
        public WorkItemKind ObjectKind { get; private set; }
        /// <summary>
        /// Null parts count as empty: FolderPath "C:\Tray\A" with FileName "x.dss" gives
        /// "C:\Tray\A\x.dss", and a null FolderPath gives just "x.dss".
        /// </summary>
        public string FilePath { get { return System.IO.Path.Combine(this.FolderPath ?? string.Empty, this.FileName ?? string.Empty); } }
        public UserInfo Author { get; set; }
        public string AuthorID { get; set; }
        public DateTime BackupDate { get; set; }
        public DateTime CompletedDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime DeletedDate { get; set; }
        public DictationProcess DictationProcess { get; set; }
        public DictationStatus DictationStatus { get; set; }
        public DateTime DownloadDate { get; set; }
        public Queue<EditJobHistory> EditHistory { get; set; }
        public string EncryptedLocation { get; set; }
        public DssFileFormat FileFormat { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string FolderPath { get; set; }
        public DateTime ForwardDate { get; set; }
        public Guid GUID { get; set; }
        public List<int> IndexMark { get; set; }
        public string InstructionCommentName { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IsLocked { get; set; }
        public int JobNumber { get; set; }
        public DateTime LastMovedDate { get; set; }
        public Delivery LastSentInfo { get; set; }
        public DssLicenseID LicenseID { get; set; }
        public string LinkFilePath { get; set; }
        public LocationStatus Location { get; set; }
        public string Notes { get; set; }
        public Queue<DssOptionItem> OptionItemData { get; set; }
        public string OriginalLocation { get; set; }
        public int PlaybackPosition { get; set; }
        public int PriorityLevel { get; set; }
        public DssPriorityStatus PriorityStatus { get; set; }
        public DssQualityDetail QualityDetail { get; set; }
        public int RebuildManagefile { get; set; }
        public Delivery ReceiveInfo { get; set; }
        public int RecordingTime { get; set; }
        public ReplyEncryption ReplyEncryption { get; set; }
        public Delivery SendReservationInfo { get; set; }
        public DateTime TranscriptionCompletedDate { get; set; }
        public DateTime TranscriptionStartedDate { get; set; }
        public UserInfo Transcriptionist { get; set; }
        public string TypistID { get; set; }
        public List<DssVerbalComment> VerbalComment { get; set; }
        public bool VoiceRecognition { get; set; }
        public string WorkTypeID { get; set; }
    }

    /// <summary>A dictation as a work item.</summary>
    [Serializable]
    public class DictationReference : WorkItemProperties
    {
        /// <summary>
        /// ObjectKind is copied from item, not set to Dictation here.
        /// </summary>
        public DictationReference(WorkItemProperties item) : base(item)
        {
        }
    }

    /// <summary>A document as a work item.</summary>
    [Serializable]
    public class DocumentReference : WorkItemProperties
    {
        /// <summary>
        /// ObjectKind is copied from item, not set to Document here.
        /// </summary>
        public DocumentReference(WorkItemProperties item) : base(item)
        {
        }
    }
}
