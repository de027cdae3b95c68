using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Google.Apis.Gmail.v1.Data;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// Gmail: messages (collection "Messages", dated by InternalDate) and the labels that file them
    /// (collection "Labels"). The system labels exist in every mailbox and are not stored.
    /// </summary>
    public class EmailProvider : GoogleProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        private const string Messages = "Messages";
        private const string Labels = "Labels";

        /// <summary>
        /// The system labels the converters use; the ID of each is its name.
        /// </summary>
        private static readonly string[] SystemLabels = { "INBOX", "SENT", "DRAFT", "SPAM", "TRASH", "IMPORTANT", "STARRED", "UNREAD", "CATEGORY_PERSONAL" };

        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            return ToItem(ReadStored(Messages, ProviderSelect.ID, ErrorCode.ProviderReadItemFailed), ProviderSelect.ParentID);
        }

        /// <summary>
        /// The messages dated From to To; under the label ParentID when it is given.
        /// </summary>
        public override IPageIterator<EmailItem> Read(ProviderQuery ProviderQuery)
        {
            return PageIterator<EmailItem>.Of(() => List(Messages, ProviderQuery.From, ProviderQuery.To)
                .Select(Stored => ToItem(Stored, ProviderQuery.ParentID))
                .Where(Item => ProviderQuery.ParentID == null || ((Message)Item.Item).LabelIds.Contains(ProviderQuery.ParentID)), ProviderQuery.PageSize);
        }

        /// <summary>
        /// Stores the message with the labels it carries, in the thread the item names or in a new
        /// one. Raw may come in base64url with or without padding, or in standard base64.
        /// </summary>
        public override EmailItem Write(EmailItem EmailItem)
        {
            Message Message = (Message)EmailItem.Item;
            DateTime Date = Message.InternalDate.HasValue ? Helper.GetDateTimeFromEpoch(Message.InternalDate.Value)
                : EmailItem.ItemDateTime != default(DateTime) ? EmailItem.ItemDateTime : DateTime.Now;
            Message.Id = NewID();
            Message.ThreadId = EmailItem.ThreadID ?? NewID();
            Message.InternalDate = new DateTimeOffset(Date).ToUnixTimeMilliseconds();
            Message.LabelIds = (Message.LabelIds ?? new List<string>()).Where(Label => Label != null).ToList();
            Message.Raw = Convert.ToBase64String(Decode(Message.Raw)).Replace('+', '-').Replace('/', '_');
            return ToItem(Save(Messages, Message.Id, null, Date, Message), null);
        }

        /// <summary>
        /// The system labels, then the user labels by name, so a parent label comes before its
        /// children.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return PageIterator<FolderItem>.Of(() => AllLabels().Select(ToFolder), ProviderQuery.PageSize);
        }

        /// <summary>
        /// A system label is there already; a user label is the one of the same name, or else a new
        /// one.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem FolderItem)
        {
            Label Label = (Label)FolderItem.Item;
            if (Label.Type == "system")
            {
                return ToFolder(Label);
            }
            lock (FolderLock)
            {
                Label Existing = AllLabels().FirstOrDefault(Known => string.Equals(Known.Name, Label.Name, StringComparison.OrdinalIgnoreCase));
                if (Existing == null)
                {
                    Existing = new Label { Id = "Label_" + NewID(), Name = Label.Name, Type = "user" };
                    Save(Labels, Existing.Id, null, DateTime.Now, Existing);
                }
                return ToFolder(Existing);
            }
        }

        private IEnumerable<Label> AllLabels()
        {
            return SystemLabels.Select(Name => new Label { Id = Name, Name = Name, Type = "system" })
                .Concat(List(Labels, null, null).Select(Stored => Stored.Get<Label>()).OrderBy(Label => Label.Name, StringComparer.Ordinal));
        }

        private FolderItem ToFolder(Label Label)
        {
            return new FolderItem(this.UserEmailID, Label)
            {
                ItemID = Label.Id,
                ItemName = Label.Name.Substring(Label.Name.LastIndexOf('/') + 1),
                Path = Label.Name,
                FolderType = FolderType.Email
            };
        }

        /// <summary>
        /// The message as the converters read it; its parent is the label asked for, else its
        /// first label.
        /// </summary>
        private EmailItem ToItem(TenantItem Stored, string ParentID)
        {
            Message Message = Stored.Get<Message>();
            Message.LabelIds = Message.LabelIds ?? new List<string>();
            byte[] Mime = Decode(Message.Raw);
            return new EmailItem(this.UserEmailID, Message)
            {
                ItemID = Message.Id,
                ParentItemID = ParentID ?? Message.LabelIds.FirstOrDefault(),
                ThreadID = Message.ThreadId,
                ItemName = Helper.GetEmailSubject(Encoding.UTF8.GetString(Mime)),
                ItemDateTime = Stored.Date,
                SizeEstimate = Mime.Length
            };
        }

        private static byte[] Decode(string Raw)
        {
            string Base64 = Raw.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(Base64.PadRight(Base64.Length + (4 - Base64.Length % 4) % 4, '='));
        }
    }
}
