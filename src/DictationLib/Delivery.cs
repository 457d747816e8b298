using System;
using System.Collections.Generic;

namespace DSS.DictationLib
{
    /// <summary>One send, send reservation or receipt of a work item, by e-mail or FTP.</summary>
    [Serializable]
    public class Delivery
    {
        public Delivery()
        {
        }

        public Delivery(EMailData mail, FTPData ftp, DateTime delivDate, string sourceFolderPath)
        {
            this.EMail = mail;
            this.FTP = ftp;
            this.DelivDate = delivDate;
            this.SourceFolderPath = sourceFolderPath;
        }

        public EMailData EMail { get; set; }
        public FTPData FTP { get; set; }
        public DateTime DelivDate { get; private set; }
        public bool Failed { get; set; }
        public string SourceFolderPath { get; private set; }
    }

    /// <summary>E-mail part of a delivery.</summary>
    [Serializable]
    public class EMailData
    {
        public EMailData()
        {
        }

        public EMailData(uint profileID, string profile, EMailAddressList to, EMailAddressList cc, EMailAddressList bcc,
                         string from, string subject, string body, Guid guid)
        {
            this.ProfileID = profileID;
            this.Profile = profile;
            this.To = to;
            this.Cc = cc;
            this.Bcc = bcc;
            this.From = from;
            this.Subject = subject;
            this.Body = body;
            this.Guid = guid;
        }

        public uint ProfileID { get; private set; }
        public string Profile { get; private set; }
        public EMailAddressList To { get; set; }
        public EMailAddressList Cc { get; set; }
        public EMailAddressList Bcc { get; set; }
        public string From { get; set; }
        public string Subject { get; private set; }
        public string Body { get; private set; }
        public Guid Guid { get; private set; }
    }

    /// <summary>One e-mail recipient.</summary>
    [Serializable]
    public class EMailAddress
    {
        public string DispName { get; set; }
        public string Address { get; set; }
        public byte[] EntryID { get; set; }
        public uint ID { get; set; }
        public string AddressPath { get; set; }
        public string AddressType { get; set; }
        public uint ProfileID { get; set; }
    }

    /// <summary>Recipients of an e-mail; its text form is the addresses joined by the separator.</summary>
    [Serializable]
    public class EMailAddressList : List<EMailAddress>
    {
        private readonly char separator = ';';

        public EMailAddressList()
        {
        }

        public EMailAddressList(char separator)
        {
            this.separator = separator;
        }

        /// <summary>Adds one address per non-empty part of text.</summary>
        public void SplitString(char separator, string text)
        {
            foreach (string part in (text ?? string.Empty).Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                this.Add(new EMailAddress { Address = part });
            }
        }

        public string SaveXML()
        {
            return string.Join(this.separator.ToString(), this.ConvertAll(a => a.Address));
        }
    }

    /// <summary>FTP part of a delivery.</summary>
    [Serializable]
    public class FTPData
    {
        public FTPProfileList Profiles { get; } = new FTPProfileList();

        /// <summary>Name of the first profile.</summary>
        public string Profile { get { return this.Profiles.Count > 0 ? this.Profiles[0].Name : string.Empty; } }

        /// <summary>ID of the first profile.</summary>
        public uint ProfileID { get { return this.Profiles.Count > 0 ? this.Profiles[0].ID : 0; } }
    }

    /// <summary>One FTP profile.</summary>
    [Serializable]
    public class FTPProfile
    {
        public FTPProfile(uint id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public uint ID { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>FTP profiles of a delivery; its text form is the names joined by ';'.</summary>
    [Serializable]
    public class FTPProfileList : List<FTPProfile>
    {
        /// <summary>Adds one profile (without ID) per non-empty part of text.</summary>
        public void SplitString(char separator, string text)
        {
            foreach (string part in (text ?? string.Empty).Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                this.Add(new FTPProfile(0, part));
            }
        }

        public string SaveXML()
        {
            return string.Join(";", this.ConvertAll(p => p.Name));
        }
    }
}
