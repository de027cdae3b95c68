using System;
using System.Collections.Generic;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// One item of a provider: the provider's own object in Item, with the fields the handler and
    /// the converters read.
    /// </summary>
    public abstract class ProviderItem
    {
        public string UserEmailID { get; private set; }
        public object Item { get; set; }
        public string ItemID { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// "ROOT" stands for the top of the tree.
        /// </summary>
        public string ParentItemID { get; set; }
        public DateTime ItemDateTime { get; set; }
        public DateTime ItemCreatedDateTime { get; set; }
        public long SizeEstimate { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Set when only part of the item was read; the handler then reads it in full.
        /// </summary>
        public bool IsPartialData { get; set; }
        public List<Error> WarningErrors { get; set; }

        protected ProviderItem(string UserEmailID, object Item)
        {
            this.UserEmailID = UserEmailID;
            this.Item = Item;
        }

        /// <summary>
        /// Adds one warning; a null error is ignored.
        /// </summary>
        public void AddWarningErrortoItem(Error Error)
        {
            if (Error != null)
            {
                Helper.AddWarningErrortoItem(this, new List<Error> { Error });
            }
        }
    }

    public class EmailItem : ProviderItem
    {
        public string ThreadID { get; set; }
        /// <summary>
        /// Raw MIME text, for sources that read it apart from Item.
        /// </summary>
        public string Raw { get; set; }
        public bool IsRead { get; set; }
        public List<DocumentItem> Attachments { get; set; } = new List<DocumentItem>();

        public EmailItem(string UserEmailID, object Item) : base(UserEmailID, Item)
        {
        }
    }

    public class DocumentItem : ProviderItem
    {
        public byte[] FileData { get; set; }
        public string MimeType { get; set; }
        public bool IsAttachment { get; set; }
        public bool IsEOF { get; set; }
        public bool IsNewVersion { get; set; }
        public bool IsSharedDriveItem { get; set; }
        public string WebContentLink { get; set; }
        public string WebViewLink { get; set; }
        public string ChunkDownloadURL { get; set; }
        public string ChunkUploadURL { get; set; }

        public DocumentItem(string UserEmailID, object Item) : base(UserEmailID, Item)
        {
        }
    }

    public class CalendarItem : ProviderItem
    {
        public bool HasAttachments { get; set; }
        public List<DocumentItem> Attachments { get; set; }
        public string TimeZone { get; set; }

        /// <summary>
        /// Attachments start as an empty list, so converters can add to it at once.
        /// </summary>
        public CalendarItem(string UserEmailID, object Item) : base(UserEmailID, Item)
        {
            this.Attachments = new List<DocumentItem>();
        }
    }

    public class ContactItem : ProviderItem
    {
        public byte[] Photobytes { get; set; }

        public ContactItem(string UserEmailID, object Item) : base(UserEmailID, Item)
        {
        }
    }

    public class FolderItem : ProviderItem
    {
        public FolderType FolderType { get; set; }
        public bool IsRootFolder { get; set; }
        /// <summary>
        /// Folders whose items get their own category job when jobs are split by folder.
        /// </summary>
        public bool IsMakedForMigration { get; set; }

        public FolderItem(string UserEmailID) : this(UserEmailID, null)
        {
        }

        public FolderItem(string UserEmailID, object Item) : base(UserEmailID, Item)
        {
        }
    }

    public class UserItem : ProviderItem
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public UserItem(string UserEmailID, object Item) : base(UserEmailID, Item)
        {
        }
    }

    /// <summary>
    /// Item count and size of a user's data per category.
    /// </summary>
    public class UserMetaData
    {
        public long EmailCount { get; set; }
        public long EmailSize { get; set; }
        public long DocumentCount { get; set; }
        public long DocumentSize { get; set; }
        public long CalendarCount { get; set; }
        public long CalendarSize { get; set; }
        public long ContactCount { get; set; }
        public long ContactSize { get; set; }
    }

    /// <summary>
    /// Folder kinds; names that stand for the same kind share its value.
    /// </summary>
    public enum FolderType
    {
        Unknown,
        Email,
        Mail = Email,
        Mailbox = Email,
        Dataset = Email,
        Document,
        DocumentLibrary = Document,
        Drive = Document,
        Contact,
        Contacts = Contact,
        ContactDataModel = Contact,
        Calendar,
        CalendarFolder = Calendar,
        CalendarDataModel = Calendar,
        Meetings = Calendar,
        CalendarGroup,
        SubCalendarFolder = CalendarGroup,
        PublicCalendar,
    }

    /// <summary>
    /// MAPI property tags the converters set on messages.
    /// </summary>
    public enum MapiPropertyFlag
    {
        PR_CLIENT_SUBMIT_TIME = 0x0039,
        PR_MESSAGE_DELIVERY_TIME = 0x0E06,
        PR_MESSAGE_FLAGS = 0x0E07,
    }
}
