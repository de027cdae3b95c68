using System;
using System.Globalization;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using Tenant;
using MailFolder = Microsoft.Graph.MailFolder;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The mail of a Microsoft 365 mailbox: EWS EmailMessages with their MIME content (collection
    /// "Messages", dated by their received time) in Graph MailFolders (collection "MailFolders");
    /// "ROOT" is the mailbox's root. A message larger than the mailbox's maximum message size (the
    /// tenant setting "MaxMessageSize", by default Exchange Online's 35 MB) is refused with
    /// OverSizeMessage.
    /// </summary>
    public class EmailProvider : MicrosoftProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        /// <summary>
        /// Exchange Online's default maximum message size: 35 MB.
        /// </summary>
        public const long DefaultMaxMessageSize = 36700160;

        private const string Messages = "Messages";
        private const string MailFolders = "MailFolders";

        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            return Call(() => this.ToItem(this.ReadStored(Messages, ProviderSelect.ID, ErrorCode.ProviderReadItemFailed)));
        }

        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            return this.Page(Messages, ProviderQuery, this.ToItem);
        }

        /// <summary>
        /// Stores the message under ParentItemID as Exchange imports it: its size and subject from
        /// the MIME content, its received and sent times from the delivery and submit time
        /// properties, and the conversation ThreadID names (a new one when none).
        /// </summary>
        public override EmailItem Write(EmailItem EmailItem)
        {
            EmailMessage Message = (EmailMessage)EmailItem.Item;
            byte[] Content = Message.MimeContent?.Content ?? new byte[0];
            if (Content.Length > Call(() => this.Store.Setting("MaxMessageSize", DefaultMaxMessageSize)))
            {
                throw new ProviderException("The message is larger than the mailbox's maximum message size", new Error(ErrorCode.OverSizeMessage));
            }
            return Call(() =>
            {
                Message.Size = Content.Length;
                Message.Subject = Message.Subject ?? Helper.GetEmailSubject(Encoding.UTF8.GetString(Content));
                Message.DateTimeReceived = PropertyDate(Message, MapiPropertyFlag.PR_MESSAGE_DELIVERY_TIME, Stamp(Message.DateTimeReceived));
                Message.DateTimeSent = PropertyDate(Message, MapiPropertyFlag.PR_CLIENT_SUBMIT_TIME, Message.DateTimeReceived);
                Message.ConversationId = new ConversationId { UniqueId = EmailItem.ThreadID ?? NewID() };
                string ID = this.WriteStored(Messages, EmailItem.ParentItemID, Message.DateTimeReceived, Message, NewID());
                return new EmailItem(this.UserEmailID, Message)
                {
                    ItemID = ID,
                    ParentItemID = EmailItem.ParentItemID ?? Root,
                    ItemName = Message.Subject,
                    ThreadID = Message.ConversationId.UniqueId,
                    SizeEstimate = Message.Size,
                    ItemDateTime = Message.DateTimeReceived,
                    IsRead = Message.IsRead
                };
            }, ErrorCode.DestinationWriteFailed);
        }

        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return this.PageFolders(ProviderQuery, () => this.ListFolders<MailFolder>(MailFolders, FolderType.Email));
        }

        /// <summary>
        /// A mail folder named ItemName under ParentItemID; one of that name already there is
        /// reused.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem FolderItem)
        {
            MailFolder Folder = FolderItem.Item as MailFolder ?? new MailFolder();
            Folder.DisplayName = FolderItem.ItemName ?? Folder.DisplayName;
            return this.WriteFolder(MailFolders, FolderItem.ParentItemID, Folder.DisplayName, Folder, FolderType.Email);
        }

        private EmailItem ToItem(TenantItem Stored)
        {
            EmailMessage Message = Stored.Get<EmailMessage>();
            Message.Size = Message.MimeContent?.Content?.Length ?? 0;
            Message.Subject = Message.Subject ?? Helper.GetEmailSubject(Encoding.UTF8.GetString(Message.MimeContent?.Content ?? new byte[0]));
            Message.DateTimeReceived = Message.DateTimeReceived == default(DateTime) ? Stored.Date : Message.DateTimeReceived;
            return new EmailItem(this.UserEmailID, Message)
            {
                ItemID = Stored.Id,
                ParentItemID = Stored.ParentId ?? Root,
                ItemName = Message.Subject,
                ThreadID = Message.ConversationId?.UniqueId,
                SizeEstimate = Message.Size,
                ItemDateTime = Stored.Date,
                IsRead = Message.IsRead
            };
        }

        /// <summary>
        /// A time property the converters set (a date, or text such as "2024-01-31T10:00:00Z"), as
        /// UTC; Default when it is not set.
        /// </summary>
        private static DateTime PropertyDate(EmailMessage Message, MapiPropertyFlag Property, DateTime Default)
        {
            if (!Message.TryGetProperty(new ExtendedPropertyDefinition((int)Property, MapiPropertyType.SystemTime), out object Value) || Value == null)
            {
                return Default;
            }
            return Value is DateTime Date ? Date.ToUniversalTime()
                : DateTime.Parse(Value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
