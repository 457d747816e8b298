using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DSS.FolderXMLLib
{
    /// <summary>
    /// One dictation listed in a classic (R4) voice folder file.
    /// </summary>
    public class VoiceFolderItem
    {
        [XmlAttribute]
        public string FileName;
        [XmlAttribute]
        public int JobNumber;
        [XmlAttribute]
        public int PlaybackPosition;
    }

    /// <summary>
    /// The classic (R4) voice folder file of a folder (VoiceFolder.xml in it): the list of its
    /// dictations. A folder without the file has an empty list.
    /// </summary>
    public class VoiceFolderXml
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<VoiceFolderItem>), new XmlRootAttribute("VoiceFolder"));

        public VoiceFolderXml(string folderPath)
        {
            this.XmlPath = Path.Combine(folderPath, this.XmlFileName);
            this.Items = new List<VoiceFolderItem>();
            if (File.Exists(this.XmlPath))
            {
                using (FileStream fs = File.OpenRead(this.XmlPath))
                {
                    this.Items = (List<VoiceFolderItem>)Serializer.Deserialize(fs);
                }
            }
        }

        /// <summary>Name of the file in the folder.</summary>
        protected virtual string XmlFileName
        {
            get { return "VoiceFolder.xml"; }
        }

        public string XmlPath { get; private set; }

        public List<VoiceFolderItem> Items { get; private set; }

        public void Save()
        {
            using (FileStream fs = new FileStream(this.XmlPath, FileMode.Create))
            {
                Serializer.Serialize(fs, this.Items);
            }
        }
    }

    /// <summary>
    /// The second voice folder file of the classic (R4) layout (VoiceEFolder.xml in the folder).
    /// </summary>
    public class VoiceEFolderXml : VoiceFolderXml
    {
        public VoiceEFolderXml(string folderPath)
            : base(folderPath)
        {
        }

        protected override string XmlFileName
        {
            get { return "VoiceEFolder.xml"; }
        }
    }
}
