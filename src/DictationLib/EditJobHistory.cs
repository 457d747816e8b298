using System;

namespace DSS.DictationLib
{
    /// <summary>One entry of a work item's edit history.</summary>
    [Serializable]
    public class EditJobHistory
    {
        /// <summary>Who caused the edit.</summary>
        public enum HistoryKind
        {
            None,
            System,
            Setting
        }

        /// <summary>What was edited (stored as its number).</summary>
        public enum JobKind
        {
            None,
            Invalid,
            Send,
            Reservation,
            Redirect,
            ChangeEmergency,
            LevelupPriority,
            LittleOrLong,
            ChangeWordProcessStatus,
            RecordingComment,
            InstructionComment,
            DialingNumber,
            ChangeOptionItem,
            JobKind_DeviceTransfer
        }

        public HistoryKind Category { get; set; }
        public JobKind Kind { get; set; }
        public DateTime EditDate { get; set; }
        public UserInfo Editor { get; set; }
        public object OriginalValue { get; set; }
        public object AfterValue { get; set; }
        public object AdditionalValue { get; set; }
    }

    /// <summary>A user on a host.</summary>
    [Serializable]
    public class UserInfo
    {
        public UserInfo(string hostName, string userName)
        {
            this.HostName = hostName;
            this.UserName = userName;
        }

        public string HostName { get; private set; }
        public string UserName { get; private set; }
    }

    /// <summary>How a reply to a work item is encrypted, and its password.</summary>
    [Serializable]
    public class ReplyEncryption
    {
        /// <summary>Where the encryption setting comes from.</summary>
        public enum EncryptionPlace
        {
            NoUse,
            FolderPlace,
            PAPlace,
            EncryptionFixed,
            EncryptionNoFixed
        }

        public ReplyEncryption(EncryptionPlace place, string password)
        {
            this.EncryptionType = place;
            this.Password = password;
        }

        public EncryptionPlace EncryptionType { get; private set; }
        public string Password { get; private set; }
    }
}
