using System.Text;
using Domino;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.LotusNotes
{
    /// <summary>
    /// Mail: the folders of collection "MailFolders" (FolderType.Dataset) and the mail documents of
    /// collection "Mail", each with its MIME text as content and "$Read" = "1" when it was read.
    /// </summary>
    public class EmailProvider : NotesProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        public EmailProvider() : base("MailFolders", FolderType.Dataset, "Mail")
        {
        }

        /// <summary>
        /// The mail document with its MIME text, read state and attachments.
        /// </summary>
        public override EmailItem Read(ProviderSelect ProviderSelect)
        {
            return Run(() =>
            {
                TenantItem Stored = ReadStored(ProviderSelect);
                EmailItem Item = ToItem(Stored);
                Item.Raw = Encoding.UTF8.GetString(this.Store.ReadContent(this.UserEmailID, this.DocumentCollection, Stored.Id, 0, (int)Item.SizeEstimate));
                Item.IsRead = Text((NotesDocument)Item.Item, "$Read") == "1";
                Item.Attachments = ReadAttachments(Stored.Id);
                return Item;
            });
        }

        protected override EmailItem ToItem(TenantItem Stored)
        {
            NotesDocument Document = Stored.Get<NotesDocument>();
            return new EmailItem(this.UserEmailID, Document)
            {
                ItemID = Stored.Id,
                ParentItemID = Stored.ParentId,
                ItemName = Text(Document, "Subject"),
                ItemDateTime = Stored.Date,
                ItemCreatedDateTime = Document.Created,
                SizeEstimate = this.Store.ContentLength(this.UserEmailID, this.DocumentCollection, Stored.Id)
            };
        }
    }
}
