/*
 * Manages the XML management file that sits beside one audio or document file, named by appending
 * the management extension to that file's full path. Each instance holds one XmlDocument in
 * memory. LoadFromManageFile fills it from disk, and the properties read or write single elements
 * under /root/dictation or /root/document, creating missing elements on write. Save,
 * Save(WorkItemProperties) and SaveAll write the document back with retries.
 * LoadFromManageFile(out) and SaveAll copy every property between the document and a
 * WorkItemProperties and hand that object the same XmlDocument instance. Lock and Unlock wrap
 * access in a named mutex derived from the management file path.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;

using DSS.DssFormat;
using DSS.DictationLib;
using Log = DSS.FileOperationLib.Log;

namespace DSS.DictationXMLLib
{
    /// <summary>
    /// １つの音声/文書ファイルにた対する、見出し情報ファイル
    /// </summary>
    internal class DictationXML : IWorkItem
    {
        #region メンバー定数
        /// <summary>
        /// Passed as the class tag in every Log.Logging call below, together with the member name,
        /// so each logged failure can be traced to the accessor or helper that raised it.
        /// </summary>
        protected const string className = "DictationXML";

        /// <summary>
        /// Relative schema paths joined onto Application.StartupPath in ValidateDictationXML(). The
        /// dictation schema is used when objectKind is Dictation and the document schema for every
        /// other kind, so the schema files must ship in a Schema folder next to the executable for
        /// validation to run at all.
        /// </summary>
        private const string SCHEMA_DICTATION = @"Schema\dictation.xsd";
        private const string SCHEMA_DOCUMENT = @"Schema\document.xsd";

        // XMLファイル保存時のリトライ時間（ミリ秒）
        private const int XML_RETRY_WAIT_TIME = 100;

        // XMLファイル保存時のリトライ回数
        private const int XML_RETRY_MAX_COUNT = 6;

        /// <summary>
        /// Appended to the full audio or document path by GetManagementFileName, so the management
        /// file always lives in the same folder and keeps the whole original name, extension
        /// included. It is internal static, so other code in the assembly can build the same
        /// management file name without creating an instance.
        /// </summary>
        internal static string MANAGE_FILE_EXT = ".xml";
        #endregion

        #region XMLファイルの読み込み状況列挙型
        /// <summary>
        /// Result of LoadFromManageFileEx. Minoza is returned only when the full load succeeded and
        /// workItem is filled. NotFound covers a missing or unparsable file, and also a file that
        /// parses with the matching system name but still failed the full load. NotApplicable means
        /// the XML parsed but its system name did not match.
        /// </summary>
        public enum LoadXMLFileType
        {
            Minoza,
            NotFound,
            NotApplicable
        }
        #endregion

        #region メンバー変数
        /// <summary>
        /// 備忘録ファイル種別
        /// </summary>
        protected WorkItemKind objectKind;

        /// <summary>
        /// 音声/文書ファイルパス
        /// </summary>
        protected string fileName;

        /// <summary>
        /// 音声/文書ファイルの保存ディレクトリパス
        /// </summary>
        protected string folderPath;

        /// <summary>
        /// 排他ロック用のミューテックス
        /// </summary>
        protected System.Threading.Mutex mutexObject;
        #endregion

        #region 内部変数
        /// <summary>
        /// XmlSchema検証フラグ
        /// </summary>
        private bool isCheckValidate;  // inner use
        #endregion

        #region メンバー読み取り専用変数
        /// <summary>
        /// 見出し情報ファイルパス
        /// </summary>
        internal readonly string myFileName;
        #endregion

        #region メンバー変数
        /// <summary>
        /// 見出し情報のXMLドキュメント
        /// </summary>
        private XmlDocument myXmlDocument;
        #endregion

        /// <summary>
        /// 音声/文書ファイルにて使用する排他キーロック用のインスタンスを生成
        /// </summary>
        public void Lock()
        {
            // Builds a mutex name from the management file path, so every instance working on the
            // same file, in this or another process, contends for one named mutex. Directory
            // separators become underscores because the system treats a backslash in a mutex name
            // as a namespace separator. For example, C:\jobs\a.dss.xml becomes C:_jobs_a.dss.xml.
            string mutexName = myFileName.Replace(System.IO.Path.DirectorySeparatorChar, '_');
            // Names longer than 260 characters are cut to their first 260. Two long paths that
            // agree on those characters therefore share one mutex and block each other.
            if (mutexName.Length > 260)
            {
                mutexName = mutexName.Substring(0, 260);
            }

            // initiallyOwned is false, so ownership comes only from the WaitOne call that follows.
            // The field must stay set until Unlock, which releases, closes and clears it.
            mutexObject = new System.Threading.Mutex(false, mutexName);
            // Blocks with no timeout until the mutex is free. If a thread that held it ended
            // without releasing it, WaitOne still acquires the mutex but throws
            // AbandonedMutexException, which reaches the caller of Lock.
            mutexObject.WaitOne();
        }

        /// <summary>
        /// 音声/文書ファイルにて使用していたロックオブジェクトを解放
        /// </summary>
        public void Unlock()
        {
            // Must run on the thread that called Lock, because ReleaseMutex throws when the
            // calling thread does not own the mutex. Calling Unlock without a prior Lock reaches
            // this line with a null field.
            mutexObject.ReleaseMutex();
            // Close releases this instance's handle; the named mutex lives on while any other
            // handle to it is open. Clearing the field lets a later Lock create a fresh Mutex
            // object.
            mutexObject.Close();
            mutexObject = null;
        }

        #region プロパティ
        /// <summary>
        /// Decides which root, /root/dictation or /root/document, every XPath helper uses. A load
        /// that parses the file overwrites it from the document, so a value set before
        /// LoadFromManageFile only matters when the load fails before that point.
        /// </summary>
        public WorkItemKind ObjectKind
        {
            get { return objectKind; }
            set { objectKind = value; }
        }

        /// <summary>
        /// Reads or writes the target_file element under the object root. The getter returns null
        /// when the element is missing and an empty string when it is present but empty. The setter
        /// creates the element on demand because force is true.
        /// </summary>
        public string FileName
        {
            get
            {
                return GetSimpleNodeText(XPATH_DICTATION_TARGET_NAME);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_TARGET_NAME, value, true);
            }
        }

        /// <summary>
        /// Stored in the targe_path element, spelled as in the XPath constant. Both conversion
        /// helpers return their input unchanged, so the text holds the path exactly as given, and
        /// null means the element is absent.
        /// </summary>
        public string FolderPath
        {
            get
            {
                string pathString = GetSimpleNodeText(XPATH_DICTATION_TARGET_PATH);
                return PathNodeTextToPathString(pathString);
            }
            set
            {
                string pathString = PathStringToPathNodeText(value);
                SetSimpleNodeText(XPATH_DICTATION_TARGET_PATH, pathString, true);
            }
        }

        /// <summary>
        /// audio_format holds the enum's numeric value as unsigned decimal text. A missing or empty
        /// element reads as (DssFileFormat)0 without logging. Text that uint.Parse rejects, such as
        /// a negative number, is logged and also reads as 0.
        /// </summary>
        public DssFileFormat FileFormat
        {
            get
            {
                string nodeText = GetSimpleNodeText(XPATH_DICTATION_AUDIO_FORMAT);
                return NodeTextToDssFileFormat(nodeText);
            }
            set
            {
                string nodeText = DssFileFormatToNodeText(value);
                SetSimpleNodeText(XPATH_DICTATION_AUDIO_FORMAT, nodeText, true);
            }
        }

        /// <summary>
        /// Written as the Guid's default hyphenated form in upper case. A missing or empty element
        /// reads as Guid.Empty, and text the Guid constructor rejects is logged and also reads as
        /// Guid.Empty, so Empty cannot tell absent from corrupt.
        /// </summary>
        public Guid GUID
        {
            get
            {
                string guid = GetSimpleNodeText(XPATH_DICTATION_GUID);
                Guid obj = System.Guid.Empty;
                if (guid != null && guid != "")
                {
                    try
                    {
                        obj = new Guid(guid);
                    }
                    catch (Exception guidEx)
                    {
                        Log.Logging.Error(className, "GUID", guid, guidEx);
                    }
                }
                return obj;
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_GUID, value.ToString().ToUpper(), true);
            }
        }

        /// <summary>
        /// Missing or empty text reads as 0 without logging. Text that int.Parse rejects, such as
        /// 1.5 or a number above int.MaxValue, is logged and also reads as 0, so 0 covers a stored
        /// zero, an absent value and a bad one.
        /// </summary>
        public int PriorityLevel
        {
            get
            {
                string priorityLevel = GetSimpleNodeText(XPATH_DICTATION_PRIORITY_LEVEL);
                int obj = 0;
                if (priorityLevel != null && priorityLevel != "")
                {
                    try
                    {
                        obj = int.Parse(priorityLevel);
                    }
                    catch (Exception priorityEx)
                    {
                        Log.Logging.Error(className, "PriorityLevel", priorityLevel, priorityEx);
                    }
                }
                return obj;
            }
            set
            {
                string priorityLevel = value.ToString();
                SetSimpleNodeText(XPATH_DICTATION_PRIORITY_LEVEL, priorityLevel, true);
            }
        }

        /// <summary>
        /// Only the exact text 01 maps to Urgently. Every other value, including 00, a missing
        /// element and unexpected text, reads as Normal, and the setter writes either 01 or 00
        /// through DssPriorityStatusToNodeTexxt.
        /// </summary>
        public DssPriorityStatus PriorityStatus
        {
            get
            {
                string nodeText = GetSimpleNodeText(XPATH_DICTATION_PRIORITY_STATUS);
                return NodeTextToDssPriorityStatus(nodeText);
            }
            set
            {
                string nodeText = DssPriorityStatusToNodeTexxt(value);
                SetSimpleNodeText(XPATH_DICTATION_PRIORITY_STATUS, nodeText, true);
            }
        }

        /// <summary>
        /// Stored as 01 for true and 00 for false. Any text other than exactly 01, including a
        /// missing element, reads as false.
        /// </summary>
        public bool VoiceRecognition
        {
            get
            {
                string nodeText = GetSimpleNodeText(XPATH_DICTATION_VOICE_RECOGNITION);
                return NodeTextToVoiceRecognition(nodeText);
            }
            set
            {
                string nodeText = VoiceRecognitionToNodeText(value);
                SetSimpleNodeText(XPATH_DICTATION_VOICE_RECOGNITION, nodeText, true);
            }
        }

        /// <summary>
        /// Shares the delivery_send element with LastSentInfo. A write sets its status child to the
        /// reservation code. The getter returns null unless that child currently holds the same
        /// code, so only one of reservation, sent or failed can be stored at a time, and the last
        /// write wins.
        /// </summary>
        public Delivery SendReservationInfo
        {
            get
            {
                return GetSendReceiveInfo(XMLDATA_SEND_RESV, XPATH_DICTATION_DELIVERY_SEND);
            }
            set
            {
                SetSendReceiveInfo(value, XMLDATA_SEND_RESV, XPATH_DICTATION_DELIVERY_SEND);
            }
        }

        /// <summary>
        /// Tries the success code first and then the failure code. Only the second call passes the
        /// failure code, so only a record read back that way has Failed set, which lets callers
        /// tell a failed send from a successful one.
        /// </summary>
        public Delivery LastSentInfo
        {
            get
            {
                Delivery dilivery = GetSendReceiveInfo(XMLDATA_SEND_OK, XPATH_DICTATION_DELIVERY_SEND);
                if (dilivery == null)
                {
                    return GetSendReceiveInfo(XMLDATA_SEND_NG, XPATH_DICTATION_DELIVERY_SEND);
                }
                return dilivery;
            }
            set
            {
                // A non-null Delivery is stored with the failure code when its Failed flag is set
                // and with the success code otherwise. null takes the failure-code path, and
                // SetSendReceiveInfo then empties delivery_send, so no send record of any kind
                // remains.
                SetSendReceiveInfo(value, (value != null && !value.Failed) ? XMLDATA_SEND_OK : XMLDATA_SEND_NG, XPATH_DICTATION_DELIVERY_SEND);
            }
        }

        /// <summary>
        /// Lives in delivery_receive, which has no status child. The empty status string passed to
        /// the getter is never compared against a stored status. The setter needs a non-empty code
        /// to pass its own checks, so it passes the not-sent code, which is not written for this
        /// element.
        /// </summary>
        public Delivery ReceiveInfo
        {
            get
            {
                return GetSendReceiveInfo("", XPATH_DICTATION_DELIVERY_RECEIVE);
            }
            set
            {
                SetSendReceiveInfo(value, XMLDATA_SEND_NON, XPATH_DICTATION_DELIVERY_RECEIVE);
            }
        }

        /// <summary>
        /// Maps to the routing element. Its encryption child holds a small numeric code, and its
        /// password child holds text encrypted and decrypted through OptionManagement.Cryptogram by
        /// GetRoutingAttribute and SetRoutingAttribute.
        /// </summary>
        public ReplyEncryption RoutingAttribute
        {
            get
            {
                return GetRoutingAttribute();
            }
            set
            {
                SetRoutingAttribute(value);
            }
        }

        /// <summary>
        /// Exactly the text 1 reads as true. The text 0, any other text and a missing element all
        /// read as false, and the setter writes 1 or 0.
        /// </summary>
        public bool IsEncrypted
        {
            get
            {
                string obj = GetSimpleNodeText(XPATH_DICTATION_ENCRYPTED);
                if (obj != null)
                {
                    if (obj.CompareTo("1") != 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_ENCRYPTED, ((value == true) ? "1" : "0"), true);
            }
        }

        /// <summary>
        /// Plain text in instruction_comment, stored as given. null comes back when the element is
        /// absent and an empty string when it is present but empty, so callers can tell a cleared
        /// comment from one that was never set.
        /// </summary>
        public string InstructionCommentName
        {
            get
            {
                return GetSimpleNodeText(XPATH_DICTATION_INSTRUCTION);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_INSTRUCTION, value, true);
            }
        }

        /// <summary>
        /// Stored as given in work_type, with the same null-when-absent rule as the other plain
        /// text properties.
        /// </summary>
        public string WorkTypeID
        {
            get
            {
                return GetSimpleNodeText(XPATH_DICTATION_WORKTYPE_ID);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_WORKTYPE_ID, value, true);
            }
        }

        /// <summary>
        /// Dates go through DateTimeToString and StringToDateTime, which store
        /// yyyy-MM-ddTHH:mm:ss.fff. DateTime.MinValue is turned into null text on write, and an
        /// empty or malformed element reads back as DateTime.MinValue. MinValue therefore serves as
        /// the no-date value for this and every other date property.
        /// </summary>
        public DateTime CreatedDate
        {
            get
            {
                string dateString = GetSimpleNodeText(XPATH_DICTATION_CREATED_DATE);
                return StringToDateTime(dateString);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_CREATED_DATE, DateTimeToString(value), true);
            }
        }

        public DateTime CompletedDate
        {
            get
            {
                string dateString = GetSimpleNodeText(XPATH_DICTATION_COMPLETED_DATE);
                return StringToDateTime(dateString);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_COMPLETED_DATE, DateTimeToString(value), true);
            }
        }

        public DateTime DownloadDate
        {
            get
            {
                string dateString = GetSimpleNodeText(XPATH_DICTATION_DOWNLOADED_DATE);
                return StringToDateTime(dateString);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_DOWNLOADED_DATE, DateTimeToString(value), true);
            }
        }

        /// <summary>
        /// Reads and writes only the deleted_date child of deleted_info. The false flags tell
        /// GetDeletedInfo and SetDeletedInfo to leave the original_location child alone, and the
        /// setter still creates deleted_info when it is missing, even for MinValue.
        /// </summary>
        public DateTime DeletedDate
        {
            get
            {
                DateTime objPath;
                string s;
                GetDeletedInfo(true, out objPath, false, out s);
                return objPath;
            }
            set
            {
                SetDeletedInfo(true, value, false, "");
            }
        }

        /// <summary>
        /// Passing 1 as requestBackup makes the getter return DateTime.MinValue unless
        /// original_location/backup_status reads Backuped. It makes the setter write Backuped only
        /// for a real date and Other for MinValue. The empty name and path are never written,
        /// because their request flags are false.
        /// </summary>
        public DateTime BackupDate
        {
            get
            {
                DateTime objPath;
                string s, p;
                GetOriginalLocationInfo(1, true, out objPath, false, out s, false, out p);
                return objPath;
            }
            set
            {
                string s = "";
                string p = "";
                SetOriginalLocationInfo(1, true, value, false, s, false, p);
            }
        }

        /// <summary>
        /// Process and status share dictation_status. The getter asks only for the process. The
        /// setter passes a placeholder status of -1 with requestStatus false, so the status child
        /// keeps whatever it held.
        /// </summary>
        public DictationProcess DictationProcess
        {
            get
            {
                DictationProcess pr;
                DictationStatus st;
                GetDictationProcessStatus(true, out pr, false, out st);
                return pr;
            }
            set
            { 
                DictationStatus st = (DictationStatus)(-1); 
                SetDictationProcessStatus(true, value, false, st); 
            }
        }

        /// <summary>
        /// Mirror of DictationProcess: only the status child is read or written, and the -1
        /// placeholder process is ignored because requestProcess is false.
        /// </summary>
        public DictationStatus DictationStatus
        {
            get
            {
                DictationProcess pr;
                DictationStatus st;
                GetDictationProcessStatus(false, out pr, true, out st);
                return st;
            }
            set
            { 
                DictationProcess pr = (DictationProcess)(-1); 
                SetDictationProcessStatus(false, pr, true, value); 
            }
        }

        /// <summary>
        /// duration as decimal int text. Empty reads 0 without logging, and unparsable text is
        /// logged and reads 0.
        /// </summary>
        public int RecordingTime
        {
            get
            {
                string durationString = GetSimpleNodeText(XPATH_DICTATION_DURATION);
                int obj = 0;
                if (durationString != null && durationString != "")
                {
                    try
                    {
                        obj = int.Parse(durationString);
                    }
                    catch (Exception durationEx)
                    {
                        Log.Logging.Error(className, "RecordingTime", durationString, durationEx);
                    }
                }
                return obj;
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_DURATION, value.ToString(), true);
            }
        }

        /// <summary>
        /// Reads and writes file_size as decimal long text. LoadFromManageFile(out) does not copy
        /// this stored value; it measures the actual file on disk instead. SaveAll writes whatever
        /// size the WorkItemProperties holds.
        /// </summary>
        public long FileSize
        {
            get
            {
                string fileSizeString = GetSimpleNodeText(XPATH_DICTATION_FILESIZE);
                long obj = 0;
                if (fileSizeString != null && fileSizeString != "")
                {
                    try
                    {
                        obj = long.Parse(fileSizeString);
                    }
                    catch (Exception fileSizeEx)
                    {
                        Log.Logging.Error(className, "FileSize", fileSizeString, fileSizeEx);
                    }
                }
                return obj;
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_FILESIZE, value.ToString(), true);
            }
        }

        /// <summary>
        /// Reading can change the document. GetOptionItemData rebuilds option_item_info whenever
        /// its entries are misnumbered or incomplete, so even a getter call may leave the in-memory
        /// tree different from the file until the next save.
        /// </summary>
        public Queue<DssOptionItem> OptionItemData
        {
            get
            {
                return GetOptionItemData();
            }
            set
            {
                SetOptionItemData(value);
            }
        }

        /// <summary>
        /// Same read-and-repair behavior as OptionItemData, applied to index1, index2 and so on
        /// entries under index_mark, each holding one int position.
        /// </summary>
        public List<int> IndexMark
        {
            get
            {
                return GetIndexMarks();
            }
            set
            {
                SetIndexMarks(value);
            }
        }

        public DateTime TranscriptionStartedDate
        {
            get
            {
                string dateString = GetSimpleNodeText(XPATH_DICTATION_TRANS_START_DATE);
                return StringToDateTime(dateString);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_TRANS_START_DATE, DateTimeToString(value), true);
            }
        }

        public DateTime TranscriptionCompletedDate
        {
            get
            {
                string dateString = GetSimpleNodeText(XPATH_DICTATION_TRANS_COMPLETE_DATE);
                return StringToDateTime(dateString);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_TRANS_COMPLETE_DATE, DateTimeToString(value), true);
            }
        }

        /// <summary>
        /// The path is split into a folder part and a file name, stored as separate path and name
        /// children of linked_item. The getter joins them with the platform directory separator and
        /// returns null unless both are non-empty.
        /// </summary>
        public string LinkFilePath
        {
            get
            {
                return GetLinkedItemPath();
            }
            set
            {
                SetLinkedItemPath(value);
            }
        }

        /// <summary>
        /// Stored as host_name and user_name children of author. Reading returns null unless both
        /// are non-empty. Writing null empties the author element while keeping it.
        /// </summary>
        public UserInfo Author
        {
            get
            {
                return GetAuthorUserInfo();
            }
            set
            {
                SetAuthorUserInfo(value);
            }
        }

        /// <summary>
        /// Same storage and rules as Author, under the transcriptionist element.
        /// </summary>
        public UserInfo Transcriptionist
        {
            get
            {
                return GetTranscriptionistUserInfo();
            }
            set
            {
                SetTranscriptionistUserInfo(value);
            }
        }

        /// <summary>
        /// A getter call parses every operationN entry under edit_history. Like OptionItemData, it
        /// rewrites the whole element when any entry is misnumbered or dropped as invalid, so
        /// reading the history can renumber it in memory.
        /// </summary>
        public Queue<EditJobHistory> EditHistory
        {
            get
            {
                return GetEditJobHistory();
            }
            set
            {
                SetEditJobHistory(value);
            }
        }

        /// <summary>
        /// Lives in common_header/licensee_id as one of three fixed eight-digit codes. Unknown text
        /// or an absent node reads as NotUsed, and any enum value outside the three known ones is
        /// written as an empty string.
        /// </summary>
        public DssLicenseID LicenseID
        {
            get
            {
                return GetDssLicenseID();
            }
            set
            {
                SetDssLicenseID(value);
            }
        }

        /// <summary>
        /// Plain text in common_header/author_id. Reading builds the full path directly; writing
        /// creates common_header when it is missing.
        /// </summary>
        public string AuthorID
        {
            get
            {
                return GetAuthorID();
            }
            set
            {
                SetAuthorID(value);
            }
        }

        /// <summary>
        /// No element backs this property: the getter always returns 0 and the setter discards its
        /// value, so nothing about it is stored in or read from the file.
        /// </summary>
        public DssObjectWord ObjectWord
        {
            get
            {
                // undefined item
                return 0;
            }
            set
            {
                // undefined item
            }
        }

        /// <summary>
        /// Uses requestBackup -1, so the backup_status check is skipped on read and the status is
        /// left unchanged on write. The getter returns the file_path child, and the setter writes
        /// only that child.
        /// </summary>
        public string OriginalLocation
        {
            get
            {
                DateTime objPath;
                string s, p;
                GetOriginalLocationInfo(-1, false, out objPath, true, out s, true, out p);
                return s;
            }
            set
            {
                SetOriginalLocationInfo(-1, false, DateTime.MinValue, true, value, false, "");
            }
        }

        /// <summary>
        /// Stored in common_header/attribute_flag, where 00 means locked and FF means unlocked. Any
        /// other text, or a missing node, reads as unlocked.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return GetLockStatus();
            }
            set
            {
                SetLockStatus(value);
            }
        }

        /// <summary>
        /// Plain text in common_header/typist_id. It is null when absent, and writing creates
        /// common_header on demand.
        /// </summary>
        public string TypistID
        {
            get
            {
                return GetTypistID();
            }
            set
            {
                SetTypistID(value);
            }
        }

        /// <summary>
        /// Held in optional_header/quality_detail as quality, channel and three unit-suffixed rate
        /// children. The unit conversions live in the Get*String and Get*FromNodeString helpers.
        /// </summary>
        public DssQualityDetail QualityDetail
        {
            get
            {
                return GetDssQualityDetail();
            }
            set
            {
                SetDssQualityDetail(value);
            }
        }

        /// <summary>
        /// The comment child of optional_header. It is null when absent and stored verbatim, null
        /// included.
        /// </summary>
        public string Notes
        {
            get
            {
                return GetNotes();
            }
            set
            {
                SetNotes(value);
            }
        }

        /// <summary>
        /// optional_header/playback_position as an int. Missing or unparsable text reads as 0.
        /// </summary>
        public int PlaybackPosition
        {
            get
            {
                return GetPlaybackPosition();
            }
            set
            {
                SetPlaybackPosition(value);
            }
        }

        /// <summary>
        /// Same date rules as CreatedDate, in forwarded_date.
        /// </summary>
        public DateTime ForwardDate
        {
            get
            {
                string dateString = GetSimpleNodeText(XPATH_DICTATION_FORWARDED_DATE);
                return StringToDateTime(dateString);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_FORWARDED_DATE, DateTimeToString(value), true);
            }
        }

        /// <summary>
        /// Same date rules as CreatedDate, in last_moved_date.
        /// </summary>
        public DateTime LastMovedDate
        {
            get
            {
                string dateString = GetSimpleNodeText(XPATH_DICTATION_LASTMOVED_DATE);
                return StringToDateTime(dateString);
            }
            set
            {
                SetSimpleNodeText(XPATH_DICTATION_LASTMOVED_DATE, DateTimeToString(value), true);
            }
        }

        /// <summary>
        /// Same parse rules as PriorityLevel: empty reads 0 silently, and text int.Parse rejects is
        /// logged and reads 0.
        /// </summary>
        public int JobNumber
        {
            get
            {
                string jobString = GetSimpleNodeText(XPATH_DICTATION_JOB_NUMBER);
                int obj = 0;
                if (jobString != null && jobString != "")
                {
                    try
                    {
                        obj = int.Parse(jobString);
                    }
                    catch (Exception jobEx)
                    {
                        Log.Logging.Error(className, "JobNumber", jobString, jobEx);
                    }
                }
                return obj;
            }
            set
            {
                string priorityLevel = value.ToString();
                SetSimpleNodeText(XPATH_DICTATION_JOB_NUMBER, priorityLevel, true);
            }
        }

        /// <summary>
        /// Entries comment1, comment2 and so on under verbal_comment, each with start and end
        /// positions. Reading drops and renumbers bad entries as OptionItemData does.
        /// </summary>
        public List<DssVerbalComment> VerbalComment
        {
            get
            {
                return GetVerbalComment();
            }
            set
            {
                SetVerbalComment(value);
            }
        }

        /// <summary>
        /// A null value is stored as an empty string, so after any write the getter returns empty
        /// rather than null. Before the element exists, the getter still returns null.
        /// </summary>
        public string EncryptedLocation
        {
            get
            {
                return GetSimpleNodeText(XPATH_ENCRYPTED_LOCATION);
            }
            set
            {
                SetSimpleNodeText(XPATH_ENCRYPTED_LOCATION, (value == null) ? string.Empty : value, true);
            }
        }

        /// <summary>
        /// No element backs this property: the getter always reports LocationStatus.Unknown and the
        /// setter ignores its value.
        /// </summary>
        public LocationStatus Location
        {
            get
            {
                // undefined item
                return LocationStatus.Unknown;
            }
            set
            {
                // undefined item
            }
        }

        /// <summary>
        /// Stored as decimal text in rebuild_managefile. Empty text reads 0 without logging, and
        /// unparsable text is logged and reads 0.
        /// </summary>
        public int RebuildManagefile
        {
            get
            {
                int iVal = 0;
                string strVal = GetSimpleNodeText(XPATH_REBUILDMANAGEFILE);
                if (string.IsNullOrEmpty(strVal))
                {
                    return iVal;
                }
                try
                {
                    iVal = int.Parse(strVal);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "RebuildManagefile", strVal, ex);
                }
                return iVal;
            }
            set
            {
                SetSimpleNodeText(XPATH_REBUILDMANAGEFILE, value.ToString(), true);
            }
        }
        #endregion


        #region パス
        #region 音声/文書系ヘッダー
        /// <summary>
        /// ドキュメント用Xmlパス
        /// </summary>
        private string XPATH_DOCUMENT_ROOT = @"/document";
        /// <summary>
        /// Full paths are used for direct document queries. The short /name forms are either
        /// appended to a parent path or have their leading slash stripped with Substring(1) to
        /// become a child element name. Every short constant must therefore start with exactly one
        /// slash and name a single element.
        /// </summary>
        private string XPATH_DOCUMENT_ROOT_FULLPATH = @"/root/document";
        #endregion

        #region システム情報
        /// <summary>
        /// ヘッダールートXmlパス
        /// </summary>
        private string XPATH_ROOT = @"/root";

        /// <summary>
        /// システム名称XmlパスＩＮ
        /// </summary>
        private string XPATH_ROOT_SYSTEM_NAME = @"/root/system_name";

        /// <summary>
        /// Used, minus the slash, only as element names when MakeDefaultNodes builds a new
        /// document. IsMySystemFile reads the full /root/system_name form instead.
        /// </summary>
        private string XPATH_SYSTEM_NAME = @"/system_name";

        /// <summary>
        /// ファイルフォーマット
        /// </summary>
        private string XPATH_FILE_VERSION = @"/file_version";
        #endregion

        #region 音声系機能ヘッダー
        /// <summary>
        /// 音声用Xmlパス
        /// </summary>
        private string XPATH_DICTATION_ROOT = @"/dictation";
        /// <summary>
        /// GetSimpleNode, SetSimpleNodeText and every setter that creates a missing child start
        /// from this path or the document counterpart, chosen by objectKind. For example, GUID
        /// resolves to /root/dictation/guid for a dictation and /root/document/guid otherwise.
        /// </summary>
        private string XPATH_DICTATION_ROOT_FULLPATH = @"/root/dictation";

        /// <summary>
        /// 音声形式
        /// </summary>
        private string XPATH_DICTATION_AUDIO_FORMAT = @"/audio_format";

        /// <summary>
        /// TAGGING INFORMATION
        /// </summary>
        private string XPATH_DICTATION_GUID = @"/guid";

        /// <summary>
        ///優先度
        /// </summary>
        private string XPATH_DICTATION_PRIORITY_LEVEL = @"/priority_level";

        /// <summary>
        /// 優先指示
        /// </summary>
        private string XPATH_DICTATION_PRIORITY_STATUS = @"/priority";

        /// <summary>
        /// 音声認識
        /// </summary>
        private string XPATH_DICTATION_VOICE_RECOGNITION = @"/voice_recognition";

        /// <summary>
        ///  送信予約時情報
        /// </summary>
        private string XPATH_DICTATION_DELIVERY_SEND = @"/delivery_send";

        /// <summary>
        /// 受信時情報
        /// </summary>
        private string XPATH_DICTATION_DELIVERY_RECEIVE = @"/delivery_receive";

        /// <summary>
        /// 送信・受信プロトコルパス
        /// </summary>
        private string XPATH_DELIVERY_PROTOCOL = @"/protocol";

        /// <summary>
        /// 送信：成功・失敗ステータスパス
        /// </summary>
        private string XPATH_DELIVERY_STATUS = @"/status";

        /// <summary>
        /// メールコンテンツパス
        /// </summary>
        private string XPATH_DELIVERY_CONTENTS = @"/contents";

        /// <summary>
        /// メールサマリーパス
        /// </summary>
        private string XPATH_DICTATION_MAIL_SUMMARY = @"/mail";

        /// <summary>
        /// メールプロファイルID情報パス
        /// </summary>
        private string XPATH_MAIL_PROFILE_ID = @"/profile_id";

        /// <summary>
        /// メールプロファイル名情報パス
        /// </summary>
        private string XPATH_MAIL_PROFILE = @"/profile";

        /// <summary>
        /// メール送信先
        /// </summary>
        private string XPATH_MAIL_TO = @"/to";

        /// <summary>
        /// メール送信先
        /// </summary>
        private string XPATH_MAIL_TOLIST = @"/tolist";

        /// <summary>
        /// メール送信先(CC)
        /// </summary>
        private string XPATH_MAIL_CC = @"/cc";

        /// <summary>
        /// メール送信先(CC)
        /// </summary>
        private string XPATH_MAIL_CCLIST = @"/cclist";

        /// <summary>
        /// メール送信先(BCC)
        /// </summary>
        private string XPATH_MAIL_BCC = @"/bcc";

        /// <summary>
        /// メール送信先(BCC)
        /// </summary>
        private string XPATH_MAIL_BCCLIST = @"/bcclist";

        /// <summary>
        /// メール情報
        /// </summary>
        private string XPATH_MAIL_MAILINFO = @"/mailinfo";

        /// <summary>
        /// メール情報の名前
        /// </summary>
        private string XPATH_MAIL_NAME = @"/name";

        /// <summary>
        /// メール情報のアドレス
        /// </summary>
        private string XPATH_MAIL_ADDRESS = @"/address";

        /// <summary>
        /// メール情報のEntryID
        /// </summary>
        private string XPATH_MAIL_ENTRYID = @"/entryid";

        /// <summary>
        /// メール情報のNotesID
        /// </summary>
        private string XPATH_MAIL_NOTESID = @"/notesid";

        /// <summary>
        /// メール情報のNotesAddressBook
        /// </summary>
        private string XPATH_MAIL_NOTESADDRESSBOOK = @"/notesadderssbook";

        /// <summary>
        /// メール情報のType
        /// </summary>
        private string XPATH_MAIL_TYPE = @"/type";

        /// <summary>
        /// メール送信元
        /// </summary>
        private string XPATH_MAIL_FROM = @"/from";

        /// <summary>
        /// 件名
        /// </summary>
        private string XPATH_MAIL_SUBJECT = @"/subject";

        /// <summary>
        /// 本文
        /// </summary>
        private string XPATH_MAIL_BODY = @"/body";

        /// <summary>
        /// メールガイド
        /// </summary>
        private string XPATH_MAIL_GUID = @"/mail_guid";

        /// <summary>
        /// FTPサマリーパス
        /// </summary>
        private string XPATH_DICTATION_FTP_SUMMARY = @"/ftp";

        /// <summary>
        /// FTPプロファイルID情報パス
        /// </summary>
        private string XPATH_FTP_PROFILE_ID = @"/profile_id";

        /// <summary>
        /// FTPプロファイル名情報パス
        /// </summary>
        private string XPATH_FTP_PROFILE = @"/profile";

        /// <summary>
        /// FTPプロファイルリストパス
        /// </summary>
        private string XPATH_FTP_PROFILE_LIST = @"/profile_list";

        /// <summary>
        /// FTPプロファイルIDパス
        /// </summary>
        private string XPATH_FTP_ID = @"/id";

        /// <summary>
        /// FTPプロファイル名パス
        /// </summary>
        private string XPATH_FTP_NAME = @"/name";

        /// <summary>
        /// 送信・受信フォルダ情報パス
        /// </summary>
        private string XPATH_DELIVERY_SORCE = @"/source";

        /// <summary>
        /// 送信・受信日時情報パス
        /// </summary>
        private string XPATH_DELIVERY_DATE = @"/delivery_date";

        /// <summary>
        /// 属性情報
        /// </summary>
        private string XPATH_DICTATION_ROUTING = @"/routing";

        /// <summary>
        /// 暗号化属性情報
        /// </summary>
        private string XPATH_ROUTING_ENCRYPTION = @"/routing_encryption";

        /// <summary>
        /// 暗号化属性パスワード情報
        /// </summary>
        private string XPATH_ROUTING_PASSWORD = @"/routing_password";
        
        /// <summary>
        /// 暗号化
        /// </summary>
        private string XPATH_DICTATION_ENCRYPTED = @"/encrypted";

        /// <summary>
        /// 指示コメント
        /// </summary>
        private string XPATH_DICTATION_INSTRUCTION = @"/instruction_comment";

        /// <summary>
        /// 対象ファイル名称
        /// </summary>
        private string XPATH_DICTATION_TARGET_NAME = @"/target_file";
        
        /// <summary>
        /// 対象ファイル保存場所
        /// </summary>
        private string XPATH_DICTATION_TARGET_PATH = @"/targe_path";

        /// <summary>
        /// WORK TYPE
        /// </summary>
        private string XPATH_DICTATION_WORKTYPE_ID = @"/work_type";

        /// <summary>
        /// 作成年月日
        /// </summary>
        private string XPATH_DICTATION_CREATED_DATE = @"/created_date";

        /// <summary>
        /// 完了年月日
        /// </summary>
        private string XPATH_DICTATION_COMPLETED_DATE = @"/completed_date";

        /// <summary>
        /// ダウンロード年月日
        /// </summary>
        private string XPATH_DICTATION_DOWNLOADED_DATE = @"/downloaded_date";

        /// <summary>
        /// 転送年月日
        /// </summary>
        private string XPATH_DICTATION_FORWARDED_DATE = @"/forwarded_date";

        /// <summary>
        /// 移動年月日
        /// </summary>
        private string XPATH_DICTATION_LASTMOVED_DATE = @"/last_moved_date";

        /// <summary>
        /// タグ：ステータス情報
        /// </summary>
        private string XPATH_DICTATION_STATUS_SUMMARY = @"/dictation_status";

        /// <summary>
        /// タグ：ステータス情報の制作工程
        /// </summary>
        private string XPATH_STATUS_PROCESS = @"/process";

        /// <summary>
        /// タグ：ステータス情報の作業状態
        /// </summary>
        private string XPATH_STATUS_WORD = @"/status";

        /// <summary>
        /// 録音時間
        /// </summary>
        private string XPATH_DICTATION_DURATION = @"/duration";

        /// <summary>
        /// ファイルサイズ
        /// </summary>
        private string XPATH_DICTATION_FILESIZE = @"/file_size";

        /// <summary>
        /// ジョブ番号
        /// </summary>
        private string XPATH_DICTATION_JOB_NUMBER = @"/job_number";

    #region オプション項目情報
        /// <summary>
        /// オプション項目情報
        /// </summary>
        private string XPATH_DICTATION_OPTIONITEM_SUMMARY = @"/option_item_info";

        /// <summary>
        /// オプション項目情報エントリ
        /// </summary>
        private string XPATH_OPTIONITEM_ENTRY = @"/option";

        /// <summary>
        /// オプション項目
        /// </summary>
        private string XPATH_OPTIONITEM_LABEL = @"/option_label";

        /// <summary>
        /// オプション項目値
        /// </summary>
        private string XPATH_OPTIONITEM_NAME = @"/option_value";
    #endregion

    #region インデックスマーク
        /// <summary>
        /// インデックスマーク情報
        /// </summary>
        private string XPATH_DICTATION_INDEXMARK_SUMMARY = @"/index_mark";

        /// <summary>
        /// インデックスマーク情報エントリ
        /// </summary>
        private string XPATH_INDEXMARK_ENTRY = @"/index";

        /// <summary>
        /// インデックスマーク情報ポジション
        /// </summary>
        private string XPATH_INDEXMARK_POSITION = @"/position";
    #endregion

        /// <summary>
        /// TAGGING INFORMATION
        /// </summary>
        private string XPATH_DICTATION_TRANS_START_DATE = @"/transcription_started";

        /// <summary>
        /// TAGGING INFORMATION
        /// </summary>
        private string XPATH_DICTATION_TRANS_COMPLETE_DATE = @"/transcription_completed";

        /// <summary>
        /// TAGGING INFORMATION
        /// </summary>
        private string XPATH_DICTATION_LINKED_ITEM = @"/linked_item";

        /// <summary>
        /// タグ：リンクファイル－ファイルパス
        /// </summary>
        private string XPATH_LINKED_ITEM_PATH = @"/path";

        /// <summary>
        /// タグ：リンクファイル－ファイル名
        /// </summary>
        private string XPATH_LINKED_ITEM_NAME = @"/name";

        /// <summary>
        /// タグ：オーサー情報
        /// </summary>
        private string XPATH_DICTATION_AUTHOR = @"/author";

        /// <summary>
        /// タグ：オーサー情報－ホスト名
        /// </summary>
        private string XPATH_AUTHOR_HOSTNAME = @"/host_name";

        /// <summary>
        /// タグ：オーサー情報－ユーザ名
        /// </summary>
        private string XPATH_AUTHOR_USERNAME = @"/user_name";

        /// <summary>
        /// タグ：タイピスト情報
        /// </summary>
        private string XPATH_DICTATION_TRANSCRIPTIONIST = @"/transcriptionist";

    #region 編集履歴情報
        /// <summary>
        /// 編集履歴情報
        /// </summary>
        private string XPATH_DICTATION_EDIT_HISTORY_SUMMARY = @"/edit_history";

        /// <summary>
        /// 編集履歴情報エントリ
        /// </summary>
        private string XPATH_DICTATION_EDIT_HISTORY_ENTRY = @"/operation";

        /// <summary>
        /// 編集履歴情報処理時間
        /// </summary>
        private string XPATH_EDIT_HISTORY_TIME = @"/process_time";

        /// <summary>
        /// 編集履歴情報処理
        /// </summary>
        private string XPATH_EDIT_HISTORY_PROCESS = @"/process";
    #endregion

    #region その他
        // 暗号化ファイル格納先
        private string XPATH_ENCRYPTED_LOCATION = @"/encrypted_location";

        // 管理ファイル再構築ステータス
        private string XPATH_REBUILDMANAGEFILE = @"/rebuild_managefile";
    #endregion
        #endregion

        #region 音声/文書系編集情報
        /// <summary>
        /// 編集履歴情報分類
        /// </summary>
        private string XPATH_EDIT_HISTORY_CATEGORY = @"/category";

        /// <summary>
        /// 編集履歴情報内容変更前情報
        /// </summary>
        private string XPATH_EDIT_HISTORY_BEFORE_VALUE = @"/original_value";

        /// <summary>
        /// 編集履歴情報内容変更後情報
        /// </summary>
        private string XPATH_EDIT_HISTORY_AFTER_VALUE = @"/after_value";

        /// <summary>
        /// 編集履歴情報追加情報
        /// </summary>
        private string XPATH_EDIT_HISTORY_ADDITIONAL_VALUE = @"/additional_value";

        /// <summary>
        /// タグ：削除情報－概要
        /// </summary>
        private string XPATH_DICTATION_DELETED_INFO_SUMMARY = @"/deleted_info";

        /// <summary>
        /// タグ：削除情報－削除日付
        /// </summary>
        private string XPATH_DELETED_INFO_DATE = @"/deleted_date";

        /// <summary>
        /// タグ：削除情報－削除元
        /// </summary>
        private string XPATH_DELETED_INFO_PATH = @"/original_location";

        /// <summary>
        /// タグ：移動情報－概要
        /// </summary>
        private string XPATH_DICTATION_ORIGINAL_LOCATION = @"/original_location";

        /// <summary>
        /// タグ：移動情報－ステータス
        /// </summary>
        private string XPATH_ORIGINAL_LOCATION_STATUS = @"/backup_status";

        /// <summary>
        /// タグ：移動情報－パス
        /// </summary>
        private string XPATH_ORIGINAL_LOCATION_PATH = @"/file_path";

        /// <summary>
        /// タグ：移動情報－ファイル名
        /// </summary>
        private string XPATH_ORIGINAL_LOCATION_FILENAME = @"/file_name";

        /// <summary>
        /// タグ：移動情報－日付
        /// </summary>
        private string XPATH_ORIGINAL_LOCATION_DATE = @"/moved_date";
        #endregion
 
        #region 次世代音声/文書系情報
        /// <summary>
        /// 共通ヘッダー
        /// </summary>
        private string XPATH_DICTATION_HEADER_INFO = @"/common_header";

        /// <summary>
        /// 共通ヘッダー：LicenseID
        /// </summary>
        private string XPATH_HEADER_INFO_LICENSE_ID = @"/licensee_id";

        /// <summary>
        /// 共通ヘッダー：作者ID
        /// </summary>
        private string XPATH_HEADER_INFO_AUTHOR_ID = @"/author_id";

        /// <summary>
        /// 共通ヘッダー：タイピストID
        /// </summary>
        private string XPATH_HEADER_INFO_TYPIST_ID = @"/typist_id";

        /// <summary>
        /// 共通ヘッダー：属性フラグ
        /// </summary>
        private string XPATH_HEADER_INFO_ATTRIBUTE_FLAG = @"/attribute_flag";

        /// <summary>
        /// オプションヘッダー
        /// </summary>
        private string XPATH_DICTAION_OPTIONALHEADER_INFO = @"/optional_header";

        /// <summary>
        /// オプションヘッダー：データ品質
        /// </summary>
        private string XPATH_OPTIONALHEADER_INFO_QUALITYDETAIL_SUMMARY = @"/quality_detail";

        /// <summary>
        /// オプションヘッダー：データ品質
        /// </summary>
        private string XPATH_OPTIONALHEADER_INFO_QUALITY = @"/quality";

        /// <summary>
        /// オプションヘッダー：データ品質
        /// </summary>
        private string XPATH_OPTIONALHEADER_QUALITYDETAIL_CHANNEL = @"/channel";

        /// <summary>
        /// オプションヘッダー：データ品質
        /// </summary>
        private string XPATH_OPTIONALHEADER_QUALITYDETAIL_SAMPLING_RATE = @"/sampling_rate";
        
        /// <summary>
        /// Unit suffix written after the sampling rate expressed in kHz. The parser finds it
        /// ignoring case and reads the number before it, so 44.1kHz becomes 44100.
        /// </summary>
        private string XMLDATA_SAMPLING_RATE_UNIT = "kHz";

        /// <summary>
        /// オプションヘッダー：データ品質
        /// </summary>
        private string XPATH_OPTIONALHEADER_QUALITYDETAIL_BIT_RATE = @"/bit_rate";

        /// <summary>
        /// Unit suffix for the bit rate expressed in kbps, converted the same way: 128kbps becomes
        /// 128000.
        /// </summary>
        private string XMLDATA_BIT_RATE_UNIT = "kbps";

        /// <summary>
        /// オプションヘッダー：データ品質
        /// </summary>
        private string XPATH_OPTIONALHEADER_QUALITYDETAIL_QUANTIZATION_BIT_RATE = @"/quantization_bit_rate";

        /// <summary>
        /// Unit suffix for the quantization bit count, which is stored without scaling, so 16
        /// becomes 16bit.
        /// </summary>
        private string XMLDATA_QUANTIZATION_BIT_RATE_UNIT = "bit";

        /// <summary>
        /// オプションヘッダー：ノートフィールド
        /// </summary>
        private string XPATH_OPTIONALHEADER_INFO_COMMENT = @"/comment";

        /// <summary>
        /// オプションヘッダー：再生位置
        /// </summary>
        private string XPATH_OPTIONALHEADER_INFO_POSITION = @"/playback_position";

    #region 音声系
        /// <summary>
        /// タグ：音声用付属情報(音声)－概要
        /// </summary>
        private string XPATH_DICTATION_VERBALCOMMENT_SUMMARY = @"/verbal_comment";

        /// <summary>
        /// タグ：音声用付属情報(音声)－エントリー
        /// </summary>
        private string XPATH_VERBALCOMMENT_ENTRY = @"/comment";

        /// <summary>
        /// タグ：音声用付属情報(音声)－開始位置
        /// </summary>
        private string XPATH_VERBALCOMMENT_STARTPOS = @"/start_position";

        /// <summary>
        /// タグ：音声用付属情報(音声)－終了位置
        /// </summary>
        private string XPATH_VERBALCOMMENT_ENDPOS = @"/end_position";
    #endregion
        #endregion
        #endregion

        #region メンバー定数変数
        /// <summary>
        /// 現在のシステム名
        /// </summary>
        private string XMLDATA_CURENT_SYSTEM_NAME = @"DSSPlayerProR5";

        /// <summary>
        /// 現在ファイルフォーマットのバージョン
        /// </summary>
        private string XMLDATA_CURENT_FILE_VERSION = @"1.0";

        #region 音声/文書系情報
        /// <summary>
        /// 送信・受信ステータス：未送信情報
        /// </summary>
        private string XMLDATA_SEND_NON = @"00";

        /// <summary>
        /// 送信ステータス：送信予約情報
        /// </summary>
        private string XMLDATA_SEND_RESV = @"10";

        /// <summary>
        /// 送信ステータス：送信成功情報
        /// </summary>
        private string XMLDATA_SEND_OK = @"20";

        /// <summary>
        /// 送信ステータス：送信失敗情報
        /// </summary>
        private string XMLDATA_SEND_NG = @"21";

        /// <summary>
        /// 送信・受信プロトコル：メール情報
        /// </summary>
        private string XMLDATA_PROTOCOL_MAIL = @"mail";

        /// <summary>
        /// 送信・受信プロトコル：FTP情報
        /// </summary>
        private string XMLDATA_PROTOCOL_FTP = @"ftp";

        /// <summary>
        /// 移動ステータス：バックアップ情報
        /// </summary>
        private string XMLDATA_MOVESTATUS_BACKUP = @"Backuped";

        /// <summary>
        /// 移動ステータス：その他情報
        /// </summary>
        private string XMLDATA_MOVESTATUS_OTHER = @"Other";
        #endregion
        #endregion


        #region メンバー関数
        /// <summary>
        /// Derives the management file path from the target path and records the kind. The document
        /// stays null until LoadFromManageFile or SaveAll supplies one, so until then getters
        /// return their defaults and setters write nothing.
        /// </summary>
        internal DictationXML(string targetFileName, WorkItemKind objectKind)
        {
            fileName = targetFileName;
            folderPath = System.IO.Path.GetDirectoryName(targetFileName);

            myFileName = GetManagementFileName(targetFileName);

            this.objectKind = objectKind;

            // Evaluated once per instance: schema validation runs only when logging is enabled for
            // the current component, as CheckValidateXML decides. Changing the logging setting
            // later does not affect an existing instance.
            isCheckValidate = CheckValidateXML();
        }

        /// <summary>
        /// Leaves objectKind at the enum's default value. A caller must either load a file, which
        /// sets ObjectKind from the document, or assign ObjectKind before SaveAll, since
        /// MakeNewManageFile refuses to build a document for an Unknown kind.
        /// </summary>
        internal DictationXML(string targetFileName)
        {
            fileName = targetFileName;
            folderPath = System.IO.Path.GetDirectoryName(targetFileName);

            myFileName = GetManagementFileName(targetFileName);

            isCheckValidate = CheckValidateXML();
        }

        /// <summary>
        /// 音声/文書ファイルパスから管理ファイルパスを取得
        /// </summary>
        /// <param name="targetFilePath"></param>
        /// <returns></returns>
        internal static string GetManagementFileName(string targetFilePath)
        {
            // Appends the extension to the full path, so rec.dss becomes rec.dss.xml in the same
            // folder. A null path would make the StringBuilder start empty, giving just the
            // extension.
            StringBuilder buff = new StringBuilder(targetFilePath);
            buff.Append(MANAGE_FILE_EXT);
            return buff.ToString();
        }

        /// <summary>
        /// isValidFileOnLoad and loadXml record the outcome and text of the last load-time
        /// validation, so a later failed validation in SaveAll can log what the file looked like
        /// when read. lastErrorMessage holds the latest schema error message for those log lines.
        /// </summary>
        private bool isValidFileOnLoad = true;
        private string loadXml = string.Empty;
        private string lastErrorMessage = string.Empty;

        /// <summary>
        /// システム名称の一致確認
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        private bool IsMySystemFile(XmlDocument xmlDoc)
        {
            // Accepts a document only when /root/system_name exists, is non-empty and equals the
            // current system name constant ignoring case. Each rejection is logged with the
            // management file name, so a foreign XML file next to a recording leaves a trace in
            // the log.
            if (xmlDoc == null)
            {
                return false;
            }
            XmlNode node = null;
            try
            {
                node = xmlDoc.SelectSingleNode(XPATH_ROOT_SYSTEM_NAME);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "IsMySystemFile", string.Empty, ex);
                return false;
            }

            if (node == null || string.IsNullOrEmpty(node.InnerText))
            {
                Log.Logging.Error(className, "IsMySystemFile", string.Empty, string.Format("{0}:{1}が取得できませんでした", myFileName, XPATH_ROOT_SYSTEM_NAME));
                return false;
            }

            if (string.Compare(node.InnerText, XMLDATA_CURENT_SYSTEM_NAME, true) != 0)
            {
                Log.Logging.Error(className, "IsMySystemFile", string.Empty, string.Format("{0}:{1}が一致しませんでした", myFileName, XMLDATA_CURENT_SYSTEM_NAME));
                return false;
            }

            return true;
        }

        /// <summary>
        /// 音声/文書の管理ファイルの存在確認
        /// </summary>
        /// <returns></returns>
        public bool IsExist()
        {
            // Checks only the management file, not the audio or document file it describes. An
            // empty path counts as missing instead of reaching File.Exists.
            if (string.IsNullOrEmpty(myFileName))
            {
                return false;
            }
            return System.IO.File.Exists(myFileName);
        }

        /// <summary>
        /// 新規に作る
        /// </summary>
        /// <returns></returns>
        private bool MakeNewManageFile()
        {
            // Refuses to build a document while the kind is Unknown, because MakeDefaultNodes must
            // choose dictation or document as the object root. An existing in-memory document is
            // kept as it is, so a second call does not wipe earlier edits.
            if (ObjectKind == WorkItemKind.Unknown)
            {
                return false;
            }
            if (myXmlDocument == null)
            {
                myXmlDocument = new XmlDocument();

                // かならず作る分のNodeを作る
                MakeDefaultNodes();
            }
            return true;
        }
        #endregion

        #region メンバー関数
        /// <summary>
        /// 音声/文書の管理ファイル情報読み込み
        /// </summary>
        /// <returns></returns>
        public bool LoadFromManageFile()
        {
            // Returns false without touching the current document when the file is missing, so an
            // earlier loaded or built document survives a failed reload in that case.
            if (!IsExist())
            {
                return false;
            }
            if (myXmlDocument == null)
            {
                myXmlDocument = new XmlDocument();
            }
            try
            {
                // A null resolver stops Load from fetching any external DTD or entity the file
                // refers to, so loading reads only the management file itself.
                myXmlDocument.XmlResolver = null;
                myXmlDocument.Load(myFileName);
            }
            catch (Exception ex)
            {
                // A parse or I/O failure drops the document. Afterwards every property behaves as
                // if nothing was loaded, and Save returns false until SaveAll builds or attaches a
                // new one.
                Log.Logging.Error(className, "LoadFromManageFile", myFileName, ex);
                myXmlDocument = null;
                return false;
            }

            // 管理ファイルの内容からWorkItemKind情報を取り出す
            this.ObjectKind = GetObjectKind();

            // スキーマ定義を呼び出し、見出し情報ファイル妥当性確認
            ValidateDictationXMLOnLoad("LoadFromManageFile");

            // Returns true even when schema validation fails; that result only affects logging and
            // the flag that ValidateDictationXML(string) consults later. ObjectKind is refreshed
            // before validating because the choice of schema file depends on it.
            return true;
        }

        /// <summary>
        /// 音声/文書の管理ファイル情報読み込み
        /// </summary>
        /// <param name="workItem"></param>
        /// <returns></returns>
        public bool LoadFromManageFile(out WorkItemProperties workItem)
        {
            // workItem stays null on every false return, including a file that parses but carries
            // another system name.
            workItem = null;
            if (!LoadFromManageFile())
            {
                return false;
            }

            // MinozaではないXMLファイル（ディレクトリ・XMLファイル）を排除する処理
            if (!IsMySystemFile(myXmlDocument))
            {
                return false;
            }

            // The new WorkItemProperties receives this same XmlDocument instance, so later edits
            // through either object change one tree, and SaveAll with that workItem writes those
            // edits.
            workItem = new WorkItemProperties(this.ObjectKind);
            workItem.XmlDoc = myXmlDocument;

            // Each assignment goes through this class's getters, so every value is read again from
            // the document. The getters of EditHistory, OptionItemData, IndexMark and
            // VerbalComment can also rewrite their elements while being read, which alters the
            // shared document.
            workItem.Author = this.Author;
            workItem.AuthorID = this.AuthorID;
            workItem.BackupDate = this.BackupDate;
            workItem.CompletedDate = this.CompletedDate;
            workItem.CreatedDate = this.CreatedDate;
            workItem.DeletedDate = this.DeletedDate;
            workItem.DictationProcess = this.DictationProcess;
            workItem.DictationStatus = this.DictationStatus;
            workItem.DownloadDate = this.DownloadDate;
            workItem.EditHistory = this.EditHistory;
            workItem.EncryptedLocation = this.EncryptedLocation;
            workItem.FileFormat = this.FileFormat;
            workItem.FileName = this.FileName;
            workItem.FolderPath = this.FolderPath;
            workItem.ForwardDate = this.ForwardDate;
            workItem.LastMovedDate = this.LastMovedDate;
            workItem.GUID = this.GUID;
            workItem.IndexMark = this.IndexMark;
            workItem.InstructionCommentName = this.InstructionCommentName;
            workItem.IsEncrypted = this.IsEncrypted;
            workItem.IsLocked = this.IsLocked;
            workItem.JobNumber = this.JobNumber;
            workItem.LicenseID = this.LicenseID;
            workItem.LinkFilePath = this.LinkFilePath;
            workItem.Notes = this.Notes;
            workItem.OptionItemData = this.OptionItemData;
            workItem.OriginalLocation = this.OriginalLocation;
            workItem.PlaybackPosition = this.PlaybackPosition;
            workItem.PriorityLevel = this.PriorityLevel;
            workItem.PriorityStatus = this.PriorityStatus;
            workItem.QualityDetail = this.QualityDetail;
            workItem.RebuildManagefile = this.RebuildManagefile;
            workItem.RecordingTime = this.RecordingTime;
            workItem.ReplyEncryption = this.RoutingAttribute;
            workItem.TranscriptionCompletedDate = this.TranscriptionCompletedDate;
            workItem.Transcriptionist = this.Transcriptionist;
            workItem.TranscriptionStartedDate = this.TranscriptionStartedDate;
            workItem.TypistID = this.TypistID;
            workItem.VerbalComment = this.VerbalComment;
            workItem.VoiceRecognition = this.VoiceRecognition;
            workItem.WorkTypeID = this.WorkTypeID;

            // Copies the three delivery records in a fixed order, each only when its date is later
            // than every record copied before it. Example: reservation at 10:00, last sent at
            // 09:00 and receive at 11:00 copy the reservation and the receive but not the sent
            // record. A record whose date is DateTime.MinValue is never copied.
            DateTime latestDate = DateTime.MinValue;
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0:
                        // Each property access parses the XML again, so a record is read several
                        // times here. The instance copied is the one from the assignment line.
                        if (SendReservationInfo != null && SendReservationInfo.DelivDate > latestDate)
                        {
                            workItem.SendReservationInfo = SendReservationInfo;
                            latestDate = SendReservationInfo.DelivDate;
                        }
                        break;

                    case 1:
                        if (LastSentInfo != null && LastSentInfo.DelivDate > latestDate)
                        {
                            workItem.LastSentInfo = LastSentInfo;
                            latestDate = LastSentInfo.DelivDate;
                        }
                        break;

                    case 2:
                        if (ReceiveInfo != null && ReceiveInfo.DelivDate > latestDate)
                        {
                            workItem.ReceiveInfo = ReceiveInfo;
                            latestDate = ReceiveInfo.DelivDate;
                        }
                        break;
                    default:
                        break;
                }
            }

            try
            {
                // FileSize comes from the actual audio or document file, not from the stored
                // file_size element. If that file is missing, FileSize is not assigned. An
                // exception from FileInfo, such as an invalid path, is logged and the load still
                // succeeds.
                System.IO.FileInfo fInfo = new System.IO.FileInfo(this.fileName);
                if (fInfo != null && fInfo.Exists)
                {
                    workItem.FileSize = fInfo.Length;
                }
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "LoadFromManageFile", this.fileName, ex);
            }

            return true;
        }

        /// <summary>
        /// 音声/文書の管理ファイルの保存
        /// </summary>
        /// <returns></returns>
        internal bool Save()
        {
            // save
            return SaveRetry();
        }

        /// <summary>
        /// 音声/文書の管理ファイルの保存
        /// </summary>
        /// <param name="workItem"></param>
        /// <returns></returns>
        internal bool Save(WorkItemProperties workItem)
        {
            // Writes the document as it stands and copies nothing from workItem. On success it
            // hands the same XmlDocument instance back to workItem; with no document loaded or
            // built, it returns false without touching the file.
            if (myXmlDocument == null)
            {
                return false;
            }
            bool ret = SaveRetry();
            if (ret)
            {
                workItem.XmlDoc = myXmlDocument;
            }
            return ret;
        }

        /// <summary>
        /// 音声/文書の管理ファイルの保存
        /// </summary>
        /// <param name="workItem"></param>
        /// <returns></returns>
        internal bool SaveAll(WorkItemProperties workItem)
        {
            // make an empty document
            if (workItem.XmlDoc == null)
            {
                // With no document attached to workItem, a new skeleton is built.
                // MakeNewManageFile fails only for an Unknown kind, which ends the save before
                // anything is written.
                if (!MakeNewManageFile())
                {
                    return false;
                }
            }
            else
            {
                // Adopts the caller's XmlDocument instance itself, not a copy, so every setter
                // below edits the tree that workItem already holds.
                myXmlDocument = workItem.XmlDoc;
            }

            // Setters create missing elements as they go, so a new skeleton ends up with nearly
            // every element, even for unset values. For example, a MinValue DeletedDate still
            // creates deleted_info with an empty deleted_date. New elements under the object root
            // appear in the order of these assignments.
            this.Author = workItem.Author;
            this.AuthorID = workItem.AuthorID;
            this.BackupDate = workItem.BackupDate;
            this.CompletedDate = workItem.CompletedDate;
            this.CreatedDate = workItem.CreatedDate;
            this.DeletedDate = workItem.DeletedDate;
            this.DictationProcess = workItem.DictationProcess;
            this.DictationStatus = workItem.DictationStatus;
            this.DownloadDate = workItem.DownloadDate;
            this.EditHistory = workItem.EditHistory;
            this.EncryptedLocation = workItem.EncryptedLocation;
            this.FileFormat = workItem.FileFormat;
            this.FileName = workItem.FileName;
            this.FolderPath = workItem.FolderPath;
            this.ForwardDate = workItem.ForwardDate;
            this.LastMovedDate = workItem.LastMovedDate;
            this.GUID = workItem.GUID;
            this.IndexMark = workItem.IndexMark;
            this.InstructionCommentName = workItem.InstructionCommentName;
            this.IsEncrypted = workItem.IsEncrypted;
            this.IsLocked = workItem.IsLocked;
            this.JobNumber = workItem.JobNumber;
            // At most one delivery record is written, chosen in the order last sent, receive,
            // reservation. Reservation and last sent share delivery_send, so writing both would
            // keep only the second; the record not chosen keeps whatever the document already
            // held.
            if (workItem.LastSentInfo != null)
            {
                this.LastSentInfo = workItem.LastSentInfo;
            }
            else if (workItem.ReceiveInfo != null)
            {
                this.ReceiveInfo = workItem.ReceiveInfo;
            }
            else if (workItem.SendReservationInfo != null)
            {
                this.SendReservationInfo = workItem.SendReservationInfo;
            }
            this.LicenseID = workItem.LicenseID;
            this.LinkFilePath = workItem.LinkFilePath;
            this.Notes = workItem.Notes;
            this.OptionItemData = workItem.OptionItemData;
            this.OriginalLocation = workItem.OriginalLocation;
            this.PlaybackPosition = workItem.PlaybackPosition;
            this.PriorityLevel = workItem.PriorityLevel;
            this.PriorityStatus = workItem.PriorityStatus;
            this.QualityDetail = workItem.QualityDetail;
            this.RebuildManagefile = workItem.RebuildManagefile;
            this.RecordingTime = workItem.RecordingTime;
            this.RoutingAttribute = workItem.ReplyEncryption;
            this.TranscriptionCompletedDate = workItem.TranscriptionCompletedDate;
            this.Transcriptionist = workItem.Transcriptionist;
            this.TranscriptionStartedDate = workItem.TranscriptionStartedDate;
            this.TypistID = workItem.TypistID;
            this.VerbalComment = workItem.VerbalComment;
            this.VoiceRecognition = workItem.VoiceRecognition;
            this.WorkTypeID = workItem.WorkTypeID;

            // save
            // スキーマ定義を呼び出し、見出し情報ファイル妥当性確認
            ValidateDictationXML("SaveAll");

            // Validation above only logs. The save goes ahead whether or not the document matched
            // the schema, and workItem gets the document back only when the write succeeded.
            bool ret = SaveRetry();
            if (ret)
            {
                workItem.XmlDoc = myXmlDocument;
            }
            return ret;
        }

        /// <summary>
        /// save xml document info to file
        /// </summary>
        /// <returns>TRUE:save success/FALSE:save failed (nndoc is null)</returns>
        private bool SaveRetry()
        {
            // Without a document there is nothing to write, so the file is left untouched and
            // false is returned.
            if (myXmlDocument == null)
            {
                return false;
            }
            bool retry = false;
            int retryCount = 0;

            // Tries the write up to XML_RETRY_MAX_COUNT times in all, sleeping XML_RETRY_WAIT_TIME
            // after each failure. With 6 and 100 that is six attempts and 600 ms of waiting before
            // giving up. Each failed attempt is logged as a warning and the final outcome as an
            // error.
            do
            {
                try
                {
                    // XmlDocument.Save overwrites the management file in place. Failures such as
                    // the file being held open elsewhere are caught and retried rather than thrown
                    // to the caller.
                    myXmlDocument.Save(myFileName);
                    retry = false;
                }
                catch (Exception ex)
                {
                    Log.Logging.Warn(className, "SaveRetry", string.Format("{0} の保存に失敗しました.リトライします.", myFileName), ex);
                    retry = true;
                    retryCount++;
                    System.Threading.Thread.Sleep(XML_RETRY_WAIT_TIME);
                }
            } while (retry && retryCount < XML_RETRY_MAX_COUNT);

            // ret mirrors retry: true after any successful attempt, false once every attempt
            // failed.
            bool ret = true;
            if (retry)
            {
                Log.Logging.Error(className, "SaveRetry", string.Format("{0} の保存に失敗しました.", myFileName));
                ret = false;
            }
            else
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// スキーマ定義を呼び出し、見出し情報ファイル妥当性チェック
        /// </summary>
        /// <param name="called"></param>
        internal bool ValidateDictationXMLOnLoad(string called)
        {
            // With validation disabled this reports success and leaves isValidFileOnLoad and
            // loadXml as they were.
            if (!isCheckValidate)
                return true;

            // スキーマ定義を呼び出し、見出し情報ファイル妥当性確認
            isValidFileOnLoad = ValidateDictationXML();

            // スキーマ不一致なら読込XMLをログ出力
            if (isValidFileOnLoad)
            {
                if (myXmlDocument != null && !string.IsNullOrEmpty(myXmlDocument.OuterXml))
                {
                    // Keeps the XML as loaded, so a later failed ValidateDictationXML(string) can
                    // log the loaded text next to the changed text and show what the edits
                    // altered.
                    loadXml = myXmlDocument.OuterXml;
                }
            }
            else
            {
                try
                {
                    // The try keeps a failure while formatting or writing the log entry from
                    // escaping a load.
                    Log.Logging.Error(className, "ValidateDictationXML", string.Format("スキーマと不一致(読込み).\r\n-----> ファイル名:{0}, 呼び出し元:{1},\r\n 内容:{2}\r\n<-----", myFileName, called, lastErrorMessage));
                }
                catch { }
            }

            return isValidFileOnLoad;
        }

        /// <summary>
        /// スキーマ定義を呼び出し、見出し情報ファイル妥当性チェック
        /// </summary>
        /// <param name="called"></param>
        internal bool ValidateDictationXML(string called)
        {
            // Used before saving. On failure it logs the schema message with the caller's name. If
            // the file had passed validation when loaded, it also logs the loaded XML and the
            // current XML, so the change that broke the schema can be found.
            if (!isCheckValidate)
                return true;

            // スキーマ定義を呼び出し、見出し情報ファイル妥当性確認
            bool ret = ValidateDictationXML();

            // スキーマ不一致なら書込XMLと読込XMLをログ出力
            if (!ret)
            {
                Log.Logging.Error(className, "ValidateDictationXML", string.Format("スキーマと不一致(変更).\r\n-----> ファイル名:{0}, 呼び出し元:{1},\r\n 内容:{2}\r\n<-----", myFileName, called, lastErrorMessage));

                if (isValidFileOnLoad)
                {
                    try
                    {
                        Log.Logging.Error(className, "ValidateDictationXML", "読込み時:" + loadXml);
                        Log.Logging.Error(className, "ValidateDictationXML", "不一致:" + myXmlDocument.OuterXml);
                    }
                    catch { }
                }
            }

            return ret;
        }

        /// <summary>
        /// スキーマ定義を呼び出し、見出し情報ファイル妥当性チェック
        /// </summary>
        private bool ValidateDictationXML()
        {
            // Returns false only for an actual schema mismatch. A missing document, an Unknown
            // kind, a schema that cannot be loaded and any other exception all count as valid, so
            // validation alone never stops a load or a save.
            if (!isCheckValidate) return true;

            if (myXmlDocument == null)
            {
                Log.Logging.Error(className, "ValidateDictationXML", "myXmlDocumentがnull");
                return true;
            }
            if (objectKind == WorkItemKind.Unknown)
            {
                Log.Logging.Error(className, "ValidateDictationXML", "objectKindがUnknown");
                return true;
            }

            XmlSchemaSet xs;
            XmlReaderSettings settings;
            string schemaFile;

            try
            {
                schemaFile = string.Empty;
                // Any kind other than Dictation uses the document schema, matching the root
                // element MakeDefaultNodes creates for that kind.
                if (objectKind == WorkItemKind.Dictation)
                {
                    schemaFile = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, SCHEMA_DICTATION);
                }
                else
                {
                    schemaFile = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, SCHEMA_DOCUMENT);
                }

                xs = new XmlSchemaSet();
                // Adding with a null target namespace takes the namespace declared in the schema
                // file itself. A missing or invalid schema file throws here and is treated as
                // valid by the catch below.
                xs.Add(null, schemaFile);
                settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                settings.Schemas = xs;
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "ValidateDictationXML", "スキーマ情報の作成に失敗", ex);
                return true;
            }

            XmlReader readNd = null;
            try
            {
                //myXmlDocument.OuterXmlに表示上表現できない文字列&#x0;が含まれていることがあり、
                //New DocumentのためXmlSchemaExceptionとなるためreplace.
                string WorkingString = myXmlDocument.OuterXml.Replace("&#x0;", string.Empty);
                // Validation parses the serialized text again rather than the in-memory tree, and
                // reading to the end checks every element. With no ValidationEventHandler the
                // reader throws on the first schema error, and that message is kept in
                // lastErrorMessage.
                readNd = XmlReader.Create(new System.IO.StringReader(WorkingString), settings);
                while (readNd.Read());
            }
            catch (XmlSchemaException se)
            {
                lastErrorMessage = se.Message;
                return false;
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "ValidateDictationXML", string.Empty, ex);
                return true;
            }
            finally
            {
                // The reader is closed on every path, including the early returns from the catch
                // blocks.
                if (readNd != null)
                {
                    readNd.Close();
                }
            }

            return true;
        }

        public LoadXMLFileType LoadFromManageFileEx(out WorkItemProperties workItem)
        {
            if (LoadFromManageFile(out workItem))
            {
                return LoadXMLFileType.Minoza;
            }

            // After a failed full load, a second parse classifies the file: missing or unparsable
            // gives NotFound, and a foreign system name gives NotApplicable.
            LoadXMLFileType loadXMLFileType = _LoadManageFileEx();
            // Reaching here means the full load failed. If the file still proves to be one of
            // ours, that is reported as NotFound after logging, so callers only get Minoza
            // together with a filled workItem.
            if (loadXMLFileType == LoadXMLFileType.Minoza)
            {
                Log.Logging.Error(className, "LoadFromManageFileEx", "ManageFile読み込みで不整合が発生");
                loadXMLFileType = LoadXMLFileType.NotFound;
            }
            return loadXMLFileType;
        }

        /// <summary>
        /// Parses into a separate XmlDocument, so the instance's own document, possibly cleared by
        /// the failed load, is not replaced. Only the system name is checked here, not the object
        /// root or the schema.
        /// </summary>
        private LoadXMLFileType _LoadManageFileEx()
        {
            if (IsExist())
            {
                XmlDocument doc = null;
                doc = new XmlDocument();
                try
                {
                    doc.XmlResolver = null;
                    doc.Load(myFileName);
                }
                catch (Exception e)
                {
                    // Logged at Info level; an unparsable file falls through to NotFound.
                    Log.Logging.Info(className, "_LoadManageFileEx", "読み込みに失敗しました", e);
                    doc = null;
                }

                if (doc != null)
                {
                    if (IsMySystemFile(doc))
                    {
                        return LoadXMLFileType.Minoza;
                    }
                    else
                    {
                        return LoadXMLFileType.NotApplicable;
                    }
                }
            }
            return LoadXMLFileType.NotFound;
        }


        /// <summary>
        /// XMLチェック可否状態取得メソッド
        /// </summary>
        /// <returns></returns>
        private bool CheckValidateXML()
        {
            // Validation is tied to logging. It is on only for the dictation and transcription
            // modules, and only when logging is enabled for that module; every other component
            // type skips it.
            DSS.UtilityLib.ComponentType comType = DSS.UtilityLib.AppEnvironment.GetComponentType();
            if (comType == DSS.UtilityLib.ComponentType.DictationModule)
            {
                return DSS.DSSLogger.LogManager.IsEnableLogging(DSS.DSSLogger.ComponentType.DictationModule);
            }
            else if (comType == DSS.UtilityLib.ComponentType.TranscriptionModule)
            {
                return (DSS.DSSLogger.LogManager.IsEnableLogging(DSS.DSSLogger.ComponentType.TranscriptionModule));
            }

            return false;
        }

        /// <summary>
        /// 編集歴のオプション値列挙型から表示用の文字列に変換
        /// </summary>
        /// <param name="process">制作工程</param>
        /// <param name="status">作業状態</param>
        /// <returns></returns>
        internal static string GetProcessStatusHistoryValueStringToDisplayString
        (DictationProcess process, DictationStatus status)
        {
            // Builds the display text as the process text, a slash and the status text, each taken
            // from the glossary. A value outside the listed cases adds nothing, so an unknown
            // process gives text that starts with the slash, and an unknown status gives text that
            // ends with it.
            StringBuilder disTxt = new StringBuilder();
            switch (process)
            {
                case DictationProcess.Recording: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_RECORDING)); break;
                case DictationProcess.WaitTranscription: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_WAITTYPING)); break;
                case DictationProcess.Transcription: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_EDIT_HIST_TYPING2)); break;
                case DictationProcess.WaitCheckout: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_WAITCHECKR)); break;
                case DictationProcess.Checkout: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_CHECKIN)); break;
                case DictationProcess.Checkin: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_EDIT_HIST_CHECKR)); break;
                case DictationProcess.Confirmation: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_PROOFREAD)); break;
                case DictationProcess.WaitAssignment: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_WAIT_ASSIGN)); break;
            }

            disTxt.Append(@"/");

            switch (status)
            {
                case DictationStatus.None: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_MOVE_NON)); break;
                case DictationStatus.New: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_NEW)); break;
                case DictationStatus.Revision: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_RE)); break;
                case DictationStatus.InProgress: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_INPROGRESS)); break;
                case DictationStatus.Completed: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_COMPLETED)); break;
                case DictationStatus.Failed: disTxt.Append(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_FALSE)); break;
            }

            return disTxt.ToString();
        }

        /// <summary>
        /// 編集歴のオプション値文字列から表示用の文字列に変換
        /// </summary>
        /// <param name="nodeText">編集歴オプション値</param>
        /// <returns></returns>
        private string GetProcessStatusHistoryValueStringToDisplayString(string nodeText)
        {
            // The stored form is the two enum values as unsigned decimal text joined by a dot, as
            // produced by GetProcessStatusHistoryValueStringToNodeString. Text that does not split
            // into exactly two parts gives an empty string.
            if (nodeText == null)
            {
                return "";
            }
            DictationProcess pr = (DictationProcess)(-1);
            DictationStatus st = (DictationStatus)(-1);

            string[] arrprst = nodeText.Split('.');
            if (arrprst == null || arrprst.Length != 2)
            {
                return "";
            }
            // A half that is empty or fails to parse keeps -1, and a parsed value outside the
            // listed cases also matches nothing, so only the slash and the other half appear in
            // the result.
            pr = NodeTextToDictationProcess(arrprst[0]);
            st = NodeTextToDictationStatus(arrprst[1]);
            return GetProcessStatusHistoryValueStringToDisplayString(pr, st);
        }

        /// <summary>
        /// 編集歴のオプション値を見出し情報ファイルの登録文字列に変換
        /// </summary>
        /// <param name="nodeText">編集歴オプション値</param>
        /// <returns></returns>
        private string GetProcessStatusHistoryValueStringToNodeString(string nodeText)
        {
            // Reverses the display conversion. It splits on the slash, matches each half against
            // the same glossary strings ignoring case, and writes process.status as numbers. A
            // half that matches nothing keeps -1 and is still written through the uint cast rather
            // than left out.
            if (nodeText == null)
            {
                return "";
            }
            DictationProcess pr = (DictationProcess)(-1);
            DictationStatus st = (DictationStatus)(-1);

            // Glossary text that itself contains a slash would split into more than two parts, and
            // the whole value then becomes an empty string.
            string[] arrprst = nodeText.Split('/');
            if (arrprst == null || arrprst.Length != 2)
            {
                return "";
            }

            #region 制作工程
            if (arrprst[0].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_RECORDING).ToUpper()) == 0)
            {
                pr = DictationProcess.Recording;
            }
            else if (arrprst[0].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_WAITTYPING).ToUpper()) == 0)
            {
                pr = DictationProcess.WaitTranscription;
            }
            else if (arrprst[0].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_EDIT_HIST_TYPING2).ToUpper()) == 0)
            {
                pr = DictationProcess.Transcription;
            }
            else if (arrprst[0].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_WAITCHECKR).ToUpper()) == 0)
            {
                pr = DictationProcess.WaitCheckout;
            }
            else if (arrprst[0].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_CHECKIN).ToUpper()) == 0)
            {
                pr = DictationProcess.Checkout;
            }
            else if (arrprst[0].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_EDIT_HIST_CHECKR).ToUpper()) == 0)
            {
                pr = DictationProcess.Checkin;
            }
            else if (arrprst[0].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_PROOFREAD).ToUpper()) == 0)
            {
                pr = DictationProcess.Confirmation;
            }
            else if (arrprst[0].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_WAIT_ASSIGN).ToUpper()) == 0)
            {
                pr = DictationProcess.WaitAssignment;
            }
            #endregion

            #region 作業状態
            if (arrprst[1].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_MOVE_NON).ToUpper()) == 0)
            {
                st = DictationStatus.None;
            }
            else if (arrprst[1].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_NEW).ToUpper()) == 0)
            {
                st = DictationStatus.New;
            }
            else if (arrprst[1].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_RE).ToUpper()) == 0)
            {
                st = DictationStatus.Revision;
            }
            else if (arrprst[1].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_INPROGRESS).ToUpper()) == 0)
            {
                st = DictationStatus.InProgress;
            }
            else if (arrprst[1].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_COMPLETED).ToUpper()) == 0)
            {
                st = DictationStatus.Completed;
            }
            else if (arrprst[1].ToUpper().CompareTo(GUIResourceLib.Glossary.GetString((int)GUIResourceLib.DsReferenceString.RK_TP_STATUS_FALSE).ToUpper()) == 0)
            {
                st = DictationStatus.Failed;
            }
            #endregion

            StringBuilder ret = new StringBuilder(DictationProcessToNodeText(pr));
            ret.Append(@".");
            ret.Append(DictationStatusToNodeText(st));
            return ret.ToString();
        }

        /// <summary>
        /// サンプリングレート取出しメソッド
        /// </summary>
        /// <param name="nodeString"></param>
        /// <returns></returns>
        private int GetSamplingRateFromNodeString(string nodeString)
        {
            // Example: 44.1kHz finds the unit at index 4, parses 44.1 and returns 44100. With no
            // unit, IndexOf returns -1 and Substring throws, which is logged and gives 0.
            // double.Parse follows the current culture's decimal separator, and the int cast drops
            // any fraction.
            int samplingRate = 0;
            try
            {
                string str = nodeString.Substring(0, nodeString.ToUpper().IndexOf(XMLDATA_SAMPLING_RATE_UNIT.ToUpper()));
                samplingRate = (int)(double.Parse(str) * 1000);
            }
            catch(Exception ex)
            {
                Log.Logging.Error(className, "GetSamplingRateFromNodeString", nodeString, ex);
            }
            return samplingRate;
        }

        /// <summary>
        /// サンプリングレート取出しメソッド
        /// </summary>
        /// <param name="samplingRate"></param>
        /// <returns></returns>
        private string GetSamplingRateString(int samplingRate)
        {
            string strSamplingRate = null;
            try
            {
                // Inverse of the parser: 44100 becomes 44.1 and then 44.1kHz, and 8000 becomes
                // 8kHz. ToString uses the current culture, so text written under one decimal
                // separator must be read back under a culture that uses the same one.
                double dblSamplingRate = (double)samplingRate / (double)1000;
                StringBuilder strBuff = new StringBuilder(dblSamplingRate.ToString());
                strBuff.Append(XMLDATA_SAMPLING_RATE_UNIT);
                strSamplingRate = strBuff.ToString();
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetSamplingRateString", samplingRate.ToString(), ex);
            }
            return strSamplingRate;
        }

        /// <summary>
        /// ビットレート取出しメソッド
        /// </summary>
        /// <param name="nodeString"></param>
        /// <returns></returns>
        private int GetBitRateFromNodeString(string nodeString)
        {
            int bitRate = 0;
            try
            {
                // Same scheme as the sampling rate with the kbps unit: 128kbps parses to 128000.
                // Missing units or bad numbers are logged and give 0.
                string str = nodeString.Substring(0, nodeString.ToUpper().IndexOf(XMLDATA_BIT_RATE_UNIT.ToUpper()));
                bitRate = (int)(double.Parse(str) * 1000);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetBitRateFromNodeString", nodeString, ex);
            }
            return bitRate;
        }

        /// <summary>
        /// ビットレート取出しメソッド
        /// </summary>
        /// <param name="bitRate"></param>
        /// <returns></returns>
        private string GetBitRateString(int bitRate)
        {
            string strBitRate = null;
            try
            {
                // 128000 is written as 128kbps. A rate that is not a whole multiple of 1000 keeps
                // its fraction, such as 12500 written as 12.5kbps.
                double dblBitRate = (double)(bitRate) / (double)1000;
                StringBuilder strBuff = new StringBuilder(dblBitRate.ToString());
                strBuff.Append(XMLDATA_BIT_RATE_UNIT);
                strBitRate = strBuff.ToString();
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetBitRateString", bitRate.ToString(), ex);
            }
            return strBitRate;
        }

        /// <summary>
        /// 量子化ビット数取出しメソッド
        /// </summary>
        /// <param name="nodeString"></param>
        /// <returns></returns>
        private int GetQuantizationBitRateFromNodeString(string nodeString)
        {
            int quantizationBitRate = 0;
            try
            {
                // Quantization is stored as an integer followed by bit, so 16bit parses to 16.
                // Fractional text such as 16.5bit fails int.Parse and gives 0 after logging.
                string str = nodeString.Substring(0, nodeString.ToUpper().IndexOf(XMLDATA_QUANTIZATION_BIT_RATE_UNIT.ToUpper()));
                quantizationBitRate = (int.Parse(str));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetQuantizationBitRateFromNodeString", nodeString, ex);
            }
            return quantizationBitRate;
        }

        /// <summary>
        /// 量子化ビット数取出しメソッド
        /// </summary>
        /// <param name="quantization"></param>
        /// <returns></returns>
        private string GetQuantizationBitRateString(int quantization)
        {
            string strQuantizationBitRate = null;
            try
            {
                // 16 is written as 16bit; no scaling applies, unlike the two rate helpers above.
                StringBuilder strBuff = new StringBuilder(quantization.ToString());
                strBuff.Append(XMLDATA_QUANTIZATION_BIT_RATE_UNIT);
                strQuantizationBitRate = strBuff.ToString();
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetQuantizationBitRateString", quantization.ToString(), ex);
            }
            return strQuantizationBitRate;
        }

        #region 管理ファイルに関する参照・編集
        /// <summary>
        /// 新規に作りにファイルの構造を作る
        /// </summary>
        private void MakeDefaultNodes()
        {
            if (myXmlDocument == null)
            {
                return;
            }
            // Removes any existing content first, so the skeleton replaces whatever the document
            // held.
            myXmlDocument.RemoveAll();

            // XmlDeclaration
            XmlDeclaration newLine = myXmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
            myXmlDocument.AppendChild(newLine);

            // root
            XmlElement rootNode = myXmlDocument.CreateElement(XPATH_ROOT.Substring(1));
            if (rootNode == null)
            {
                return;
            }
            myXmlDocument.AppendChild(rootNode);

            // system_name
            XmlElement systemNameNode = myXmlDocument.CreateElement(XPATH_SYSTEM_NAME.Substring(1));
            if (systemNameNode == null)
            {
                return;
            }
            // Element names come from the XPath constants minus their leading slash: root, then
            // system_name and file_version under it. The system name and version written here are
            // what IsMySystemFile checks on a later load.
            systemNameNode.InnerText = XMLDATA_CURENT_SYSTEM_NAME;
            rootNode.AppendChild(systemNameNode);

            // file_version
            XmlElement fileVersionNode = myXmlDocument.CreateElement(XPATH_FILE_VERSION.Substring(1));
            if (fileVersionNode == null)
            {
                return;
            }
            fileVersionNode.InnerText = XMLDATA_CURENT_FILE_VERSION;
            rootNode.AppendChild(fileVersionNode);

            // dictation or document
            XmlElement objectNode = myXmlDocument.CreateElement((objectKind == WorkItemKind.Dictation) ?
                XPATH_DICTATION_ROOT.Substring(1) : XPATH_DOCUMENT_ROOT.Substring(1));
            if (objectNode == null)
            {
                return;
            }
            // The object element, dictation for a dictation and document for any other kind, is
            // left empty; later setters create their own children under it on demand.
            rootNode.AppendChild(objectNode);
        }
        
        /// <summary>
        /// 新しいNodeを作る
        /// </summary>
        /// <param name="parentNode">親Node</param>
        /// <param name="targetName">目指すパス</param>
        /// <returns>既存のNodeがあったら、そのNodeを上書き</returns>
        private XmlNode MakeNewNode(XmlNode parentNode, string targetName)
        {
            // The two-argument form always replaces an existing child of the same name, discarding
            // its text and children. Callers use it only after their own lookup found nothing, or
            // when a fresh element is wanted.
            return MakeNewNode(parentNode, targetName, true);
        }

        /// <summary>
        /// 新しいNodeを作る
        /// </summary>
        /// <param name="parentNode">親Node</param>
        /// <param name="targetName">目指すパス</param>
        /// <param name="overwrite">既存のNodeがあったらすぐ上書きかどうかのフラグ</param>
        /// <returns></returns>
        private XmlNode MakeNewNode(XmlNode parentNode, string targetName, bool overwrite)
        {
            if (parentNode == null)
            {
                return null;
            }
            if (myXmlDocument == null)
            {
                return null;
            }

            XmlNode node = null;
            // With overwrite true, a child with the target name is swapped for a new empty
            // element. With overwrite false, a new element is always appended; repeated elements
            // such as mailinfo entries and profile list entries are built that way.
            if (overwrite)
            {
                try
                {
                    // Stripping the slash turns the constant into a bare name, which
                    // SelectSingleNode matches only among the direct children of parentNode.
                    node = parentNode.SelectSingleNode(targetName.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "MakeNewNode", targetName, ex);
                }
            }
            // A replacement takes the old node's position; otherwise the new element goes after
            // every existing child.
            XmlNode retNode = myXmlDocument.CreateElement(targetName.Substring(1));
            if (retNode != null)
            {
                if (node != null)
                {
                    parentNode.ReplaceChild(retNode, node);
                }
                else
                {
                    parentNode.AppendChild(retNode);
                }
            }
            return retNode;
        }

        /// <summary>
        /// ファイルの種類情報を取り出す
        /// </summary>
        /// <returns></returns>
        private WorkItemKind GetObjectKind()
        {
            if (myXmlDocument == null)
            {
                return WorkItemKind.Unknown;
            }
            XmlNode dictationNode = null;
            try
            {
                // Dictation wins if both roots exist. A document with neither gives Unknown, which
                // later makes validation skip and stops MakeNewManageFile from building a
                // skeleton.
                dictationNode = myXmlDocument.SelectSingleNode(XPATH_DICTATION_ROOT_FULLPATH);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetObjectKind", XPATH_DICTATION_ROOT_FULLPATH, ex);
            }
            if (dictationNode != null)
            {
                return WorkItemKind.Dictation;
            }

            try
            {
                dictationNode = myXmlDocument.SelectSingleNode(XPATH_DOCUMENT_ROOT_FULLPATH);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetObjectKind", XPATH_DOCUMENT_ROOT_FULLPATH, ex);
            }
            if (dictationNode != null)
            {
                return WorkItemKind.Document;
            }

            return WorkItemKind.Unknown;
        }
        #endregion

        #region 管理ファイルの項目への参照・編集
        /// <summary>
        /// 項目Nodeへの参照
        /// </summary>
        /// <param name="targetPath">パスXml文字列</param>
        /// <returns></returns>
        private XmlNode GetSimpleNode(string targetPath)
        {
            if (myXmlDocument == null)
            {
                return null;
            }
            // Every simple path is anchored under the object root chosen by objectKind, so with
            // the wrong kind a lookup finds nothing rather than failing.
            StringBuilder path = new StringBuilder((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
            path.Append(targetPath);

            string xPath = path.ToString();
            XmlNode ret = null;
            try
            {
                ret = myXmlDocument.SelectSingleNode(xPath);
            }
            catch (Exception ex)
            {
                // An XPath error is logged and handled like a missing node.
                Log.Logging.Error(className, "GetSimpleNode", xPath, ex);
            }
            return ret;
        }

        /// <summary>
        /// 項目Nodeの値
        /// </summary>
        /// <param name="targetPath">パスXml文字列</param>
        /// <returns></returns>
        private string GetSimpleNodeText(string targetPath)
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            if (targetPath == null || targetPath == "")
            {
                return null;
            }
            // Returns null for a missing element, unlike the parent-relative overload below, which
            // returns an empty string; callers that test for null rely on this difference.
            XmlNode node = GetSimpleNode(targetPath);
            if (node == null || node.InnerText == null)
            {
                return null;
            }
            return node.InnerText;
        }

        /// <summary>
        /// 項目Nodeの値
        /// </summary>
        /// <param name="targetParent">親Node</param>
        /// <param name="targetPath">パスXml文字列</param>
        /// <returns></returns>
        private string GetSimpleNodeText(XmlNode targetParent, string targetPath)
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            if (targetParent == null)
            {
                return null;
            }
            if (targetPath == null || targetPath == "")
            {
                return null;
            }
            XmlNode node = null;
            try
            {
                // The leading slash is stripped, so the lookup is a child name relative to
                // targetParent rather than an absolute path.
                node = targetParent.SelectSingleNode(targetPath.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetSimpleNodeText", targetPath, ex);
            }
            // A missing child reads as an empty string, so list readers such as GetOptionItemData
            // see empty text, not null, for an absent label or value.
            if (node == null || node.InnerText == null)
            {
                return "";
            }
            return node.InnerText;
        }

        /// <summary>
        /// ハンドレベル等のUserInfo
        /// </summary>
        /// <param name="targetParent">親Node</param>
        /// <returns></returns>
        private UserInfo GetUserInfo(XmlNode targetParent)
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            if (targetParent == null)
            {
                return null;
            }
            String hostName = "";
            String userName = "";
            UserInfo obj = null;

            XmlNode hostNode = null;
            try
            {
                // The author and transcriptionist parents, and each edit history entry, all use
                // the same host_name and user_name child names.
                hostNode = targetParent.SelectSingleNode(XPATH_AUTHOR_HOSTNAME.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetUserInfo", string.Empty, ex);
            }
            if (hostNode != null && hostNode.InnerText != null)
            {
                hostName = hostNode.InnerText;
            }

            XmlNode userNode = null;
            try
            {
                userNode = targetParent.SelectSingleNode(XPATH_AUTHOR_USERNAME.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetUserInfo", string.Empty, ex);
            }
            if (userNode != null && userNode.InnerText != null)
            {
                userName = userNode.InnerText;
            }

            // Both names must be non-empty. A host without a user name, or the reverse, reads as
            // no user at all, which also makes GetEditJobHistory drop such an entry.
            if (hostName != null && hostName != "" && userName != null && userName != "")
            {
                obj = new UserInfo(hostName, userName);
            }
            return obj;
        }

        /// <summary>
        /// 項目Nodeの値設定
        /// </summary>
        /// <param name="targetPath">パスXml文字列</param>
        /// <param name="value">Nodeに設定する値</param>
        /// <param name="force"></param>
        /// <returns></returns>
        private bool SetSimpleNodeText(string targetPath, string value, bool force)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            // An empty path means there is nothing to write and is reported as success.
            if (targetPath == null || targetPath == "")
            {
                return true;
            }
            XmlNode node = GetSimpleNode(targetPath);
            if (node == null)
            {
                // With force, a missing element is created directly under the object root. Paths
                // passed here must therefore be single element names such as /guid, because
                // MakeNewNode turns the whole remaining text into one element name.
                if (force)
                {
                    XmlNode parentNode = null;
                    try
                    {
                        parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                        XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                    }
                    catch (Exception ex)
                    {
                        Log.Logging.Error(className, "SetSimpleNodeText", targetPath, ex);
                    }

                    node = MakeNewNode(parentNode, targetPath);
                    if (node == null)
                    {
                        return false;
                    }
                }
            }
            // null is accepted as value. DateTimeToString returns null for DateTime.MinValue, and
            // that is how date elements get cleared.
            node.InnerText = value;
            return true;
        }

        /// <summary>
        /// ハンドレベル等のUserInfoに設定
        /// </summary>
        /// <param name="targetParent">親Node</param>
        /// <param name="userInfo">Nodeに設定するユーザと端末情報</param>
        /// <returns></returns>
        private bool SetUserInfo(XmlNode targetParent, UserInfo userInfo)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            if (targetParent == null)
            {
                return false;
            }

            // null removes every child of targetParent, not only the host and user nodes, so any
            // other children under that parent disappear too.
            if (userInfo == null)
            {
                targetParent.RemoveAll();
                return true;
            }

            XmlNode hostNode = null;
            try
            {
                hostNode = targetParent.SelectSingleNode(XPATH_AUTHOR_HOSTNAME.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetUserInfo", string.Empty, ex);
            }
            if (hostNode == null)
            {
                // Existing host and user nodes are reused in place, and missing ones are appended,
                // so repeated writes do not duplicate them.
                hostNode = MakeNewNode(targetParent, XPATH_AUTHOR_HOSTNAME);
            }
            XmlNode userNode = null;
            try
            {
                userNode = targetParent.SelectSingleNode(XPATH_AUTHOR_USERNAME.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetUserInfo", string.Empty, ex);
            }
            if (userNode == null)
            {
                userNode = MakeNewNode(targetParent, XPATH_AUTHOR_USERNAME);
            }
            if (hostNode != null)
            {
                hostNode.InnerText = userInfo.HostName;
            }
            if (userNode != null)
            {
                userNode.InnerText = userInfo.UserName;
            }
            return true;
        }
        #endregion
        #endregion

        #region 音声/文書系情報
        #region Node参照・編集
        /// <summary>
        /// ファイル形式Node値をDssFileFormat型に変換
        /// </summary>
        /// <param name="nodeText">ファイル形式Node値</param>
        /// <returns></returns>
        private DssFileFormat NodeTextToDssFileFormat(string nodeText)
        {
            DssFileFormat obj = (DssFileFormat)0;
            if (nodeText == null || nodeText == "")
            {
                return obj;
            }
            try
            {
                // uint.Parse accepts only non-negative decimal text. For example, 3 becomes
                // (DssFileFormat)3, with no check that the enum defines 3.
                obj = (DssFileFormat)uint.Parse(nodeText);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "NodeTextToDssFileFormat", nodeText, ex);
            }
            return obj;
        }

        /// <summary>
        /// DssFileFormat型のファイル形式をNodeテキストに変換
        /// </summary>
        /// <param name="value">ファイル形式</param>
        /// <returns></returns>
        private string DssFileFormatToNodeText(DssFileFormat value)
        {
            return ((uint)value).ToString();
        }

        /// <summary>
        /// 優先指示Node値をDssPriorityStatus型に変換
        /// </summary>
        /// <param name="nodeText">優先指示Node値</param>
        /// <returns></returns>
        private DssPriorityStatus NodeTextToDssPriorityStatus(string nodeText)
        {
            // Only the exact text 01 means Urgently; 00, other text and empty text all read as
            // Normal.
            DssPriorityStatus obj = DssPriorityStatus.Normal;
            if (nodeText == null || nodeText == "")
            {
                return obj;
            }
            if (nodeText.CompareTo("01") == 0)
            {
                obj = DssPriorityStatus.Urgently;
            }
            return obj;
        }

        /// <summary>
        /// DssPriorityStatus型の優先指示をNodeテキストに変換
        /// </summary>
        /// <param name="value">優先指示</param>
        /// <returns></returns>
        private string DssPriorityStatusToNodeTexxt(DssPriorityStatus value)
        {
            if (value == DssPriorityStatus.Urgently)
            {
                return "01";
            }
            return "00";
        }

        /// <summary>
        /// 作業状態Node値をDictationStatus型に変換
        /// </summary>
        /// <param name="nodeText">作業状態Node値</param>
        /// <returns></returns>
        private DictationStatus NodeTextToDictationStatus(string nodeText)
        {
            // -1 marks no status and differs from any value uint.Parse can produce. It is returned
            // for empty text and kept when parsing fails.
            DictationStatus obj = (DictationStatus)(-1);
            if (nodeText == null || nodeText == "")
            {
                return obj;
            }
            try
            {
                obj = (DictationStatus)uint.Parse(nodeText);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "NodeTextToDictationStatus", nodeText, ex);
            }
            return obj;
        }

        /// <summary>
        /// DictationStatus型の作業状態をNodeテキストに変換
        /// </summary>
        /// <param name="value">作業状態</param>
        /// <returns></returns>
        private string DictationStatusToNodeText(DictationStatus value)
        {
            // The uint cast turns -1 into the largest uint value, so an unset status is still
            // written as digits rather than left empty.
            return ((uint)value).ToString();
        }

        /// <summary>
        /// 制作工程Node値をDictationProcess型に変換
        /// </summary>
        /// <param name="nodeText">制作工程Node値</param>
        /// <returns></returns>
        private DictationProcess NodeTextToDictationProcess(string nodeText)
        {
            DictationProcess obj = (DictationProcess)(-1);
            if (nodeText == null || nodeText == "")
            {
                return obj;
            }
            try
            {
                obj = (DictationProcess)uint.Parse(nodeText);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "NodeTextToDictationProcess", nodeText, ex);
            }
            return obj;
        }

        /// <summary>
        /// DictationProcess型の制作工程をNodeテキストに変換
        /// </summary>
        /// <param name="value">制作工程</param>
        /// <returns></returns>
        private string DictationProcessToNodeText(DictationProcess value)
        {
            // The same uint cast applies to the process, so a -1 process is also written as the
            // largest uint value.
            return ((uint)value).ToString();
        }

        /// <summary>
        /// 音声認識Node値をboolean型に変換
        /// </summary>
        /// <param name="nodeText">音声認識Node値</param>
        /// <returns></returns>
        private bool NodeTextToVoiceRecognition(string nodeText)
        {
            if (nodeText == null)
            {
                return false;
            }
            if (nodeText.CompareTo("01") == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// boolean型の音声認識をNodeテキストに変換
        /// </summary>
        /// <param name="value">音声認識</param>
        /// <returns></returns>
        private string VoiceRecognitionToNodeText(bool value)
        {
            if (value == false)
            {
                return "00";
            }

            return "01";
        }

        /// <summary>
        /// LicenceID Node値をDssLicenseID型に変換
        /// </summary>
        /// <param name="nodeText">LicenceID Node値</param>
        /// <returns></returns>
        private DssLicenseID NodeTextToLicenseID(string nodeText)
        {
            DssLicenseID obj = DssLicenseID.NotUsed;
            if (nodeText == null || nodeText == "")
            {
                return obj;
            }

            // Exact, case-sensitive match against three fixed codes. Anything else, including
            // empty text, is NotUsed, and LicenseIDToNodeText writes the same three codes back.
            if (nodeText.CompareTo("00000001") == 0)
            {
                obj = DssLicenseID.DESPLAYER2004;
            }
            else if (nodeText.CompareTo("00000002") == 0)
            {
                obj = DssLicenseID.DESPLAYER2000;
            }
            else if (nodeText.CompareTo("00000003") == 0)
            {
                obj = DssLicenseID.DESPLAYER2002;
            }
            return obj;
        }

        /// <summary>
        /// DssLicenseID型のLicenseIDをNodeテキストに変換
        /// </summary>
        /// <param name="value">LicenseID</param>
        /// <returns></returns>
        private string LicenseIDToNodeText(DssLicenseID value)
        {
            switch (value)
            {
                case DssLicenseID.DESPLAYER2004:
                    return "00000001";
                case DssLicenseID.DESPLAYER2000:
                    return "00000002";
                case DssLicenseID.DESPLAYER2002:
                    return "00000003";
                default:
                    return "";
            }
        }

        /// <summary>
        /// LockStatusID Node値をboolean型に変換
        /// </summary>
        /// <param name="nodeText">LockStatusID Node値</param>
        /// <returns></returns>
        private bool NodeTextToLockStatus(string nodeText)
        {
            if (nodeText == null)
            {
                return false;
            }

            // Only 00 means locked. LockStatusToNodeText writes FF for unlocked, and any other
            // text also reads as unlocked.
            if (nodeText.CompareTo("00") == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// boolean型のロック状態をNodeテキストに変換
        /// </summary>
        /// <param name="lockStatus">ロック状態</param>
        /// <returns></returns>
        private string LockStatusToNodeText(bool lockStatus)
        {
            if (lockStatus == false)
            {
                return "FF";
            }
            else
            {
                return "00";
            }
        }

        /// <summary>
        /// Quality情報Node値をDssQuality型に変換
        /// </summary>
        /// <param name="nodeText">Quality情報Node値</param>
        /// <returns></returns>
        private DssQuality NodeTextToDssQuality(string nodeText)
        {
            DssQuality obj = (DssQuality)0;
            if (nodeText == null || nodeText == "")
            {
                return obj;
            }
            try
            {
                obj = (DssQuality)uint.Parse(nodeText);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "NodeTextToDssQuality", nodeText, ex);
            }
            return obj;
        }

        /// <summary>
        /// DssQuality型のQuality情報をNodeテキストに変換
        /// </summary>
        /// <param name="value">Quality情報</param>
        /// <returns></returns>
        private string DssFileFormatToNodeText(DssQuality value)
        {
            // Overload of the file-format writer for DssQuality. SetDssQualityDetail uses it to
            // store the quality enum as unsigned decimal text, which NodeTextToDssQuality parses
            // back.
            return ((uint)value).ToString();
        }

        /// <summary>
        /// DateTime型の日時をNode値に変換
        /// </summary>
        /// <param name="dateTime">Node値に変換する日時</param>
        /// <returns></returns>
        private string DateTimeToString(DateTime dateTime)
        {
            // DateTime.MinValue maps to null, so the element ends up without a date;
            // StringToDateTime maps empty text back to MinValue.
            if (dateTime == DateTime.MinValue)
            {
                return null;
            }
            // The s format gives yyyy-MM-ddTHH:mm:ss with no offset and no culture dependence.
            // Milliseconds follow after a dot as three digits, so 5 ms is stored as 005.
            // DateTime.Kind is not stored, so values read back with Kind Unspecified.
            StringBuilder buff = new StringBuilder(dateTime.ToString("s"));
            buff.Append('.');
            buff.Append(string.Format("{0:D03}", dateTime.Millisecond));
            return buff.ToString();
        }

        /// <summary>
        /// Node値をDateTime型の日時に変換
        /// </summary>
        /// <param name="dateTime">Node値</param>
        /// <returns></returns>
        private DateTime StringToDateTime(string dateTime)
        {
            if (dateTime == null || dateTime == "")
            {
                return DateTime.MinValue;
            }

            // Turning T into a dash makes the text split into exactly four parts: year, month, day
            // and HH:mm:ss.fff. Any other count reads as DateTime.MinValue; for example, an offset
            // such as -05:00 adds a fifth part.
            string WorkDateTime = dateTime.Replace('T', '-');
            List<string> datelist = new List<string>(WorkDateTime.Split('-'));
            List<string> timelist = null;
            if (datelist.Count != 4)
            {
                return DateTime.MinValue;
            }
            timelist = new List<string>(datelist[3].Split(':'));
            if (timelist.Count != 3)
            {
                return DateTime.MinValue;
            }
            // Milliseconds are the text after the last dot in the seconds part, so 05.123 gives
            // seconds 05 and milliseconds 123. The writer always pads to three digits, which keeps
            // that reading exact.
            string mic_second = timelist[2].Substring(timelist[2].LastIndexOf('.') + 1);
            timelist[2] = timelist[2].Substring(0, timelist[2].LastIndexOf('.'));

            DateTime retDateTime = DateTime.MinValue;

            try
            {
                int year, month, day, hour, minute, second, milliemond;
                year = int.Parse(datelist[0]);
                month = int.Parse(datelist[1]);
                day = int.Parse(datelist[2]);
                hour = int.Parse(timelist[0]);
                minute = int.Parse(timelist[1]);
                second = int.Parse(timelist[2]);
                milliemond = int.Parse(mic_second);

                // The DateTime constructor rejects out-of-range parts, such as month 13 or second
                // 60. That exception is logged and the result stays DateTime.MinValue.
                retDateTime = new DateTime(year, month, day, hour, minute, second, milliemond);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "StringToDateTime", dateTime, ex);
            }

            return retDateTime;
        }

        /// <summary>
        /// システム固有のファイルパス（ドライブ：\ディレクトリ）をNode値に変換
        /// </summary>
        /// <param name="pathString">システム固有のファイルパス</param>
        /// <returns></returns>
        private string PathStringToPathNodeText(string pathString)
        {
            // Identity conversion: paths are stored exactly as given and read back unchanged by
            // PathNodeTextToPathString.
            return pathString;
        }

        /// <summary>
        /// Node値をシステム固有のファイルパス（ドライブ：\ディレクトリ）に変換
        /// </summary>
        /// <param name="nodeText">システム固有のファイルパス</param>
        /// <returns></returns>
        private string PathNodeTextToPathString(string nodeText)
        {
            return nodeText;
        }
        #endregion Node参照・編集

        #region インスタンス参照・編集
        /// <summary>
        /// 編集履歴情報の変更前情報・変更後情報の型を取得
        /// </summary>
        /// <param name="kind">編集履歴情報処理</param>
        /// <returns></returns>
        private object GetEditHistorysOptionalType(EditJobHistory.JobKind kind)
        {
            // Returns a sample value whose runtime type picks the conversion for an entry's
            // original and after values: string for the address and text kinds, DssPriorityStatus
            // for ChangeEmergency, int for LevelupPriority, bool for LittleOrLong and
            // DssOptionItem for ChangeOptionItem. null means the entry carries no before and after
            // values.
            switch (kind)
            {
                case EditJobHistory.JobKind.Send:
                case EditJobHistory.JobKind.Reservation:
                case EditJobHistory.JobKind.Redirect:
                    return "new_string";
                case EditJobHistory.JobKind.ChangeEmergency:
                    return DssPriorityStatus.Normal;
                case EditJobHistory.JobKind.LevelupPriority:
                    return 0;
                case EditJobHistory.JobKind.LittleOrLong:
                    return false;
                case EditJobHistory.JobKind.ChangeWordProcessStatus:
                case EditJobHistory.JobKind.RecordingComment:
                case EditJobHistory.JobKind.InstructionComment:
                case EditJobHistory.JobKind.DialingNumber:
                    return "new_string";
                case EditJobHistory.JobKind.ChangeOptionItem:
                    return new DssOptionItem();
                default:
                    return null;
            }
        }

        /// <summary>
        /// 編集履歴情報処理のNode値をEditJobKind型に変換
        /// </summary>
        /// <param name="nodeText">編集履歴情報処理Node値</param>
        /// <returns></returns>
        private EditJobHistory.JobKind
        NodeStringToEditJobKind(string nodeText)
        {
            // Empty or unparsable text gives (JobKind)0. GetEditJobHistory drops any entry whose
            // kind equals JobKind.None.
            EditJobHistory.JobKind obj = (EditJobHistory.JobKind)0;
            if (nodeText == null || nodeText == "")
            {
                return obj;
            }
            try
            {
                obj = (EditJobHistory.JobKind)uint.Parse(nodeText);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "NodeStringToEditJobKind", nodeText, ex);
            }
            return obj;
        }

        /// <summary>
        /// EditJobKind型の編集歴情報処理をNodeテキストに変換
        /// </summary>
        /// <param name="value">編集歴情報処理</param>
        /// <returns></returns>
        private string EditJobKindToNodeText(EditJobHistory.JobKind value)
        {
            // Written as the enum's unsigned numeric value, the form NodeStringToEditJobKind
            // parses back.
            return ((uint)value).ToString();
        }

        /// <summary>
        /// 編集履歴情報分類のNode値をHistoryKind型に変換
        /// </summary>
        /// <param name="nodeText">編集履歴情報分類Node値</param>
        /// <returns></returns>
        private EditJobHistory.HistoryKind
        NodeStringToHistoryKind(string nodeText)
        {
            // Same parse rules as the job kind. GetEditJobHistory drops entries whose category
            // equals HistoryKind.None.
            EditJobHistory.HistoryKind obj = (EditJobHistory.HistoryKind)0;
            if (nodeText == null || nodeText == "")
            {
                return obj;
            }
            try
            {
                obj = (EditJobHistory.HistoryKind)uint.Parse(nodeText);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "NodeStringToHistoryKind", nodeText, ex);
            }
            return obj;
        }

        /// <summary>
        /// HistoryKind型の編集歴情報分類をNodeテキストに変換
        /// </summary>
        /// <param name="value">編集歴情報分類</param>
        /// <returns></returns>
        private string HistoryKindToNodeText(EditJobHistory.HistoryKind value)
        {
            return ((uint)value).ToString();
        }

        /// <summary>
        /// 編集履歴情報のオプションアイテムのNode値をDssOptionItem型に変換
        /// </summary>
        /// <param name="nodeText">編集履歴情報のオプションアイテムNode値</param>
        /// <returns></returns>
        private DssOptionItem NodeStringToHistoryOptionItem(string nodeText)
        {
            DssOptionItem ret = new DssOptionItem();
            if (nodeText == null || nodeText == "")
            {
                return ret;
            }
            // Expects id/name; for example, A1/Urgent gives Id A1 and Name Urgent. Text with no
            // slash or with more than one slash gives an item whose fields are left unset.
            string[] arrnode = nodeText.Split('/');
            if (arrnode == null || arrnode.Length != 2)
            {
                return ret;
            }
            ret.Id = arrnode[0];
            ret.Name = arrnode[1];
            return ret;
        }

        /// <summary>
        /// DssOptionItem型の編集歴情報のオプションアイテムをNodeテキストに変換
        /// </summary>
        /// <param name="item">編集歴情報のオプションアイテム</param>
        /// <returns></returns>
        private string HistoryOptionItemToNodeString(DssOptionItem item)
        {
            // Returns null when either part is null; SetEditJobHistory then stores that null as
            // the element's text.
            if (item.Id == null || item.Name == null)
            {
                return null;
            }
            StringBuilder ret = new StringBuilder(item.Id);
            ret.Append("/");
            ret.Append(item.Name);
            return ret.ToString();
        }

        /// <summary>
        /// 編集履歴情報の宛先（送信）のNode値をDelivery型に変換
        /// </summary>
        /// <param name="nodeText">編集履歴情報の宛先（送信）Node値</param>
        /// <returns></returns>
        private Delivery NodeStringToHistoryDelivery(string nodeText)
        {
            if (string.IsNullOrEmpty(nodeText))
            {
                return null;
            }

            // Markers are found by upper-casing the text, so matching ignores case, and only the
            // first occurrence of each marker is used.
            string[] TargetStrings = new string[5]{"[TO;"
                                                    ,"[CC;"
                                                    ,"[BCC;"
                                                    ,"[FROM;"
                                                    ,"[FTP;"};

            List<int> indexList = new List<int>();
            for (int i = 0; i < 5; i++)
            {
                int iPos = nodeText.ToUpper().IndexOf(TargetStrings[i]);
                if (iPos >= 0)
                {
                    indexList.Add(iPos);
                }
            }
            // Sorting the positions lets each segment run from one marker to the next, so the
            // markers may appear in any order. Example: [TO;x][FROM;y] gives positions 0 and 6 and
            // the segments [TO;x] and [FROM;y].
            indexList.Sort();

            if (indexList.Count == 0)
            {
                return null;
            }
            // 送信指示の解析
            var delivery = new Delivery();

            for (int i = 0; i < indexList.Count; i++)
            {
                string NodeString;
                if (i == (indexList.Count - 1))
                {
                    NodeString = nodeText.Substring(indexList[i]);
                }
                else
                {
                    NodeString = nodeText.Substring(indexList[i], (indexList[i + 1] - indexList[i]));
                }

                string sTmp;
                sTmp = NodeString.ToUpper();
                // An FTP segment switches the result to FTP only and ends parsing. E-mail data
                // gathered from earlier segments is discarded, and later segments are not read.
                if (sTmp.IndexOf(TargetStrings[4]) == 0)
                {
                    delivery.FTP = new FTPData();
                    delivery.FTP.Profiles.SplitString((char)59, NodeString.Substring(TargetStrings[4].Length).TrimEnd(']'));
                    delivery.EMail = null;
                    break;
                }

                if (delivery.EMail == null)
                {
                    delivery.EMail = new EMailData();
                    delivery.FTP = null;
                }

                // FROM also ends the loop, so segments after it are ignored.
                // HistoryDeliveryToNodeString always writes FROM after TO, CC and BCC, which keeps
                // its own output readable.
                if (sTmp.IndexOf(TargetStrings[3]) == 0)
                {
                    delivery.EMail.From = NodeString.Substring(TargetStrings[3].Length).TrimEnd(']');
                    break;
                }

                // The text after the marker, minus trailing brackets, is split into an address
                // list by SplitString, using the same separator the list was built with.
                if (sTmp.IndexOf(TargetStrings[0]) == 0)
                {
                    EMailAddressList tolist = new EMailAddressList((char)59);
                    tolist.SplitString((char)59, NodeString.Substring(TargetStrings[0].Length).TrimEnd(']'));
                    delivery.EMail.To = tolist;
                }
                if (sTmp.IndexOf(TargetStrings[1]) == 0)
                {
                    EMailAddressList ccList = new EMailAddressList((char)59);
                    ccList.SplitString((char)59, NodeString.Substring(TargetStrings[1].Length).TrimEnd(']'));
                    delivery.EMail.Cc = ccList;
                }

                if (sTmp.IndexOf(TargetStrings[2]) == 0)
                {
                    EMailAddressList bccList = new EMailAddressList((char)59);
                    bccList.SplitString((char)59, NodeString.Substring(TargetStrings[2].Length).TrimEnd(']'));
                    delivery.EMail.Bcc = bccList;
                }
            }

            return delivery;
        }

        /// <summary>
        /// Delivery型の編集歴情報の宛先（送信）Node値に変換
        /// </summary>
        /// <param name="item">編集歴情報の宛先（送信）</param>
        /// <returns></returns>
        private string HistoryDeliveryToNodeString(Delivery item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            string retString = string.Empty;
            
            // E-mail takes precedence over FTP. Empty lists and an empty From are left out, so a
            // Delivery whose e-mail part has no addresses gives an empty string.
            if (item.EMail != null)
            {
                retString += HistoryEMailAddressListToString("TO", item.EMail.To);
                retString += HistoryEMailAddressListToString("CC", item.EMail.Cc);
                retString += HistoryEMailAddressListToString("BCC", item.EMail.Bcc);
                if (!string.IsNullOrEmpty(item.EMail.From))
                {
                    retString += string.Format("[FROM;{0}]", item.EMail.From);
                }
            }
            else if (item.FTP != null && item.FTP.Profiles.Count > 0)
            {
                // FTP output is a single bracketed segment built from the profile list's SaveXML
                // text; a Delivery with no profiles gives an empty string.
                retString = "[FTP;" + item.FTP.Profiles.SaveXML() + "]";
            }

            return retString;
        }

        /// <summary>
        /// Produces [TYPE;text] from the list's SaveXML output, or an empty string for a null or
        /// empty list, so empty lists leave no marker behind.
        /// </summary>
        private string HistoryEMailAddressListToString(string type, EMailAddressList list)
        {
            string retString = string.Empty;
            if (list != null && list.Count > 0)
            {
                retString = "[" + type + ";" + list.SaveXML() + "]";
            }
            return retString;
        }

        /// <summary>
        /// 送信・受信情報参照メソッド
        /// </summary>
        /// <param name="statusString">ステータス</param>
        /// <param name="sendReceive">送信・受信情報パス</param>
        /// <returns></returns>
        private Delivery GetSendReceiveInfo(string statusString, string sendReceive)
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            // statusString may be empty but not null. It is compared only for delivery_send and
            // otherwise only decides the Failed flag.
            if (statusString == null)
            {
                return null;
            }
            if (sendReceive == null || sendReceive == "")
            {
                return null;
            }
            XmlNode sendNode = GetSimpleNode(sendReceive);
            if (sendNode == null)
            {
                return null;
            }

            XmlNode statusNode = null;
            try
            {
                statusNode = sendNode.SelectSingleNode(XPATH_DELIVERY_STATUS.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetSendReceiveInfo", statusString, ex);
            }

            Delivery retDelivery = null;
            EMailData mailInfo = null;
            FTPData ftpInfo = null;
            bool isValidStatus = true;
            // Only delivery_send carries a status child. A record is returned only when that child
            // equals statusString exactly, which is how reservation, sent and failed records share
            // one element.
            if (sendReceive.CompareTo(XPATH_DICTATION_DELIVERY_SEND) == 0)
            {
                if (statusNode != null && statusNode.InnerText != null && statusNode.InnerText.CompareTo(statusString) == 0)
                {
                    isValidStatus = true;
                }
                else
                {
                    isValidStatus = false;
                }
            }

            if (isValidStatus)
            {
                // Date and source folder use the parent-relative reader, so missing children give
                // empty text, which becomes DateTime.MinValue and an empty path.
                string dateString = GetSimpleNodeText(sendNode, XPATH_DELIVERY_DATE);
                DateTime delivDate = StringToDateTime(dateString);

                string pathNodeText = GetSimpleNodeText(sendNode, XPATH_DELIVERY_SORCE);
                string path = PathNodeTextToPathString(pathNodeText);


                XmlNode contentsNode = null;
                try
                {
                    contentsNode = sendNode.SelectSingleNode(XPATH_DELIVERY_CONTENTS.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetSendReceiveInfo", XPATH_DELIVERY_CONTENTS, ex);
                }

                UInt32 profileID = 0;
                String strProfile = "";
                String strTo = "";
                String strCc = "";
                String strBcc = "";
                String strFrom = "";
                String strSubject = "";
                String strBody = "";
                String strGuid = "";
                String strFTPName = "";

                // When contents is absent, the Delivery is built with no mail and no FTP data.
                // When contents exists but holds neither, the record counts as absent and null is
                // returned.
                if (contentsNode != null)
                {
                    XmlNode mailSummary = null;
                    try
                    {
                        mailSummary = contentsNode.SelectSingleNode(XPATH_DICTATION_MAIL_SUMMARY.Substring(1));
                    }
                    catch (Exception ex)
                    {
                        Log.Logging.Error(className, "GetSendReceiveInfo", XPATH_DICTATION_MAIL_SUMMARY, ex);
                    }
                    XmlNode ftpSummary = null;
                    try
                    {
                        ftpSummary = contentsNode.SelectSingleNode(XPATH_DICTATION_FTP_SUMMARY.Substring(1));
                    }
                    catch (Exception ex)
                    {
                        Log.Logging.Error(className, "GetSendReceiveInfo", XPATH_DICTATION_FTP_SUMMARY, ex);
                    }
                    if (mailSummary != null)
                    {
                        string profile_id = GetSimpleNodeText(mailSummary, XPATH_MAIL_PROFILE_ID);
                        profileID = 0;
                        try
                        {
                            // An empty or non-numeric profile_id makes UInt32.Parse throw; that is
                            // logged and the id stays 0.
                            profileID = UInt32.Parse(profile_id);
                        }
                        catch (Exception ex)
                        {
                            Log.Logging.Error(className, "GetSendReceiveInfo", XPATH_MAIL_PROFILE_ID, ex);
                        }
                        strProfile = GetSimpleNodeText(mailSummary, XPATH_MAIL_PROFILE);

                        strTo = GetSimpleNodeText(mailSummary, XPATH_MAIL_TO);
                        EMailAddressList toList = new EMailAddressList(';');
                        toList.SplitString(';', strTo);

                        strCc = GetSimpleNodeText(mailSummary, XPATH_MAIL_CC);
                        EMailAddressList ccList = new EMailAddressList(';');
                        ccList.SplitString(';', strCc);

                        strBcc = GetSimpleNodeText(mailSummary, XPATH_MAIL_BCC);
                        EMailAddressList bccList = new EMailAddressList(';');
                        bccList.SplitString(';', strBcc);

                        strFrom = GetSimpleNodeText(mailSummary, XPATH_MAIL_FROM);
                        strSubject = GetSimpleNodeText(mailSummary, XPATH_MAIL_SUBJECT);
                        strBody = GetSimpleNodeText(mailSummary, XPATH_MAIL_BODY);

                        strGuid = GetSimpleNodeText(mailSummary, XPATH_MAIL_GUID);
                        Guid guid = Guid.Empty;
                        if (strGuid != null && strGuid != "")
                        {
                            try
                            {
                                guid = new Guid(strGuid);
                            }
                            catch (Exception ex)
                            {
                                Log.Logging.Error(className, "GetSendReceiveInfo", strGuid, ex);
                            }
                        }

                        // The plain separated to, cc and bcc texts are always read. The detailed
                        // tolist, cclist and bcclist entries replace them only when all three list
                        // elements exist, which SetSendReceiveInfo always writes together.
                        mailInfo = new EMailData(profileID, strProfile, toList, ccList, bccList, strFrom, strSubject, strBody,guid);

                        EMailAddressList toListWithDetail = null;
                        XmlNode toListNode = mailSummary.SelectSingleNode(XPATH_MAIL_TOLIST.Substring(1));
                        if (toListNode != null)
                        {
                            GetSendReceiveMailInfo(toListNode, out toListWithDetail);
                        }

                        EMailAddressList ccListWithDetail = null;
                        XmlNode ccListNode = mailSummary.SelectSingleNode(XPATH_MAIL_CCLIST.Substring(1));
                        if (ccListNode != null)
                        {
                            GetSendReceiveMailInfo(ccListNode, out ccListWithDetail);
                        }

                        EMailAddressList bccListWithDetail = null;
                        XmlNode bccListNode = mailSummary.SelectSingleNode(XPATH_MAIL_BCCLIST.Substring(1));
                        if (bccListNode != null)
                        {
                            GetSendReceiveMailInfo(bccListNode, out bccListWithDetail);
                        }

                        if (toListWithDetail != null && ccListWithDetail != null && bccListWithDetail != null)
                        {
                            mailInfo = new EMailData(profileID, strProfile, toListWithDetail, ccListWithDetail, bccListWithDetail, strFrom, strSubject, strBody,guid);
                        }
                    }
                    else if (ftpSummary != null)
                    {
                        XmlNode ftpProfileList = null;
                        try
                        {
                            ftpProfileList = ftpSummary.SelectSingleNode(XPATH_FTP_PROFILE_LIST.Substring(1));
                        }
                        catch (Exception)
                        {
                        }

                        ftpInfo = new FTPData();
                        // A single profile is stored as profile_id and profile directly under ftp.
                        // Several profiles are also stored under profile_list, and when that list
                        // exists only it is read and the direct pair is ignored.
                        if (ftpProfileList == null)
                        {
                            string strTmp = GetSimpleNodeText(ftpSummary, XPATH_FTP_PROFILE_ID);
                            profileID = 0;
                            try
                            {
                                profileID = UInt32.Parse(strTmp);
                            }
                            catch (Exception ex)
                            {
                                Log.Logging.Error(className, "GetSendReceiveInfo", strTmp, ex);
                            }
                            strFTPName = GetSimpleNodeText(ftpSummary, XPATH_FTP_PROFILE);
                            ftpInfo.Profiles.Add(new FTPProfile(profileID, strFTPName));
                        }
                        else
                        {
                            // A null child ends the loop early. Every child of profile_list is
                            // read as one profile whatever its element name, with id and name read
                            // from its own children.
                            for (int i = 0; i < ftpProfileList.ChildNodes.Count; i++)
                            {
                                XmlNode wrkNode = ftpProfileList.ChildNodes.Item(i);
                                if (wrkNode == null)
                                {
                                    break;
                                }
                                string strTmp = GetSimpleNodeText(wrkNode, XPATH_FTP_ID);
                                profileID = 0;
                                try
                                {
                                    profileID = UInt32.Parse(strTmp);
                                }
                                catch (Exception ex)
                                {
                                    Log.Logging.Error(className, "GetSendReceiveInfo", strTmp, ex);
                                }
                                strFTPName = GetSimpleNodeText(wrkNode, XPATH_FTP_NAME);
                                ftpInfo.Profiles.Add(new FTPProfile(profileID, strFTPName));
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                retDelivery = new Delivery(mailInfo, ftpInfo, delivDate, path);
                // Failed is set only when the caller asked for the failure code, which happens
                // only in the LastSentInfo getter's second attempt.
                if (statusString.CompareTo(XMLDATA_SEND_NG) == 0)
                {
                    retDelivery.Failed = true;
                }
            }
            else
            {
                return null;
            }

            return retDelivery;
        }

        internal void GetSendReceiveMailInfo(XmlNode listNode, out EMailAddressList objEMailAddressList)
        {
            objEMailAddressList = new EMailAddressList();

            // Each mailinfo child becomes one EMailAddress appended in document order. Missing
            // children read as empty strings.
            XmlNodeList infoNodeList = listNode.SelectNodes(XPATH_MAIL_MAILINFO.Substring(1));
            foreach (XmlNode infoNode in infoNodeList)
            {
                EMailAddress objEMailAddress = new EMailAddress();

                //Children name Node
                objEMailAddress.DispName = GetSimpleNodeText(infoNode, XPATH_MAIL_NAME);

                //Children Address Node
                objEMailAddress.Address = GetSimpleNodeText(infoNode, XPATH_MAIL_ADDRESS);

                string stEntryID = GetSimpleNodeText(infoNode, XPATH_MAIL_ENTRYID);
                // An absent entryid reads as an empty string, which Convert.FromBase64String turns
                // into an empty array. Text that is not valid base64 throws FormatException, which
                // is not caught here.
                objEMailAddress.EntryID = Convert.FromBase64String(stEntryID);

                string stNotesId = GetSimpleNodeText(infoNode, XPATH_MAIL_NOTESID);
                UInt32 uiNotesId = 0;
                // TryParse leaves 0 for empty or invalid text, so the numeric fields of an address
                // never throw.
                UInt32.TryParse(stNotesId, out uiNotesId);
                objEMailAddress.ID = uiNotesId;

                string stNotesAddressBook = GetSimpleNodeText(infoNode, XPATH_MAIL_NOTESADDRESSBOOK);
                objEMailAddress.AddressPath = stNotesAddressBook;

                string stType = GetSimpleNodeText(infoNode, XPATH_MAIL_TYPE);
                objEMailAddress.AddressType = stType;

                // The profile id is read from the child named by XPATH_FTP_PROFILE, the same name
                // SetSendReceiveMailInfo writes it under.
                string stProfileId = GetSimpleNodeText(infoNode, XPATH_FTP_PROFILE);
                UInt32 uiProfileId = 0;
                UInt32.TryParse(stProfileId, out uiProfileId);
                objEMailAddress.ProfileID = uiProfileId;

                objEMailAddressList.Add(objEMailAddress);
            }
        }

        /// <summary>
        /// 送信・受信情報設定メソッド
        /// </summary>
        /// <param name="value">Node値に変換する送信・受信情報</param>
        /// <param name="statusString">ステータス</param>
        /// <param name="sendReceive">送信・受信情報パス</param>
        private bool SetSendReceiveInfo(Delivery value, string statusString, string sendReceive)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            // A Delivery with neither e-mail nor FTP data is rejected before the document is
            // touched. null is allowed and clears the record below.
            if (value != null && value.EMail == null && value.FTP == null)
            {
                return false;
            }

            if (statusString == null || statusString == "")
            {
                return false;
            }
            if (sendReceive == null || sendReceive == "")
            {
                return false;
            }

            XmlNode sendNode = GetSimpleNode(sendReceive);
            if (sendNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", string.Empty, ex);
                }
                // The record element is created directly under the object root if missing, even
                // when value is null, so clearing can leave an empty element behind.
                sendNode = MakeNewNode(parentNode, sendReceive);
                if (sendNode == null)
                {
                    return false;
                }
            }

            if (value == null)
            {
                // Removing all children also drops the status, so a cleared delivery_send matches
                // no status code on read. The false return reports that no record was stored.
                sendNode.RemoveAll();
                return false;
            }

            if (sendReceive.CompareTo(XPATH_DICTATION_DELIVERY_SEND) == 0)
            {
                XmlNode statusNode = null;
                try
                {
                    statusNode = sendNode.SelectSingleNode(XPATH_DELIVERY_STATUS.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_DELIVERY_STATUS, ex);
                }
                if (statusNode == null)
                {
                    statusNode = MakeNewNode(sendNode, XPATH_DELIVERY_STATUS);
                }

                // The status is written only on delivery_send; delivery_receive never gets one.
                statusNode.InnerText = statusString;
            }
            XmlNode dateNode = null;
            try
            {
                dateNode = sendNode.SelectSingleNode(XPATH_DELIVERY_DATE.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_DELIVERY_DATE, ex);
            }
            if (dateNode == null)
            {
                dateNode = MakeNewNode(sendNode, XPATH_DELIVERY_DATE);
            }

            // A DateTime.MinValue date is stored as null text and reads back as DateTime.MinValue.
            dateNode.InnerText = DateTimeToString(value.DelivDate);

            XmlNode pathNode = null;
            try
            {
                pathNode = sendNode.SelectSingleNode(XPATH_DELIVERY_SORCE.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_DELIVERY_SORCE, ex);
            }
            if (pathNode == null)
            {
                pathNode = MakeNewNode(sendNode, XPATH_DELIVERY_SORCE);
            }
            pathNode.InnerText = PathStringToPathNodeText(value.SourceFolderPath);

            XmlNode protocolTypeNode = null;
            try
            {
                protocolTypeNode = sendNode.SelectSingleNode(XPATH_DELIVERY_PROTOCOL.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_DELIVERY_PROTOCOL, ex);
            }
            if (protocolTypeNode == null)
            {
                protocolTypeNode = MakeNewNode(sendNode, XPATH_DELIVERY_PROTOCOL);
            }

            XmlNode contentsNode = null;
            try
            {
                contentsNode = sendNode.SelectSingleNode(XPATH_DELIVERY_CONTENTS.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_DELIVERY_CONTENTS, ex);
            }
            if (contentsNode == null)
            {
                contentsNode = MakeNewNode(sendNode, XPATH_DELIVERY_CONTENTS);
            }

            // E-mail takes precedence: when both parts are set, only the mail summary is written
            // and any ftp summary under contents is removed, so the two never coexist.
            if (value.EMail != null)
            {
                protocolTypeNode.InnerText = XMLDATA_PROTOCOL_MAIL;
             
                XmlNode mailSummaryNode = null;
                try
                {
                    mailSummaryNode = contentsNode.SelectSingleNode(XPATH_DICTATION_MAIL_SUMMARY.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_DICTATION_MAIL_SUMMARY, ex);
                }
                if (mailSummaryNode == null)
                {
                    mailSummaryNode = MakeNewNode(contentsNode, XPATH_DICTATION_MAIL_SUMMARY);
                }

                XmlNode mailProfileIDNode = null;
                try
                {
                    mailProfileIDNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_PROFILE_ID.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_PROFILE_ID, ex);
                }
                if (mailProfileIDNode == null)
                {
                    mailProfileIDNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_PROFILE_ID);
                }
                mailProfileIDNode.InnerText = value.EMail.ProfileID.ToString();

                XmlNode mailProfileNode = null;
                try
                {
                    mailProfileNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_PROFILE.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_PROFILE, ex);
                }
                if (mailProfileNode == null)
                {
                    mailProfileNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_PROFILE);
                }
                mailProfileNode.InnerText = value.EMail.Profile;

                XmlNode toNode = null;
                try
                {
                    toNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_TO.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_TO, ex);
                }
                if (toNode == null)
                {
                    toNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_TO);
                }
                // Each address list is stored twice: as the list's SaveXML text in to, cc or bcc,
                // and as detailed mailinfo entries under tolist, cclist or bcclist. A null list
                // gives empty text and an empty list element.
                toNode.InnerText = (value.EMail.To != null) ? value.EMail.To.SaveXML() : "";
                XmlNode toListNode = null;
                try
                {
                    toListNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_TOLIST.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_TOLIST, ex);
                }
                if (toListNode == null)
                {
                    toListNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_TOLIST);
                }
                SetSendReceiveMailInfo(value.EMail.To, toListNode);

                XmlNode ccNode = null;

                try
                {
                    ccNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_CC.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_CC, ex);
                }
                if (ccNode == null)
                {
                    ccNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_CC);
                }
                ccNode.InnerText = (value.EMail.Cc != null) ? value.EMail.Cc.SaveXML() : "";
                XmlNode ccListNode = null;

                try
                {
                    ccListNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_CCLIST.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_CCLIST, ex);
                }
                if (ccListNode == null)
                {
                    ccListNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_CCLIST);
                }
                SetSendReceiveMailInfo(value.EMail.Cc, ccListNode);

                XmlNode bccNode = null;

                try
                {
                    bccNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_BCC.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_BCC, ex);
                }
                if (bccNode == null)
                {
                    bccNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_BCC);
                }
                bccNode.InnerText = (value.EMail.Bcc != null) ? value.EMail.Bcc.SaveXML() : "";
                XmlNode bccListNode = null;

                try
                {
                    bccListNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_BCCLIST.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_BCCLIST, ex);
                }
                if (bccListNode == null)
                {
                    bccListNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_BCCLIST);
                }
                SetSendReceiveMailInfo(value.EMail.Bcc, bccListNode);

                XmlNode fromNode = null;

                try
                {
                    fromNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_FROM.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_FROM, ex);
                }
                if (fromNode == null)
                {
                    fromNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_FROM);
                }
                // From, subject and body reuse existing nodes and are overwritten with the new
                // text, null included.
                fromNode.InnerText = value.EMail.From;

                XmlNode subjectNode = null;

                try
                {
                    subjectNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_SUBJECT.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_SUBJECT, ex);
                }
                if (subjectNode == null)
                {
                    subjectNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_SUBJECT);
                }
                subjectNode.InnerText = value.EMail.Subject;

                XmlNode bodyNode = null;

                try
                {
                    bodyNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_BODY.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_BODY, ex);
                }
                if (bodyNode == null)
                {
                    bodyNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_BODY);
                }
                bodyNode.InnerText = value.EMail.Body;

                XmlNode guidNode = null;

                try
                {
                    guidNode = mailSummaryNode.SelectSingleNode(XPATH_MAIL_GUID.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_MAIL_GUID, ex);
                }
                if (guidNode == null)
                {
                    guidNode = MakeNewNode(mailSummaryNode, XPATH_MAIL_GUID);
                }
                // The mail guid is stored in upper case, like the top-level GUID property, and
                // read back with the Guid constructor.
                guidNode.InnerText = value.EMail.Guid.ToString().ToUpper();

                XmlNode ftpSummaryNode = null;
                try
                {
                    ftpSummaryNode = contentsNode.SelectSingleNode(XPATH_DICTATION_FTP_SUMMARY.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_DICTATION_FTP_SUMMARY, ex);
                }
                if (ftpSummaryNode != null)
                {
                    contentsNode.RemoveChild(ftpSummaryNode);
                }
            }
            else
            {
                protocolTypeNode.InnerText = XMLDATA_PROTOCOL_FTP;

                XmlNode ftpSummaryNode = null;
                try
                {
                    ftpSummaryNode = contentsNode.SelectSingleNode(XPATH_DICTATION_FTP_SUMMARY.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_DICTATION_FTP_SUMMARY, ex);
                }
                if (ftpSummaryNode == null)
                {
                    ftpSummaryNode = MakeNewNode(contentsNode, XPATH_DICTATION_FTP_SUMMARY);
                }
                // The ftp summary is emptied and rebuilt on every write, unlike the mail summary,
                // whose existing children are reused.
                ftpSummaryNode.RemoveAll();

                // profileIDNode is the profile element and receives the first profile's Name.
                // profileNode is profile_id and receives its ID, the pairing GetSendReceiveInfo
                // reads back.
                XmlNode profileIDNode = MakeNewNode(ftpSummaryNode, XPATH_FTP_PROFILE);

                XmlNode profileNode = MakeNewNode(ftpSummaryNode, XPATH_FTP_PROFILE_ID);
                if (value.FTP.Profiles != null && value.FTP.Profiles.Count > 0)
                {
                    if (profileIDNode != null)
                    {
                        profileIDNode.InnerText = value.FTP.Profiles[0].Name;
                    }
                    if (profileNode != null)
                    {
                        profileNode.InnerText = value.FTP.Profiles[0].ID.ToString();
                    }
                }
                // profile_list is added only for two or more profiles, and profiles with an empty
                // Name are left out of it. With one profile only the direct pair above is stored.
                if (value.FTP.Profiles != null && value.FTP.Profiles.Count > 1)
                {
                    XmlNode profileListNode = MakeNewNode(ftpSummaryNode, XPATH_FTP_PROFILE_LIST);
                    if (profileListNode != null)
                    {
                        foreach (FTPProfile profileItem in value.FTP.Profiles)
                        {
                            if (!string.IsNullOrEmpty(profileItem.Name))
                            {
                                // overwrite is false so each profile gets its own new element
                                // instead of replacing the one written just before.
                                XmlNode profileNode2 = MakeNewNode(profileListNode, XPATH_FTP_PROFILE, false);
                                if (profileNode2 == null)
                                {
                                    break;
                                }

                                XmlNode profileIDNode2 = MakeNewNode(profileNode2, XPATH_FTP_ID);
                                if (profileIDNode2 != null)
                                {
                                    profileIDNode2.InnerText = profileItem.ID.ToString();
                                }

                                XmlNode profileNode3 = MakeNewNode(profileNode2, XPATH_FTP_NAME);
                                if (profileNode3 != null)
                                {
                                    profileNode3.InnerText = profileItem.Name;
                                }
                            }
                        }
                    }
                }

                XmlNode mailSummaryNode = null;
                try
                {
                    mailSummaryNode = contentsNode.SelectSingleNode(XPATH_DICTATION_MAIL_SUMMARY.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetSendReceiveInfo", XPATH_DICTATION_MAIL_SUMMARY, ex);
                }
                if (mailSummaryNode != null)
                {
                    contentsNode.RemoveChild(mailSummaryNode);
                }
            }
            return true;
        }

        internal void SetSendReceiveMailInfo(EMailAddressList value, XmlNode listNode)
        {
            // Clears the list element first, so the stored entries always match value exactly; a
            // null list leaves the element empty.
            listNode.RemoveAll();

            if (value == null)
            {
                return;
            }


            foreach (EMailAddress objEMailAddress in value)
            {
                XmlNode infoNode = null;
                infoNode = MakeNewNode(listNode, XPATH_MAIL_MAILINFO, false);

                if (infoNode != null)
                {
                    //Children name Node
                    XmlNode nameNode = MakeNewNode(infoNode, XPATH_MAIL_NAME);
                    // Empty string fields leave their child elements present but empty, and
                    // GetSendReceiveMailInfo reads those back as empty strings.
                    if (nameNode != null && !string.IsNullOrEmpty(objEMailAddress.DispName))
                    {
                        nameNode.InnerText = objEMailAddress.DispName;
                    }

                    XmlNode addressNode = MakeNewNode(infoNode, XPATH_MAIL_ADDRESS);
                    if (addressNode != null && !string.IsNullOrEmpty(objEMailAddress.Address))
                    {
                        addressNode.InnerText = objEMailAddress.Address;
                    }

                    XmlNode entryIdNode = MakeNewNode(infoNode, XPATH_MAIL_ENTRYID);
                    if (entryIdNode != null && objEMailAddress.EntryID != null)
                    {
                        // The EntryID bytes are stored as base64, which GetSendReceiveMailInfo
                        // decodes; a null EntryID leaves the element empty.
                        entryIdNode.InnerText = Convert.ToBase64String(objEMailAddress.EntryID);
                    }

                    XmlNode notesIdNode = MakeNewNode(infoNode, XPATH_MAIL_NOTESID);
                    if (notesIdNode != null)
                    {
                        UInt32 id = objEMailAddress.ID;
                        // A uint's ToString is never empty, so the notes id is always written, as
                        // 0 when unset.
                        if (!string.IsNullOrEmpty(id.ToString()))
                        {
                            notesIdNode.InnerText = objEMailAddress.ID.ToString();
                        }
                    }

                    XmlNode notesAddressbookNode = MakeNewNode(infoNode, XPATH_MAIL_NOTESADDRESSBOOK);
                    if (notesAddressbookNode != null && !string.IsNullOrEmpty(objEMailAddress.AddressPath))
                    {
                        notesAddressbookNode.InnerText = objEMailAddress.AddressPath;
                    }

                    XmlNode addressTypeNode = MakeNewNode(infoNode, XPATH_MAIL_TYPE);
                    if (addressTypeNode != null && !string.IsNullOrEmpty(objEMailAddress.AddressType))
                    {
                        addressTypeNode.InnerText = objEMailAddress.AddressType;
                    }

                    XmlNode profileIdNode = MakeNewNode(infoNode, XPATH_FTP_PROFILE);
                    if (profileIdNode != null)
                    {
                        profileIdNode.InnerText = objEMailAddress.ProfileID.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// 属性情報参照メソッド
        /// </summary>
        /// <returns></returns>
        private ReplyEncryption GetRoutingAttribute()
        {
            if (myXmlDocument == null)
            {
                return null;
            }
            XmlNode attributeNode = GetSimpleNode(XPATH_DICTATION_ROUTING);
            if (attributeNode == null)
            {
                return null;
            }

            ReplyEncryption.EncryptionPlace enc = ReplyEncryption.EncryptionPlace.NoUse;
            string pw = "";

            ReplyEncryption obj = null;

            XmlNode encNode = null;
            try
            {
                encNode = attributeNode.SelectSingleNode(XPATH_ROUTING_ENCRYPTION.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetRoutingAttribute", string.Empty, ex);
            }
            // 1 means EncryptionFixed and 2 means EncryptionNoFixed; 0, any other text and a
            // missing node give NoUse.
            if (encNode != null && encNode.InnerText != null)
            {
                if (encNode.InnerText.CompareTo("1") == 0)
                {
                    enc = ReplyEncryption.EncryptionPlace.EncryptionFixed;
                }
                else if (encNode.InnerText.CompareTo("2") == 0)
                {
                    enc = ReplyEncryption.EncryptionPlace.EncryptionNoFixed;
                }
            }

            XmlNode pwNode = null;
            try
            {
                pwNode = attributeNode.SelectSingleNode(XPATH_ROUTING_PASSWORD.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetRoutingAttribute", string.Empty, ex);
            }
            if (pwNode != null)
            {
                if (!string.IsNullOrEmpty(pwNode.InnerText))
                {
                    string strDecrypt = "";
                    OptionManagement.Cryptogram cryptogram = new OptionManagement.Cryptogram();
                    // The stored password is decrypted through OptionManagement.Cryptogram. If
                    // decryption reports failure, the password stays an empty string.
                    if (cryptogram.ExecDecrypt(pwNode.InnerText, ref strDecrypt))
                    {
                        pw = strDecrypt;
                    }
                }
            }

            // null is returned only when both children are missing; either one alone is enough to
            // produce an object.
            if (encNode != null || pwNode != null)
            {
                obj = new ReplyEncryption(enc, pw);
            }

            return obj;
        }

        /// <summary>
        /// 暗号化属性情報への設定メソッド
        /// </summary>
        /// <param name="routingInfo">属性情報</param>
        /// <returns></returns>
        private bool SetRoutingAttribute(ReplyEncryption routingInfo)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            XmlNode attributeNode = GetSimpleNode(XPATH_DICTATION_ROUTING);
            if (attributeNode == null)
            {                
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetRoutingAttribute", string.Empty, ex);
                }
                attributeNode = MakeNewNode(parentNode, XPATH_DICTATION_ROUTING);
                if (attributeNode == null)
                {
                    return false;
                }
            }

            // null empties the routing element but keeps it, and GetRoutingAttribute then returns
            // null because both children are gone.
            if (routingInfo == null)
            {
                attributeNode.RemoveAll();
                return true;
            }
            XmlNode encNode = null;
            try
            {
                encNode = attributeNode.SelectSingleNode(XPATH_ROUTING_ENCRYPTION.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetRoutingAttribute", string.Empty, ex);
            }
            if (encNode == null)
            {
                encNode = MakeNewNode(attributeNode, XPATH_ROUTING_ENCRYPTION);
            }

            XmlNode pwNode = null;
            try
            {
                pwNode = attributeNode.SelectSingleNode(XPATH_ROUTING_PASSWORD.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetRoutingAttribute", string.Empty, ex);
            }
            if (pwNode == null)
            {
                pwNode = MakeNewNode(attributeNode, XPATH_ROUTING_PASSWORD);
            }

            // Every EncryptionType other than the two fixed cases is written as 0, which reads
            // back as NoUse.
            if (encNode != null)
            {
                if (routingInfo.EncryptionType == ReplyEncryption.EncryptionPlace.EncryptionFixed)
                {
                    encNode.InnerText = "1";
                }
                else if (routingInfo.EncryptionType == ReplyEncryption.EncryptionPlace.EncryptionNoFixed)
                {
                    encNode.InnerText = "2";
                }
                else
                {
                    encNode.InnerText = "0";
                }
            }
            if (pwNode != null)
            {
                // Only a non-empty password is encrypted and written. An empty password, or an
                // encryption that reports failure, leaves the element's previous text in place.
                if (!string.IsNullOrEmpty(routingInfo.Password))
                {
                    string strEncrypt = "";
                    OptionManagement.Cryptogram cryptogram = new OptionManagement.Cryptogram();
                    if (cryptogram.ExecEncrypt(routingInfo.Password, ref strEncrypt))
                    {
                        pwNode.InnerText = strEncrypt;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 削除情報参照メソッド
        /// </summary>
        /// <param name="requestDate">日付情報を取得する可否フラグ</param>
        /// <param name="dateTime">削除年月日</param>
        /// <param name="requestPath">パスの情報を取得する可否フラグ</param>
        /// <param name="path">削除元情報</param>
        /// <returns></returns>
        private bool GetDeletedInfo(bool requestDate, out DateTime dateTime, bool requestPath, out string path)
        {
            dateTime = DateTime.MinValue;
            path = null;
            if (myXmlDocument == null)
            {
                return false;
            }

            // At least one request flag must be set; with neither, nothing is read and false is
            // returned.
            if (requestDate == false && requestPath == false)
            {
                return false;
            }
            XmlNode deletedInfoNode = GetSimpleNode(XPATH_DICTATION_DELETED_INFO_SUMMARY);
            if (deletedInfoNode == null)
            {
                return false;
            }

            if (requestDate)
            {
                XmlNode dateNode = null;
                try
                {
                    dateNode = deletedInfoNode.SelectSingleNode(XPATH_DELETED_INFO_DATE.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetDeletedInfo", XPATH_DELETED_INFO_DATE, ex);
                }
                if (dateNode != null && dateNode.InnerText != null)
                {
                    dateTime = StringToDateTime(dateNode.InnerText);
                }
            }

            if (requestPath)
            {
                path = GetSimpleNodeText(deletedInfoNode, XPATH_DELETED_INFO_PATH);
            }

            // true means deleted_info exists, even if the requested children are missing and the
            // outputs keep their defaults.
            return true;
        }

        /// <summary>
        /// 削除情報設定メソッド
        /// </summary>
        /// <param name="requestDate">日付情報を設定する可否フラグ</param>
        /// <param name="dateTime">削除年月日</param>
        /// <param name="requestPath">パスの情報を設定する可否フラグ</param>
        /// <param name="path">削除元情報</param>
        /// <returns></returns>
        private bool SetDeletedInfo(bool requestDate, DateTime dateTime, bool requestPath, string path)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            // The same both-flags-false rule applies when writing; with neither flag set, no
            // element is created.
            if (requestDate == false && requestPath == false)
            {
                return false;
            }
            XmlNode deletedInfoNode = GetSimpleNode(XPATH_DICTATION_DELETED_INFO_SUMMARY);
            if (deletedInfoNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetDeletedInfo", string.Empty, ex);
                }
                deletedInfoNode = MakeNewNode(parentNode, XPATH_DICTATION_DELETED_INFO_SUMMARY);
                if (deletedInfoNode == null)
                {
                    return false;
                }
            }

            if (requestDate)
            {
                XmlNode dateNode = null;
                try
                {
                    dateNode = deletedInfoNode.SelectSingleNode(XPATH_DELETED_INFO_DATE.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetDeletedInfo", XPATH_DELETED_INFO_DATE, ex);
                }
                if (dateNode == null)
                {
                    dateNode = MakeNewNode(deletedInfoNode, XPATH_DELETED_INFO_DATE);
                }
                // A DateTime.MinValue date is stored as null text, which clears a previous
                // deletion date.
                dateNode.InnerText = DateTimeToString(dateTime);
            }

            if (requestPath)
            {
                XmlNode pathNode = null;
                try
                {
                    pathNode = deletedInfoNode.SelectSingleNode(XPATH_DELETED_INFO_PATH.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetDeletedInfo", XPATH_DELETED_INFO_PATH, ex);
                }
                if (pathNode == null)
                {
                    pathNode = MakeNewNode(deletedInfoNode, XPATH_DELETED_INFO_PATH);
                }
                pathNode.InnerText = path;
            }

            return true;
        }

        /// <summary>
        /// 移動情報参照メソッド
        /// </summary>
        /// <param name="requestBackup">ステータスの情報を取得する可否フラグ</param>
        /// <param name="requestDate">日付情報を取得する可否フラグ</param>
        /// <param name="dateTime">移動年月日</param>
        /// <param name="requestPath">PATHの情報を取得する可否フラグ</param>
        /// <param name="originalPath">移動元パス</param>
        /// <param name="requestName">ファイル名の情報を取得する可否フラグ</param>
        /// <param name="originalName">移動元ファイル名</param>
        /// <returns></returns>
        private bool GetOriginalLocationInfo(
            int requestBackup, bool requestDate, out DateTime dateTime,
            bool requestPath, out string originalPath,
            bool requestName, out string originalName)
        {
            dateTime = DateTime.MinValue;
            originalPath = "";
            originalName = "";

            if (myXmlDocument == null)
            {
                return false;
            }

            if (requestDate == false && requestPath == false && requestName == false)
            {
                return false;
            }
            XmlNode originalLocationNode = GetSimpleNode(XPATH_DICTATION_ORIGINAL_LOCATION);
            if (originalLocationNode == null)
            {
                return false;
            }

            bool isBackup = false;
            XmlNode statusNode = null;
            try
            {
                statusNode = originalLocationNode.SelectSingleNode(XPATH_ORIGINAL_LOCATION_STATUS.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetOriginalLocationInfo", XPATH_ORIGINAL_LOCATION_STATUS, ex);
            }
            if (statusNode != null && statusNode.InnerText != null)
            {
                isBackup = statusNode.InnerText.CompareTo(XMLDATA_MOVESTATUS_BACKUP) == 0;
            }
            // requestBackup filters on the stored status. A negative value ignores it, 0 requires
            // anything other than Backuped, and a positive value requires Backuped. A mismatch
            // returns false with the outputs at their defaults.
            if (requestBackup >= 0)
            {
                if ((isBackup && requestBackup == 0) || (isBackup == false && requestBackup > 0))
                {
                    return false;
                }
            }

            if (requestDate)
            {
                XmlNode dateNode = null;
                try
                {
                    dateNode = originalLocationNode.SelectSingleNode(XPATH_ORIGINAL_LOCATION_DATE.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetOriginalLocationInfo", XPATH_ORIGINAL_LOCATION_DATE, ex);
                }
                if (dateNode != null && dateNode.InnerText != null)
                {
                    dateTime = StringToDateTime(dateNode.InnerText);
                }
            }

            if (requestPath)
            {
                XmlNode pathNode = null;
                try
                {
                    pathNode = originalLocationNode.SelectSingleNode(XPATH_ORIGINAL_LOCATION_PATH.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetOriginalLocationInfo", XPATH_ORIGINAL_LOCATION_PATH, ex);
                }
                if (pathNode != null && pathNode.InnerText != null)
                {
                    originalPath = PathNodeTextToPathString(pathNode.InnerText);
                }
            }

            if (requestPath)
            {
                XmlNode fileNode = null;
                try
                {
                    fileNode = originalLocationNode.SelectSingleNode(XPATH_ORIGINAL_LOCATION_FILENAME.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetOriginalLocationInfo", XPATH_ORIGINAL_LOCATION_FILENAME, ex);
                }
                if (fileNode != null && fileNode.InnerText != null)
                {
                    originalName = fileNode.InnerText;
                }
            }

            return true;
        }

        /// <summary>
        /// 移動情報設定メソッド
        /// </summary>
        /// <param name="requestBackup">ステータスの情報を設定する可否フラグ</param>
        /// <param name="requestDate">日付情報を設定する可否フラグ</param>
        /// <param name="dateTime">移動年月日</param>
        /// <param name="requestPath">PATHの情報を設定する可否フラグ</param>
        /// <param name="originalPath">移動元パス</param>
        /// <param name="requestName">ファイル名の情報を設定する可否フラグ</param>
        /// <param name="originalName">移動元ファイル名</param>
        /// <returns></returns>
        private bool SetOriginalLocationInfo(
            int requestBackup, bool requestDate, DateTime dateTime,
            bool requestPath, string originalPath,
            bool requestName, string originalName)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            if (requestDate == false && requestPath == false && requestName == false)
            {
                return false;
            }
            XmlNode originalLocationNode = GetSimpleNode(XPATH_DICTATION_ORIGINAL_LOCATION);
            if (originalLocationNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetOriginalLocationInfo", string.Empty, ex);
                }
                originalLocationNode = MakeNewNode(parentNode, XPATH_DICTATION_ORIGINAL_LOCATION);
                if (originalLocationNode == null)
                {
                    return false;
                }
            }

            XmlNode statusNode = null;
            try
            {
                statusNode = originalLocationNode.SelectSingleNode(XPATH_ORIGINAL_LOCATION_STATUS.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetOriginalLocationInfo", XPATH_ORIGINAL_LOCATION_STATUS, ex);
            }
            // backup_status is created even when requestBackup is negative. In that case a new
            // element stays empty and an existing one keeps its old text.
            if (statusNode == null)
            {
                statusNode = MakeNewNode(originalLocationNode, XPATH_ORIGINAL_LOCATION_STATUS);
            }
            if (requestBackup >= 0)
            {
                // Backuped is written only for a positive requestBackup together with a real date.
                // For example, BackupDate = DateTime.MinValue writes Other and an empty
                // moved_date.
                string statusString = ((requestBackup > 0) && requestDate != false && dateTime != DateTime.MinValue) ?
                    XMLDATA_MOVESTATUS_BACKUP :
                    XMLDATA_MOVESTATUS_OTHER;
                statusNode.InnerText = statusString;
            }

            XmlNode dateNode = null;
            if (requestDate)
            {
                try
                {
                    dateNode = originalLocationNode.SelectSingleNode(XPATH_ORIGINAL_LOCATION_DATE.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetOriginalLocationInfo", XPATH_ORIGINAL_LOCATION_DATE, ex);
                }
                if (dateNode == null)
                {
                    dateNode = MakeNewNode(originalLocationNode, XPATH_ORIGINAL_LOCATION_DATE);
                }
                dateNode.InnerText = DateTimeToString(dateTime);
            }

            XmlNode pathNode = null;
            if (requestPath)
            {
                try
                {
                    pathNode = originalLocationNode.SelectSingleNode(XPATH_ORIGINAL_LOCATION_PATH.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetOriginalLocationInfo", XPATH_ORIGINAL_LOCATION_PATH, ex);
                }
                if (pathNode == null)
                {
                    pathNode = MakeNewNode(originalLocationNode, XPATH_ORIGINAL_LOCATION_PATH);
                }
                pathNode.InnerText = originalPath;
            }

            XmlNode fileNode = null;
            if (requestName)
            {
                try
                {
                    fileNode = originalLocationNode.SelectSingleNode(XPATH_ORIGINAL_LOCATION_FILENAME.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetOriginalLocationInfo", XPATH_ORIGINAL_LOCATION_FILENAME, ex);
                }
                if (fileNode == null)
                {
                    fileNode = MakeNewNode(originalLocationNode, XPATH_ORIGINAL_LOCATION_FILENAME);
                }
                fileNode.InnerText = originalName;
            }

            return true;
        }

        /// <summary>
        /// ステータス情報参照メソッド
        /// </summary>
        /// <param name="requestProcess">制作工程の情報を取得する可否フラグ</param>
        /// <param name="process">制作工程</param>
        /// <param name="requestStatus">作業状態の情報を取得する可否フラグ</param>
        /// <param name="status">作業状態</param>
        /// <returns></returns>
        private bool GetDictationProcessStatus(bool requestProcess, out DictationProcess process, bool requestStatus, out DictationStatus status)
        {
            // -1 in an output means the value is not present. A missing dictation_status and a
            // missing child look the same to callers.
            process = (DictationProcess)(-1);
            status = (DictationStatus)(-1);
            if (myXmlDocument == null)
            {
                return false;
            }

            if (requestProcess == false && requestStatus == false)
            {
                return false;
            }
            XmlNode dictationInfoNode = GetSimpleNode(XPATH_DICTATION_STATUS_SUMMARY);
            if (dictationInfoNode == null)
            {
                return false;
            }

            if (requestProcess)
            {
                string nodeText = GetSimpleNodeText(dictationInfoNode, XPATH_STATUS_PROCESS);
                process = NodeTextToDictationProcess(nodeText);
            }

            if (requestStatus)
            {
                string nodeText = GetSimpleNodeText(dictationInfoNode, XPATH_STATUS_WORD);
                status = NodeTextToDictationStatus(nodeText);
            }

            return true;
        }

        /// <summary>
        /// ステータス情報設定メソッド
        /// </summary>
        /// <param name="requestProcess">制作工程の情報を設定する可否フラグ</param>
        /// <param name="process">制作工程</param>
        /// <param name="requestStatus">作業状態の情報を設定する可否フラグ</param>
        /// <param name="status">作業状態</param>
        /// <returns></returns>
        private bool SetDictationProcessStatus(bool requestProcess, DictationProcess process, bool requestStatus, DictationStatus status)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            // With neither flag set, nothing is written and no element is created.
            if (requestProcess == false && requestStatus == false)
            {
                return false;
            }
            XmlNode dictationInfoNode = GetSimpleNode(XPATH_DICTATION_STATUS_SUMMARY);
            if (dictationInfoNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetDictationProcessStatus", string.Empty, ex);
                }
                dictationInfoNode = MakeNewNode(parentNode, XPATH_DICTATION_STATUS_SUMMARY);
                if (dictationInfoNode == null)
                {
                    return false;
                }
            }

            if (requestProcess)
            {
                XmlNode processNode = null;
                try
                {
                    processNode = dictationInfoNode.SelectSingleNode(XPATH_STATUS_PROCESS.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetDictationProcessStatus", XPATH_STATUS_PROCESS, ex);
                }
                if (processNode == null)
                {
                    processNode = MakeNewNode(dictationInfoNode, XPATH_STATUS_PROCESS);
                }
                // Existing process and status children are reused and overwritten; only missing
                // ones are appended.
                processNode.InnerText = DictationProcessToNodeText(process);
            }

            if (requestStatus)
            {
                XmlNode statusNode = null;
                try
                {
                    statusNode = dictationInfoNode.SelectSingleNode(XPATH_STATUS_WORD.Substring(1));
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetDictationProcessStatus", XPATH_STATUS_WORD, ex);
                }
                if (statusNode == null)
                {
                    statusNode = MakeNewNode(dictationInfoNode, XPATH_STATUS_WORD);
                }
                statusNode.InnerText = DictationStatusToNodeText(status);
            }

            return true;
        }

        /// <summary>
        /// OptionItem情報参照メソッド
        /// </summary>
        /// <returns></returns>
        private Queue<DssOptionItem> GetOptionItemData()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            Queue<DssOptionItem> objOptionItems = null;

            XmlNode node = GetSimpleNode(XPATH_DICTATION_OPTIONITEM_SUMMARY);

            if (node == null || node.ChildNodes == null)
            {
                return null;
            }

            int entrynum = 0;
            bool validfg = false;
            string entrystr = "";
            StringBuilder sb = null;

            DssOptionItem item;
            foreach (XmlNode anode in node.ChildNodes)
            {
                entrynum++;
                // Expected names run option1, option2 and so on in document order. The first child
                // whose name differs, ignoring case, marks the list for rewriting.
                sb = new StringBuilder(XPATH_OPTIONITEM_ENTRY.Substring(1));
                sb.Append(entrynum.ToString());
                entrystr = sb.ToString();
                if (validfg == false && anode.Name.ToUpper().CompareTo(entrystr.ToUpper()) != 0)
                {
                    validfg = true;
                }

                // item is a struct reused across iterations. Enqueue stores a copy, so assigning
                // fields on the next pass does not alter entries already queued.
                item.Name = GetSimpleNodeText(anode, XPATH_OPTIONITEM_NAME);
                item.Id = GetSimpleNodeText(anode, XPATH_OPTIONITEM_LABEL);
                if (item.Name == null || item.Id == null)
                {
                    validfg = true;
                    continue;
                }
                else
                {
                    if (objOptionItems == null)
                    {
                        objOptionItems = new Queue<DssOptionItem>();
                    }
                    objOptionItems.Enqueue(item);
                }
            }
            // When any entry was misnumbered or incomplete, the element is rebuilt from the
            // entries kept and renumbered from 1. If none were kept, the element is emptied and
            // null is returned.
            if (validfg)
            {
                SetOptionItemData(objOptionItems);
            }
            return objOptionItems;
        }

        /// <summary>
        /// OptionItem情報設定メソッド
        /// </summary>
        /// <param name="optionItems"></param>
        /// <returns></returns>
        private bool SetOptionItemData(Queue<DssOptionItem> optionItems)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            XmlNode node = GetSimpleNode(XPATH_DICTATION_OPTIONITEM_SUMMARY);
            if (node == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetOptionItemData", string.Empty, ex);
                }
                node = MakeNewNode(parentNode, XPATH_DICTATION_OPTIONITEM_SUMMARY);
                if (node == null)
                {
                    return false;
                }
            }
            
            // Existing entries are always discarded first; null leaves the element empty.
            node.RemoveAll();

            if (optionItems == null)
            {
                return true;
            }

            int entrynum = 0;
            string entrystr = "";
            StringBuilder sb = null;

            foreach (DssOptionItem item in optionItems)
            {
                entrynum++;
                // The entry name is the XPath constant plus the counter, so the first is /option1.
                // MakeNewNode strips the slash to name it option1, the name GetOptionItemData
                // expects.
                sb = new StringBuilder(XPATH_OPTIONITEM_ENTRY);
                sb.Append(entrynum.ToString());
                entrystr = sb.ToString();
                XmlNode entryNode = MakeNewNode(node, entrystr);
                if (entryNode == null)
                {
                    return false;
                }

                XmlNode labelNode = MakeNewNode(entryNode, XPATH_OPTIONITEM_LABEL);
                if (labelNode == null)
                {
                    return false;
                }
                // Id goes into option_label and Name into option_value, the pairing
                // GetOptionItemData reads back.
                labelNode.InnerText = item.Id;

                XmlNode valueNode = MakeNewNode(entryNode, XPATH_OPTIONITEM_NAME);
                if (valueNode == null)
                {
                    return false;
                }
                valueNode.InnerText = item.Name;
            }
            return true;
        }

        /// <summary>
        /// 言語コメント情報参照メソッド
        /// </summary>
        /// <returns></returns>
        private List<DssVerbalComment> GetVerbalComment()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            List<DssVerbalComment> objVerbalComments = null;

            XmlNode node = GetSimpleNode(XPATH_DICTATION_VERBALCOMMENT_SUMMARY);

            if (node == null || node.ChildNodes == null)
            {
                return null;
            }

            int entrynum = 0;
            bool validfg = false;
            string entrystr = "";
            string spstr = "";
            string epstr = "";
            StringBuilder sb = null;

            DssVerbalComment item;
            foreach (XmlNode anode in node.ChildNodes)
            {
                entrynum++;
                sb = new StringBuilder(XPATH_VERBALCOMMENT_ENTRY.Substring(1));
                sb.Append(entrynum.ToString());
                entrystr = sb.ToString();
                // Same numbering check as the option items, against comment1, comment2 and so on.
                if (validfg == false && anode.Name.ToUpper().CompareTo(entrystr.ToUpper()) != 0)
                {
                    validfg = true;
                }


                spstr = GetSimpleNodeText(anode, XPATH_VERBALCOMMENT_STARTPOS);
                epstr = GetSimpleNodeText(anode, XPATH_VERBALCOMMENT_ENDPOS);
                if (spstr == null || epstr == null)
                {
                    validfg = true;
                    continue;
                }
                else
                {
                    // int.Parse rejects empty text, so a comment missing either position is
                    // dropped and triggers a rewrite, as does a non-numeric position.
                    item.StartTime = 0;
                    item.EndTime = 0;
                    try
                    {
                        item.StartTime = int.Parse(spstr);
                        item.EndTime = int.Parse(epstr);
                    }
                    catch (Exception ex)
                    {
                        Log.Logging.Error(className, "GetVerbalComment", spstr + " " + epstr, ex);
                        validfg = true;
                        continue;
                    }

                    if (objVerbalComments == null)
                    {
                        objVerbalComments = new List<DssVerbalComment>();
                    }
                    objVerbalComments.Add(item);
                }
            }
            if (validfg)
            {
                // Rebuilds verbal_comment from the comments kept, renumbered from comment1.
                SetVerbalComment(objVerbalComments);
            }
            return objVerbalComments;
        }

        /// <summary>
        /// 言語コメント情報設定メソッド
        /// </summary>
        /// <param name="vervalComments"></param>
        /// <returns></returns>
        private bool SetVerbalComment(List<DssVerbalComment> vervalComments)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            XmlNode node = GetSimpleNode(XPATH_DICTATION_VERBALCOMMENT_SUMMARY);
            if (node == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetVerbalComment", string.Empty, ex);
                }
                node = MakeNewNode(parentNode, XPATH_DICTATION_VERBALCOMMENT_SUMMARY);
                if (node == null)
                {
                    return false;
                }
            }

            node.RemoveAll();

            if (vervalComments == null)
            {
                return true;
            }

            int entrynum = 0;
            string entrystr = "";
            StringBuilder sb = null;

            foreach (DssVerbalComment item in vervalComments)
            {
                entrynum++;
                // Entries are named comment1, comment2 and so on, with start_position and
                // end_position children holding the ints as decimal text.
                sb = new StringBuilder(XPATH_VERBALCOMMENT_ENTRY);
                sb.Append(entrynum.ToString());
                entrystr = sb.ToString();
                XmlNode entryNode = MakeNewNode(node, entrystr);
                if (entryNode == null)
                {
                    return false;
                }

                XmlNode spNode = MakeNewNode(entryNode, XPATH_VERBALCOMMENT_STARTPOS);
                if (spNode == null)
                {
                    return false;
                }
                spNode.InnerText = item.StartTime.ToString();

                XmlNode epNode = MakeNewNode(entryNode, XPATH_VERBALCOMMENT_ENDPOS);
                if (epNode == null)
                {
                    return false;
                }
                epNode.InnerText = item.EndTime.ToString();
            }
            return true;
        }

        /// <summary>
        /// インデックスマーク情報参照メソッド
        /// </summary>
        /// <returns></returns>
        private List<int> GetIndexMarks()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            List<int> indexMarks = null;

            XmlNode node = GetSimpleNode(XPATH_DICTATION_INDEXMARK_SUMMARY);

            if (node == null || node.ChildNodes == null)
            {
                return null;
            }

            int entrynum = 0;
            int posnum = 0;
            bool validfg = false;
            string entrystr = "";
            StringBuilder sb = null;
            string posstr = "";

            foreach (XmlNode anode in node.ChildNodes)
            {
                entrynum++;
                sb = new StringBuilder(XPATH_INDEXMARK_ENTRY.Substring(1));
                sb.Append(entrynum.ToString());
                entrystr = sb.ToString();
                if (validfg == false && anode.Name.ToUpper().CompareTo(entrystr.ToUpper()) != 0)
                {
                    validfg = true;
                }

                posstr = GetSimpleNodeText(anode, XPATH_INDEXMARK_POSITION);

                try
                {
                    // An empty or non-numeric position throws here; the entry is logged, dropped
                    // and the list is rewritten afterwards. Example: index1=100, an empty index2
                    // and index3=300 give [100, 300], stored back as index1 and index2.
                    posnum = int.Parse(posstr);
                    if (indexMarks == null)
                    {
                        indexMarks = new List<int>();
                    }
                    indexMarks.Add(posnum);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetIndexMarks", posstr, ex);

                    validfg = true;
                    continue;
                }
            }
            if (validfg)
            {
                SetIndexMarks(indexMarks);
            }
            return indexMarks;
        }

        /// <summary>
        /// インデックスマーク情報設定メソッド
        /// </summary>
        /// <param name="indexMarks"></param>
        /// <returns></returns>
        private bool SetIndexMarks(List<int> indexMarks)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            XmlNode node = GetSimpleNode(XPATH_DICTATION_INDEXMARK_SUMMARY);
            if (node == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetIndexMarks", string.Empty, ex);
                }
                node = MakeNewNode(parentNode, XPATH_DICTATION_INDEXMARK_SUMMARY);
                if (node == null)
                {
                    return false;
                }
            }

            node.RemoveAll();

            if (indexMarks == null)
            {
                return true;
            }

            int entrynum = 0;
            string entrystr = "";
            StringBuilder sb = null;

            foreach (int item in indexMarks)
            {
                entrynum++;
                // Entries are named index1, index2 and so on, each with a single position child.
                sb = new StringBuilder(XPATH_INDEXMARK_ENTRY);
                sb.Append(entrynum.ToString());
                entrystr = sb.ToString();
                XmlNode entryNode = MakeNewNode(node, entrystr);
                if (entryNode == null)
                {
                    return false;
                }

                XmlNode posNode = MakeNewNode(entryNode, XPATH_INDEXMARK_POSITION);
                if (posNode == null)
                {
                    return false;
                }
                posNode.InnerText = item.ToString();
            }
            return true;
        }

        /// <summary>
        /// 編集履歴情報参照メソッド
        /// </summary>
        /// <returns></returns>
        private Queue<EditJobHistory> GetEditJobHistory()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            Queue<EditJobHistory> objEditjobHistories = null;

            XmlNode node = GetSimpleNode(XPATH_DICTATION_EDIT_HISTORY_SUMMARY);

            if (node == null || node.ChildNodes == null)
            {
                return null;
            }

            int entrynum = 0;
            bool validfg = false;
            string entrystr = "";
            StringBuilder sb = null;

            string str = "";
            string node1str = "";
            EditJobHistory history = null;
            foreach (XmlNode anode in node.ChildNodes)
            {
                entrynum++;
                sb = new StringBuilder(XPATH_DICTATION_EDIT_HISTORY_ENTRY.Substring(1));
                sb.Append(entrynum.ToString());
                entrystr = sb.ToString();
                if (validfg == false && anode.Name.ToUpper().CompareTo(entrystr.ToUpper()) != 0)
                {
                    validfg = true;
                }
                history = new EditJobHistory();

                #region 処理時間
                // An entry is kept only if it has a parsable process_time, a kind other than None,
                // a category other than None, and an editor with both host and user names. Any
                // failure drops it and triggers a rewrite of the whole history.
                str = GetSimpleNodeText(anode, XPATH_EDIT_HISTORY_TIME);
                history.EditDate = StringToDateTime(str);
                if (history.EditDate == DateTime.MinValue)
                {
                    validfg = true;
                    continue;
                }
                #endregion

                #region 処理
                str = GetSimpleNodeText(anode, XPATH_EDIT_HISTORY_PROCESS);
                history.Kind = NodeStringToEditJobKind(str);
                if (history.Kind == EditJobHistory.JobKind.None)
                {
                    validfg = true;
                    continue;
                }
                #endregion

                #region 分類
                str = GetSimpleNodeText(anode, XPATH_EDIT_HISTORY_CATEGORY);
                history.Category = NodeStringToHistoryKind(str);
                if (history.Category == EditJobHistory.HistoryKind.None)
                {
                    validfg = true;
                    continue;
                }
                #endregion

                #region 作業者
                history.Editor = GetUserInfo(anode);
                if (history.Editor == null)
                {
                    validfg = true;
                    continue;
                }
                #endregion

                #region 変更情報(変更前)(変更後)
                node1str = GetSimpleNodeText(anode, XPATH_EDIT_HISTORY_BEFORE_VALUE);
                string node2str = GetSimpleNodeText(anode, XPATH_EDIT_HISTORY_AFTER_VALUE);


                // original_value and after_value are parent-relative reads, so absent children
                // give empty strings and this branch still runs. The sample from
                // GetEditHistorysOptionalType then decides the conversion.
                if (node1str != null && node2str != null)
                {
                    history.OriginalValue = GetEditHistorysOptionalType(history.Kind);
                    history.AfterValue = GetEditHistorysOptionalType(history.Kind);
                    if(history.OriginalValue != null && history.AfterValue != null)
                    {
                        // Process-status changes become display text here, and SetEditJobHistory
                        // converts that text back, so the in-memory values for this kind are
                        // glossary strings.
                        if (history.Kind == EditJobHistory.JobKind.ChangeWordProcessStatus)
                        {
                            history.OriginalValue = GetProcessStatusHistoryValueStringToDisplayString(node1str);
                            history.AfterValue = GetProcessStatusHistoryValueStringToDisplayString(node2str);
                        }
                        else if (history.OriginalValue is string)
                        {
                            history.OriginalValue = node1str;
                            history.AfterValue = node2str;
                        }
                        else if (history.OriginalValue is DssPriorityStatus)
                        {
                            history.OriginalValue = NodeTextToDssPriorityStatus(node1str);
                            history.AfterValue = NodeTextToDssPriorityStatus(node2str);
                        }
                        else if (history.OriginalValue is int)
                        {
                            // Empty text keeps 0, and a parse failure is logged. If the first
                            // value parses and the second fails, the first keeps its parsed value
                            // while the second stays 0.
                            history.OriginalValue = 0;
                            history.AfterValue = 0;
                            try
                            {
                                if (!string.IsNullOrEmpty(node1str))
                                {
                                    history.OriginalValue = int.Parse(node1str);
                                }
                                if (!string.IsNullOrEmpty(node2str))
                                {
                                    history.AfterValue = int.Parse(node2str);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Logging.Error(className, "GetEditJobHistory", node1str + " " + node2str, ex);
                            }
                        }
                        else if (history.OriginalValue is DictationProcess)
                        {
                            history.OriginalValue = NodeTextToDictationProcess(node1str);
                            history.AfterValue = NodeTextToDictationProcess(node2str);
                        }
                        else if (history.OriginalValue is DssOptionItem)
                        {
                            history.OriginalValue = NodeStringToHistoryOptionItem(node1str);
                            history.AfterValue = NodeStringToHistoryOptionItem(node2str);
                        }
                    }
                }
                #endregion

                string node3str = GetSimpleNodeText(anode, XPATH_EDIT_HISTORY_ADDITIONAL_VALUE);

                #region 変更情報(追加)
                // The raw additional text is kept unless the kind is Send, Reservation or Redirect
                // and the text parses as a delivery; in that case a Delivery object replaces it.
                history.AdditionalValue = node3str;

                if (history.Kind == EditJobHistory.JobKind.Send ||
                    history.Kind == EditJobHistory.JobKind.Reservation ||
                    history.Kind == EditJobHistory.JobKind.Redirect)
                {
                    Delivery delivery = NodeStringToHistoryDelivery(node3str);
                    if (delivery != null)
                    {
                        history.AdditionalValue = delivery;
                    }
                }
                #endregion

                if (objEditjobHistories == null)
                {
                    objEditjobHistories = new Queue<EditJobHistory>();
                }
                objEditjobHistories.Enqueue(history);

            }
            if (validfg)
            {
                // Rewriting renumbers the kept entries as operation1, operation2 and so on.
                SetEditJobHistory(objEditjobHistories);
            }
            return objEditjobHistories;
        }

        /// <summary>
        /// 編集履歴情報設定メソッド
        /// </summary>
        /// <param name="editHistorys"></param>
        /// <returns></returns>
        private bool SetEditJobHistory(Queue<EditJobHistory> editHistorys)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            XmlNode node = GetSimpleNode(XPATH_DICTATION_EDIT_HISTORY_SUMMARY);
            if (node == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetEditJobHistory", string.Empty, ex);
                }
                node = MakeNewNode(parentNode, XPATH_DICTATION_EDIT_HISTORY_SUMMARY);
                if (node == null)
                {
                    return false;
                }
            }

            node.RemoveAll();

            if (editHistorys == null)
            {
                return true;
            }

            int entrynum = 0;
            string entrystr = "";
            StringBuilder sb = null;

            foreach (EditJobHistory item in editHistorys)
            {
                entrynum++;
                sb = new StringBuilder(XPATH_DICTATION_EDIT_HISTORY_ENTRY);
                sb.Append(entrynum.ToString());
                entrystr = sb.ToString();
                XmlNode entryNode = MakeNewNode(node, entrystr);
                if (entryNode == null)
                {
                    return false;
                }

                XmlNode timeNode = MakeNewNode(entryNode, XPATH_EDIT_HISTORY_TIME);
                if (timeNode == null)
                {
                    return false;
                }
                // A DateTime.MinValue EditDate is written as null text, and such an entry is
                // dropped on the next read.
                timeNode.InnerText = DateTimeToString(item.EditDate);

                XmlNode processNode = MakeNewNode(entryNode, XPATH_EDIT_HISTORY_PROCESS);
                if (processNode == null)
                {
                    return false;
                }
                processNode.InnerText = EditJobKindToNodeText(item.Kind);

                XmlNode categoryNode = MakeNewNode(entryNode, XPATH_EDIT_HISTORY_CATEGORY);
                if (categoryNode == null)
                {
                    return false;
                }
                categoryNode.InnerText = HistoryKindToNodeText(item.Category);

                // Editor goes in as host_name and user_name children of the entry itself.
                SetUserInfo(entryNode, item.Editor);

                // Before and after values are written only when both are non-null. The runtime
                // type of OriginalValue picks the format, and process-status changes are first
                // converted from display text.
                if (item.OriginalValue != null && item.AfterValue != null)
                {
                    XmlNode beforNode = MakeNewNode(entryNode, XPATH_EDIT_HISTORY_BEFORE_VALUE);
                    XmlNode afterNode = MakeNewNode(entryNode, XPATH_EDIT_HISTORY_AFTER_VALUE);

                    if (beforNode == null || afterNode == null)
                    {
                        return false;
                    }

                    try
                    {
                        // A cast that does not fit, such as an AfterValue of a different type from
                        // OriginalValue, throws. The catch below takes it, and both value elements
                        // stay as created, empty.
                        if (item.Kind == EditJobHistory.JobKind.ChangeWordProcessStatus)
                        {
                            beforNode.InnerText = this.GetProcessStatusHistoryValueStringToNodeString(item.OriginalValue as string);
                            afterNode.InnerText = this.GetProcessStatusHistoryValueStringToNodeString(item.AfterValue as string);
                        }
                        else if (item.OriginalValue is string)
                        {
                            beforNode.InnerText = (string)item.OriginalValue;
                            afterNode.InnerText = (string)item.AfterValue;
                        }
                        else if (item.OriginalValue is DssPriorityStatus)
                        {
                            beforNode.InnerText = DssPriorityStatusToNodeTexxt((DssPriorityStatus)item.OriginalValue);
                            afterNode.InnerText = DssPriorityStatusToNodeTexxt((DssPriorityStatus)item.AfterValue);
                        }
                        else if (item.OriginalValue is int)
                        {
                            beforNode.InnerText = ((int)item.OriginalValue).ToString();
                            afterNode.InnerText = ((int)item.AfterValue).ToString();
                        }
                        else if (item.OriginalValue is DictationProcess)
                        {
                            beforNode.InnerText = DictationProcessToNodeText((DictationProcess)item.OriginalValue);
                            afterNode.InnerText = DictationProcessToNodeText((DictationProcess)item.AfterValue);
                        }
                        else if (item.OriginalValue is DssOptionItem)
                        {
                            beforNode.InnerText = HistoryOptionItemToNodeString((DssOptionItem)item.OriginalValue);
                            afterNode.InnerText = HistoryOptionItemToNodeString((DssOptionItem)item.AfterValue);
                        }
                    }
                    catch 
                    { 
                    }
                }

                if (item.AdditionalValue != null)
                {
                    string NodeValue = null;
                    // A Delivery uses the bracketed format. Any other object is stored through
                    // ToString, and an object whose ToString is empty adds no element.
                    if (item.AdditionalValue is Delivery)
                    {
                        NodeValue = HistoryDeliveryToNodeString(item.AdditionalValue as Delivery);
                    }
                    else if (item.AdditionalValue.ToString() != string.Empty)
                    {
                        NodeValue = item.AdditionalValue.ToString();
                    }

                    if (NodeValue != null)
                    {
                        XmlNode addNode = MakeNewNode(entryNode, XPATH_EDIT_HISTORY_ADDITIONAL_VALUE);
                        if (addNode == null)
                        {
                            return false;
                        }
                        addNode.InnerText = NodeValue;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// リンクのパス参照メソッド
        /// </summary>
        /// <returns></returns>
        private string GetLinkedItemPath()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            string pathNodeText = "";
            string fileNameNodeText = "";

            StringBuilder sb = new StringBuilder(XPATH_ROOT);
            sb.Append((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT : XPATH_DOCUMENT_ROOT);
            sb.Append(XPATH_DICTATION_LINKED_ITEM);
            sb.Append(XPATH_LINKED_ITEM_PATH);
            string str = sb.ToString();
            XmlNode pathNode = null;
            try
            {
                pathNode = myXmlDocument.SelectSingleNode(str);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetLinkedItemPath", str, ex);
            }
            if (pathNode == null || pathNode.InnerText == null)
            {
                return null;
            }

            pathNodeText = PathNodeTextToPathString(pathNode.InnerText);

            sb = new StringBuilder(XPATH_ROOT);
            sb.Append((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT : XPATH_DOCUMENT_ROOT);
            sb.Append(XPATH_DICTATION_LINKED_ITEM);
            sb.Append(XPATH_LINKED_ITEM_NAME);
            str = sb.ToString();
            XmlNode fileNameNode = null;
            try
            {
                fileNameNode = myXmlDocument.SelectSingleNode(str);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetLinkedItemPath", str, ex);
            }
            if (fileNameNode == null || fileNameNode.InnerText == null)
            {
                return null;
            }
            fileNameNodeText = fileNameNode.InnerText;

            // Both parts must be non-empty. For example, path C:\a and name b.doc join to
            // C:\a\b.doc, while an empty name gives null.
            if (pathNodeText != "" && fileNameNodeText != "")
            {
                sb = new StringBuilder(pathNodeText);
                sb.Append(System.IO.Path.DirectorySeparatorChar);
                sb.Append(fileNameNodeText);
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// リンクのパス設定メソッド
        /// </summary>
        /// <param name="filePathString"></param>
        /// <returns></returns>
        private bool SetLinkedItemPath(string filePathString)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            if (filePathString == null)
            {
                return false;
            }
            string pathNodeText = "";
            string fileNameNodeText = "";
            // A non-empty value must have a folder and a file name, for example "C:\a\b.doc"
            // becomes "C:\a" and "b.doc". An empty string writes empty path and name elements.
            if (filePathString != null && filePathString != "")
            {
                pathNodeText = System.IO.Path.GetDirectoryName(filePathString);
                fileNameNodeText = System.IO.Path.GetFileName(filePathString);
                if (pathNodeText == null || pathNodeText == "" || fileNameNodeText == null || fileNameNodeText == "")
                {
                    return false;
                }
            }


            // The folder and name are written under linked_item, which is created with its
            // children as needed; existing children are reused and overwritten.
            XmlNode node = GetSimpleNode(XPATH_DICTATION_LINKED_ITEM);
            if (node == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetLinkedItemPath", string.Empty, ex);
                }
                node = MakeNewNode(parentNode, XPATH_DICTATION_LINKED_ITEM);
                if (node == null)
                {
                    return false;
                }
            }

            XmlNode pathNode = null;
            try
            {
                pathNode = node.SelectSingleNode(XPATH_LINKED_ITEM_PATH.Substring(1));
            }
            catch
            {
            }
            if (pathNode == null)
            {
                pathNode = MakeNewNode(node, XPATH_LINKED_ITEM_PATH);
                if (pathNode == null)
                {
                    return false;
                }
            }
            pathNode.InnerText = PathStringToPathNodeText(pathNodeText);

            XmlNode fileNameNode = null;
            try
            {
                fileNameNode = node.SelectSingleNode(XPATH_LINKED_ITEM_NAME.Substring(1));
            }
            catch
            {
            }
            if (fileNameNode == null)
            {
                fileNameNode = MakeNewNode(node, XPATH_LINKED_ITEM_NAME);
                if (pathNode == null)
                {
                    return false;
                }
            }
            fileNameNode.InnerText = fileNameNodeText;

            return true;
        }

        /// <summary>
        /// GetAuthorUserInfo
        /// </summary>
        /// <returns></returns>
        private UserInfo GetAuthorUserInfo()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            XmlNode authorNode = GetSimpleNode(XPATH_DICTATION_AUTHOR);
            if (authorNode == null)
            {
                return null;
            }

            return GetUserInfo(authorNode);
        }

        /// <summary>
        /// SetAuthorUserInfo
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        private bool SetAuthorUserInfo(UserInfo userInfo)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            XmlNode authorNode = GetSimpleNode(XPATH_DICTATION_AUTHOR);
            if (authorNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetAuthorUserInfo", string.Empty, ex);
                }
                authorNode = MakeNewNode(parentNode, XPATH_DICTATION_AUTHOR);
                if (authorNode == null)
                {
                    return false;
                }
            }

            // Passing null empties the author element through SetUserInfo, and it then reads back
            // as null.
            return SetUserInfo(authorNode, userInfo);
        }

        /// <summary>
        /// GetTranscriptionistUserInfo
        /// </summary>
        /// <returns></returns>
        private UserInfo GetTranscriptionistUserInfo()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            XmlNode transcriptionNode = GetSimpleNode(XPATH_DICTATION_TRANSCRIPTIONIST);
            if (transcriptionNode == null)
            {
                return null;
            }
            return GetUserInfo(transcriptionNode);
        }

        /// <summary>
        /// SetTranscriptionistUserInfo
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        private bool SetTranscriptionistUserInfo(UserInfo userInfo)
        {
            if (myXmlDocument == null)
            {
                return false;
            }
            XmlNode transcriptionNode = GetSimpleNode(XPATH_DICTATION_TRANSCRIPTIONIST);
            if (transcriptionNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetTranscriptionistUserInfo", string.Empty, ex);
                }
                transcriptionNode = MakeNewNode(parentNode, XPATH_DICTATION_TRANSCRIPTIONIST);
                if (transcriptionNode == null)
                {
                    return false;
                }
            }

            // Same rules as SetAuthorUserInfo, under the transcriptionist element.
            return SetUserInfo(transcriptionNode, userInfo);
        }

        /// <summary>
        /// LicenseID Node形式変換メソッド
        /// </summary>
        /// <returns></returns>
        private DssLicenseID GetDssLicenseID()
        {
            DssLicenseID obj = DssLicenseID.NotUsed;
            if (myXmlDocument == null)
            {
                return obj;
            }

            // Builds the full path directly; for a dictation it is
            // /root/dictation/common_header/licensee_id.
            StringBuilder sb = new StringBuilder(XPATH_ROOT);
            sb.Append((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT : XPATH_DOCUMENT_ROOT);
            sb.Append(XPATH_DICTATION_HEADER_INFO);
            sb.Append(XPATH_HEADER_INFO_LICENSE_ID);
            string pathname = sb.ToString();


            XmlNode objectNode = null;
            try
            {
                objectNode = myXmlDocument.SelectSingleNode(pathname);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetDssLicenseID", pathname, ex);
            }
            if (objectNode == null || objectNode.InnerText == null)
            {
                return DssLicenseID.NotUsed;
            }

            return NodeTextToLicenseID(objectNode.InnerText);
        }

        /// <summary>
        /// LicenseID Node形式変換メソッド
        /// </summary>
        /// <returns></returns>
        private bool SetDssLicenseID(DssLicenseID licenseID)
        {
            if (myXmlDocument == null)
            {
                return false;
            }

            XmlNode headNode = GetSimpleNode(XPATH_DICTATION_HEADER_INFO);
            if (headNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetDssLicenseID", string.Empty, ex);
                }
                // common_header is shared by the license id, author id, typist id and lock flag.
                // Whichever setter runs first creates it, and the others reuse it.
                headNode = MakeNewNode(parentNode, XPATH_DICTATION_HEADER_INFO);
                if (headNode == null)
                {
                    return false;
                }
            }


            XmlNode objectNode = null;
            try
            {
                objectNode = headNode.SelectSingleNode(XPATH_HEADER_INFO_LICENSE_ID.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetDssLicenseID", XPATH_HEADER_INFO_LICENSE_ID, ex);
            }

            if (objectNode == null)
            {
                objectNode = MakeNewNode(headNode, XPATH_HEADER_INFO_LICENSE_ID);
                if (objectNode == null)
                {
                    return false;
                }
            }


            // Values other than the three known licenses are written as an empty string, which
            // reads back as NotUsed.
            objectNode.InnerText = LicenseIDToNodeText(licenseID);

            return true;
        }

        /// <summary>
        /// 作者ID Node値参照メソッド
        /// </summary>
        /// <returns></returns>
        private string GetAuthorID()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(XPATH_ROOT);
            sb.Append((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT : XPATH_DOCUMENT_ROOT);
            sb.Append(XPATH_DICTATION_HEADER_INFO);
            sb.Append(XPATH_HEADER_INFO_AUTHOR_ID);
            string pathname = sb.ToString();


            XmlNode objectNode = null;
            try
            {
                objectNode = myXmlDocument.SelectSingleNode(pathname);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetAuthorID", pathname, ex);
            }
            // null means the node is missing; an empty element returns an empty string.
            if (objectNode == null || objectNode.InnerText == null)
            {
                return null;
            }

            return objectNode.InnerText;
        }

        /// <summary>
        /// 作者ID Node値設定メソッド
        /// </summary>
        /// <returns></returns>
        private bool SetAuthorID(string authorID)
        {
            // With no document, GetSimpleNode returns null and the root lookup throws inside the
            // try. The error is logged, MakeNewNode receives null and false is returned.
            XmlNode headNode = GetSimpleNode(XPATH_DICTATION_HEADER_INFO);
            if (headNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetAuthorID", string.Empty, ex);
                }
                headNode = MakeNewNode(parentNode, XPATH_DICTATION_HEADER_INFO);
                if (headNode == null)
                {
                    return false;
                }
            }


            XmlNode objectNode = null;
            try
            {
                objectNode = headNode.SelectSingleNode(XPATH_HEADER_INFO_AUTHOR_ID.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetAuthorID", XPATH_HEADER_INFO_AUTHOR_ID, ex);
            }

            if (objectNode == null)
            {
                objectNode = MakeNewNode(headNode, XPATH_HEADER_INFO_AUTHOR_ID);
                if (objectNode == null)
                {
                    return false;
                }
            }


            // null is accepted and stored as the element's text.
            objectNode.InnerText = authorID;
            return true;
        }

        /// <summary>
        /// LockStatus情報参照メソッド
        /// </summary>
        /// <returns></returns>
        private bool GetLockStatus()
        {
            if (myXmlDocument == null)
            {
                return false;
            }
            StringBuilder sb = new StringBuilder(XPATH_ROOT);
            sb.Append((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT : XPATH_DOCUMENT_ROOT);
            sb.Append(XPATH_DICTATION_HEADER_INFO);
            sb.Append(XPATH_HEADER_INFO_ATTRIBUTE_FLAG);
            string pathname = sb.ToString();

            XmlNode objectNode = null;
            try
            {
                objectNode = myXmlDocument.SelectSingleNode(pathname);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetLockStatus", pathname, ex);
            }
            if (objectNode == null || objectNode.InnerText == null)
            {
                return false;
            }

            // Any text other than 00 reads as unlocked; see NodeTextToLockStatus.
            return NodeTextToLockStatus(objectNode.InnerText);
        }

        /// <summary>
        /// LockStatus情報設定メソッド
        /// </summary>
        /// <returns></returns>
        private bool SetLockStatus(bool lockStatus)
        {
            XmlNode headNode = GetSimpleNode(XPATH_DICTATION_HEADER_INFO);
            if (headNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetLockStatus", string.Empty, ex);
                }
                headNode = MakeNewNode(parentNode, XPATH_DICTATION_HEADER_INFO);
                if (headNode == null)
                {
                    return false;
                }
            }


            XmlNode objectNode = null;
            try
            {
                objectNode = headNode.SelectSingleNode(XPATH_HEADER_INFO_ATTRIBUTE_FLAG.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetLockStatus", XPATH_HEADER_INFO_ATTRIBUTE_FLAG, ex);
            }

            if (objectNode == null)
            {
                objectNode = MakeNewNode(headNode, XPATH_HEADER_INFO_ATTRIBUTE_FLAG);
                if (objectNode == null)
                {
                    return false;
                }
            }

            objectNode.InnerText = LockStatusToNodeText(lockStatus);

            return true;
        }

        /// <summary>
        /// タイピスト ID Node値参照メソッド
        /// </summary>
        /// <returns></returns>
        private string GetTypistID()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(XPATH_ROOT);
            sb.Append((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT : XPATH_DOCUMENT_ROOT);
            sb.Append(XPATH_DICTATION_HEADER_INFO);
            sb.Append(XPATH_HEADER_INFO_TYPIST_ID);
            string pathname = sb.ToString();


            XmlNode objectNode = null;
            try
            {
                objectNode = myXmlDocument.SelectSingleNode(pathname);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetTypistID", pathname, ex);
            }
            if (objectNode == null || objectNode.InnerText == null)
            {
                return null;
            }

            return objectNode.InnerText;
        }

        /// <summary>
        /// タイピスト ID Node値設定メソッド
        /// </summary>
        /// <returns></returns>
        private bool SetTypistID(string typistID)
        {
            XmlNode headNode = GetSimpleNode(XPATH_DICTATION_HEADER_INFO);
            if (headNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetTypistID", string.Empty, ex);
                }
                headNode = MakeNewNode(parentNode, XPATH_DICTATION_HEADER_INFO);
                if (headNode == null)
                {
                    return false;
                }
            }


            XmlNode objectNode = null;
            try
            {
                objectNode = headNode.SelectSingleNode(XPATH_HEADER_INFO_TYPIST_ID.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetTypistID", XPATH_HEADER_INFO_TYPIST_ID, ex);
            }

            if (objectNode == null)
            {
                objectNode = MakeNewNode(headNode, XPATH_HEADER_INFO_TYPIST_ID);
                if (objectNode == null)
                {
                    return false;
                }
            }


            objectNode.InnerText = typistID;

            return true;
        }

        /// <summary>
        /// Quality情報参照メソッド
        /// </summary>
        /// <returns></returns>
        private DssQualityDetail GetDssQualityDetail()
        {
            DssQualityDetail ret;
            // Defaults returned when nothing is stored: BusinessIndividuals quality and zero for
            // channels, sample rate, bit rate and bits per sample.
            ret.Quality = DssQuality.BusinessIndividuals;
            ret.BitsPerSample = 0;
            ret.BitsPerSec = 0;
            ret.Channels = 0;
            ret.SamplesPerSec = 0;

            if (myXmlDocument == null)
            {
                return ret;
            }

            StringBuilder sb = new StringBuilder(XPATH_ROOT);
            sb.Append((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT : XPATH_DOCUMENT_ROOT);
            sb.Append(XPATH_DICTAION_OPTIONALHEADER_INFO);
            sb.Append(XPATH_OPTIONALHEADER_INFO_QUALITYDETAIL_SUMMARY);
            string pathname = sb.ToString();


            XmlNode qualityDetailNode = null;
            try
            {
                qualityDetailNode = myXmlDocument.SelectSingleNode(pathname);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetDssQualityDetail", pathname, ex);
            }
            if (qualityDetailNode == null || qualityDetailNode.InnerText == null)
            {
                return ret;
            }


            XmlNode qualityNode = null;
            try
            {
                qualityNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_INFO_QUALITY.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetDssQualityDetail", XPATH_OPTIONALHEADER_INFO_QUALITY, ex);
            }
            if (qualityNode != null)
            {
                // Each child is read on its own, so a missing or bad child leaves only its own
                // field at the default. The inner parsers log and return 0 on failure.
                ret.Quality = NodeTextToDssQuality(qualityNode.InnerText);
            }


            XmlNode channelNode = null;
            try
            {
                channelNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_QUALITYDETAIL_CHANNEL.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetDssQualityDetail", XPATH_OPTIONALHEADER_QUALITYDETAIL_CHANNEL, ex);
            }
            if (channelNode != null && channelNode.InnerText != null)
            {
                try
                {
                    ret.Channels = int.Parse(channelNode.InnerText);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetDssQualityDetail", channelNode.InnerText, ex);
                }
            }

            XmlNode samplingRateNode = null;
            try
            {
                samplingRateNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_QUALITYDETAIL_SAMPLING_RATE.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetDssQualityDetail", XPATH_OPTIONALHEADER_QUALITYDETAIL_SAMPLING_RATE, ex);
            }
            if (samplingRateNode != null && samplingRateNode.InnerText != null)
            {
                try
                {
                    ret.SamplesPerSec = GetSamplingRateFromNodeString(samplingRateNode.InnerText);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetDssQualityDetail", samplingRateNode.InnerText, ex);
                }
            }

            XmlNode bitRateNode = null;
            try
            {
                bitRateNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_QUALITYDETAIL_BIT_RATE.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetDssQualityDetail", XPATH_OPTIONALHEADER_QUALITYDETAIL_BIT_RATE, ex);
            }
            if (bitRateNode != null && bitRateNode.InnerText != null)
            {
                try
                {
                    ret.BitsPerSec = GetBitRateFromNodeString(bitRateNode.InnerText);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetDssQualityDetail", bitRateNode.InnerText, ex);
                }
            }

            XmlNode quantizationBitRateNode = null;
            try
            {
                quantizationBitRateNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_QUALITYDETAIL_QUANTIZATION_BIT_RATE.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetDssQualityDetail", XPATH_OPTIONALHEADER_QUALITYDETAIL_QUANTIZATION_BIT_RATE, ex);
            }
            if (quantizationBitRateNode != null && quantizationBitRateNode.InnerText != null)
            {
                try
                {
                    ret.BitsPerSample = GetQuantizationBitRateFromNodeString(quantizationBitRateNode.InnerText);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "GetDssQualityDetail", quantizationBitRateNode.InnerText, ex);
                }
            }

            return ret;
        }

        /// <summary>
        /// Quality情報設定メソッド
        /// </summary>
        /// <returns></returns>
        private bool SetDssQualityDetail(DssQualityDetail qualityDetail)
        {
            // Creates optional_header and quality_detail as needed, then writes all five children
            // each time. Example: 44100 samples per second, 128000 bits per second and 16 bits per
            // sample are stored as 44.1kHz, 128kbps and 16bit.
            XmlNode headNode = GetSimpleNode(XPATH_DICTAION_OPTIONALHEADER_INFO);
            if (headNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetDssQualityDetail", string.Empty, ex);
                }
                headNode = MakeNewNode(parentNode, XPATH_DICTAION_OPTIONALHEADER_INFO);
                if (headNode == null)
                {
                    return false;
                }
            }


            XmlNode qualityDetailNode = null;
            try
            {
                qualityDetailNode = headNode.SelectSingleNode(XPATH_OPTIONALHEADER_INFO_QUALITYDETAIL_SUMMARY.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetDssQualityDetail", XPATH_OPTIONALHEADER_INFO_QUALITYDETAIL_SUMMARY, ex);
            }

            if (qualityDetailNode == null)
            {
                qualityDetailNode = MakeNewNode(headNode, XPATH_OPTIONALHEADER_INFO_QUALITYDETAIL_SUMMARY);
                if (qualityDetailNode == null)
                {
                    return false;
                }
            }

            #region 品質
            XmlNode qualityNode = null;
            try
            {
                qualityNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_INFO_QUALITY.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetDssQualityDetail", XPATH_OPTIONALHEADER_INFO_QUALITY, ex);
            }
            if (qualityNode == null)
            {
                qualityNode = MakeNewNode(qualityDetailNode, XPATH_OPTIONALHEADER_INFO_QUALITY);
                if (qualityNode == null)
                {
                    return false;
                }
            }
            // Uses the DssQuality overload of DssFileFormatToNodeText, so the quality is stored as
            // its unsigned numeric value.
            qualityNode.InnerText = DssFileFormatToNodeText(qualityDetail.Quality);
            #endregion

            #region チャンネル
            XmlNode channelNode = null;
            try
            {
                channelNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_QUALITYDETAIL_CHANNEL.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetDssQualityDetail", XPATH_OPTIONALHEADER_QUALITYDETAIL_CHANNEL, ex);
            }
            if (channelNode == null)
            {
                channelNode = MakeNewNode(qualityDetailNode, XPATH_OPTIONALHEADER_QUALITYDETAIL_CHANNEL);
                if (channelNode == null)
                {
                    return false;
                }
            }
            channelNode.InnerText = qualityDetail.Channels.ToString();
            #endregion

            #region サンプリングレート
            XmlNode samplingRateNode = null;
            try
            {
                samplingRateNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_QUALITYDETAIL_SAMPLING_RATE.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetDssQualityDetail", XPATH_OPTIONALHEADER_QUALITYDETAIL_SAMPLING_RATE, ex);
            }
            if (samplingRateNode == null)
            {
                samplingRateNode = MakeNewNode(qualityDetailNode, XPATH_OPTIONALHEADER_QUALITYDETAIL_SAMPLING_RATE);
                if (samplingRateNode == null)
                {
                    return false;
                }
            }
            samplingRateNode.InnerText = GetSamplingRateString(qualityDetail.SamplesPerSec);
            #endregion

            #region ビットレート
            XmlNode bitRateNode = null;
            try
            {
                bitRateNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_QUALITYDETAIL_BIT_RATE.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetDssQualityDetail", XPATH_OPTIONALHEADER_QUALITYDETAIL_BIT_RATE, ex);
            }
            if (bitRateNode == null)
            {
                bitRateNode = MakeNewNode(qualityDetailNode, XPATH_OPTIONALHEADER_QUALITYDETAIL_BIT_RATE);
                if (bitRateNode == null)
                {
                    return false;
                }
            }
            bitRateNode.InnerText = GetBitRateString(qualityDetail.BitsPerSec);
            #endregion

            #region 量子化番号
            XmlNode quantizationBitRateNode = null;
            try
            {
                quantizationBitRateNode = qualityDetailNode.SelectSingleNode(XPATH_OPTIONALHEADER_QUALITYDETAIL_QUANTIZATION_BIT_RATE.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetDssQualityDetail", XPATH_OPTIONALHEADER_QUALITYDETAIL_QUANTIZATION_BIT_RATE, ex);
            }
            if (quantizationBitRateNode == null)
            {
                quantizationBitRateNode = MakeNewNode(qualityDetailNode, XPATH_OPTIONALHEADER_QUALITYDETAIL_QUANTIZATION_BIT_RATE);
                if (quantizationBitRateNode == null)
                {
                    return false;
                }
            }
            quantizationBitRateNode.InnerText = GetQuantizationBitRateString(qualityDetail.BitsPerSample);
            #endregion

            return true;
        }

        /// <summary>
        /// Notesフィールド参照メソッド
        /// </summary>
        /// <returns></returns>
        private string GetNotes()
        {
            if (myXmlDocument == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder(XPATH_ROOT);
            sb.Append((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT : XPATH_DOCUMENT_ROOT);
            sb.Append(XPATH_DICTAION_OPTIONALHEADER_INFO);
            sb.Append(XPATH_OPTIONALHEADER_INFO_COMMENT);
            string pathname = sb.ToString();


            XmlNode objectNode = null;
            try
            {
                objectNode = myXmlDocument.SelectSingleNode(pathname);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetNotes", pathname, ex);
            }
            if (objectNode == null || objectNode.InnerText == null)
            {
                return null;
            }

            return objectNode.InnerText;
        }
        
        /// <summary>
        /// Notesフィールド設定メソッド
        /// </summary>
        /// <returns></returns>
        private bool SetNotes(string notes)
        {
            // optional_header is shared with the quality detail and playback position setters. The
            // notes text is stored verbatim, null included.
            XmlNode headNode = GetSimpleNode(XPATH_DICTAION_OPTIONALHEADER_INFO);
            if (headNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetNotes", notes, ex);
                }
                headNode = MakeNewNode(parentNode, XPATH_DICTAION_OPTIONALHEADER_INFO);
                if (headNode == null)
                {
                    return false;
                }
            }

            XmlNode objectNode = null;
            try
            {
                objectNode = headNode.SelectSingleNode(XPATH_OPTIONALHEADER_INFO_COMMENT.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetNotes", XPATH_OPTIONALHEADER_INFO_COMMENT, ex);
            }
            if (objectNode == null)
            {
                objectNode = MakeNewNode(headNode, XPATH_OPTIONALHEADER_INFO_COMMENT);
                if (objectNode == null)
                {
                    return false;
                }
            }

            objectNode.InnerText = notes;

            return true;
        }

        /// <summary>
        /// 最後の再生位置参照メソッド
        /// </summary>
        /// <returns></returns>
        private int GetPlaybackPosition()
        {
            if (myXmlDocument == null)
            {
                return 0;
            }

            StringBuilder sb = new StringBuilder(XPATH_ROOT);
            sb.Append((objectKind == WorkItemKind.Dictation) ? XPATH_DICTATION_ROOT : XPATH_DOCUMENT_ROOT);
            sb.Append(XPATH_DICTAION_OPTIONALHEADER_INFO);
            sb.Append(XPATH_OPTIONALHEADER_INFO_POSITION);
            string pathname = sb.ToString();


            XmlNode objectNode = null;
            try
            {
                objectNode = myXmlDocument.SelectSingleNode(pathname);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetPlaybackPosition", pathname, ex);
            }
            if (objectNode == null || objectNode.InnerText == null)
            {
                return 0;
            }

            int r = 0;
            try
            {
                // Empty or non-numeric text is logged and gives 0, the same value as a missing
                // node.
                r = int.Parse(objectNode.InnerText);
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "GetPlaybackPosition", objectNode.InnerText, ex);
            }

            return r;
        }

        /// <summary>
        /// 最後の再生位置設定メソッド
        /// </summary>
        /// <returns></returns>
        private bool SetPlaybackPosition(int playbackPosition)
        {
            // optional_header is shared with the notes and quality detail setters. The position is
            // written as decimal int text.
            XmlNode headNode = GetSimpleNode(XPATH_DICTAION_OPTIONALHEADER_INFO);
            if (headNode == null)
            {
                XmlNode parentNode = null;
                try
                {
                    parentNode = myXmlDocument.SelectSingleNode((objectKind == WorkItemKind.Dictation) ?
                    XPATH_DICTATION_ROOT_FULLPATH : XPATH_DOCUMENT_ROOT_FULLPATH);
                }
                catch (Exception ex)
                {
                    Log.Logging.Error(className, "SetPlaybackPosition", string.Empty, ex);
                }
                headNode = MakeNewNode(parentNode, XPATH_DICTAION_OPTIONALHEADER_INFO);
                if (headNode == null)
                {
                    return false;
                }
            }

            XmlNode objectNode = null;
            try
            {
                objectNode = headNode.SelectSingleNode(XPATH_OPTIONALHEADER_INFO_POSITION.Substring(1));
            }
            catch (Exception ex)
            {
                Log.Logging.Error(className, "SetPlaybackPosition", XPATH_OPTIONALHEADER_INFO_POSITION, ex);
            }
            if (objectNode == null)
            {
                objectNode = MakeNewNode(headNode, XPATH_OPTIONALHEADER_INFO_POSITION);
                if (objectNode == null)
                {
                    return false;
                }
            }

            objectNode.InnerText = playbackPosition.ToString();

            return true;
        }
        #endregion メンバー関数
        #endregion 音声/文書系情報
    }
}
