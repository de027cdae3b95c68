using Microsoft.Graph;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The contacts of a Microsoft 365 user: Graph Contacts (collection "Contacts", dated by their
    /// last change, the photo as their content) in ContactFolders (collection "ContactFolders");
    /// "ROOT" is the top. A contact's ParentFolderId is its folder's ID.
    /// </summary>
    public class ContactProvider : MicrosoftProvider<ContactItem>, IContactProvider<ContactItem>
    {
        private const string Contacts = "Contacts";
        private const string ContactFolders = "ContactFolders";

        public override ContactItem Read(ProviderSelect ProviderSelect)
        {
            return Call(() => this.ToItem(this.ReadStored(Contacts, ProviderSelect.ID, ErrorCode.ProviderReadItemFailed)));
        }

        /// <summary>
        /// The contacts in full, with their photos.
        /// </summary>
        public override IPageIterator<ContactItem> Read(ProviderQuery ProviderQuery)
        {
            return this.Page(Contacts, ProviderQuery, this.ToItem);
        }

        /// <summary>
        /// Stores the contact in the folder ParentItemID, with Photobytes as its photo.
        /// </summary>
        public override ContactItem Write(ContactItem ContactItem)
        {
            return Call(() =>
            {
                Contact Contact = (Contact)ContactItem.Item;
                Contact.Id = NewID();
                Contact.ParentFolderId = ContactItem.ParentItemID ?? Root;
                this.WriteStored(Contacts, Contact.ParentFolderId, Stamp(ContactItem.ItemDateTime), Contact, Contact.Id);
                if (ContactItem.Photobytes != null)
                {
                    this.Store.AppendContent(this.UserEmailID, Contacts, Contact.Id, ContactItem.Photobytes);
                }
                return new ContactItem(this.UserEmailID, Contact)
                {
                    ItemID = Contact.Id,
                    ParentItemID = Contact.ParentFolderId,
                    ItemName = Contact.DisplayName ?? ContactItem.ItemName,
                    Photobytes = ContactItem.Photobytes
                };
            }, ErrorCode.DestinationWriteFailed);
        }

        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return this.PageFolders(ProviderQuery, () => this.ListFolders<ContactFolder>(ContactFolders, FolderType.Contacts));
        }

        /// <summary>
        /// A contact folder named ItemName under ParentItemID; one of that name already there is
        /// reused.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem FolderItem)
        {
            ContactFolder Folder = FolderItem.Item as ContactFolder ?? new ContactFolder();
            Folder.DisplayName = FolderItem.ItemName ?? Folder.DisplayName;
            Folder.ParentFolderId = FolderItem.ParentItemID ?? Root;
            return this.WriteFolder(ContactFolders, FolderItem.ParentItemID, Folder.DisplayName, Folder, FolderType.Contacts);
        }

        private ContactItem ToItem(TenantItem Stored)
        {
            Contact Contact = Stored.Get<Contact>();
            Contact.Id = Stored.Id;
            Contact.ParentFolderId = Stored.ParentId ?? Root;
            long PhotoLength = this.Store.ContentLength(this.UserEmailID, Contacts, Stored.Id);
            return new ContactItem(this.UserEmailID, Contact)
            {
                ItemID = Stored.Id,
                ParentItemID = Contact.ParentFolderId,
                ItemName = Contact.DisplayName,
                ItemDateTime = Stored.Date,
                SizeEstimate = Stored.Item.ToString().Length + PhotoLength,
                Photobytes = PhotoLength > 0 ? this.Store.ReadContent(this.UserEmailID, Contacts, Stored.Id, 0, (int)PhotoLength) : null
            };
        }
    }
}
