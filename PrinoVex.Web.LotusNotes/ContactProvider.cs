/*
 * Maps a user's Notes person documents to ContactItems for the shared NotesProvider listing,
 * paging and single reads; no attachments are loaded for contacts.
 */
using Domino;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.LotusNotes
{
    /// <summary>
    /// Contacts: the folders of collection "ContactFolders" (FolderType.ContactDataModel) and the
    /// person documents of collection "Contacts".
    /// </summary>
    public class ContactProvider : NotesProvider<ContactItem>, IContactProvider<ContactItem>
    {
        /// <summary>
        /// The folder type given here is set on every folder ReadFolders returns.
        /// </summary>
        public ContactProvider() : base("ContactFolders", FolderType.ContactDataModel, "Contacts")
        {
        }

        protected override ContactItem ToItem(TenantItem Stored)
        {
            NotesDocument Document = Stored.Get<NotesDocument>();
            // ItemName joins first and last name with a space and trims, so only LastName "Lee"
            // gives "Lee", and neither gives an empty name.
            return new ContactItem(this.UserEmailID, Document)
            {
                ItemID = Stored.Id,
                ParentItemID = Stored.ParentId,
                ItemName = (Text(Document, "FirstName") + " " + Text(Document, "LastName")).Trim(),
                ItemDateTime = Stored.Date,
                ItemCreatedDateTime = Document.Created,
                SizeEstimate = Size(Stored)
            };
        }
    }
}
