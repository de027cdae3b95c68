using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// EWS Contacts (collection "Contacts") in contact folders (collection "ContactFolders").
    /// </summary>
    public class ContactProvider : ExchangeProvider<ContactItem>, IContactProvider<ContactItem>
    {
        /// <summary>
        /// Reads the collections named above.
        /// </summary>
        public ContactProvider() : base("Contacts", "ContactFolders", FolderType.Contacts)
        {
        }

        protected override ContactItem ToItem(TenantItem Stored)
        {
            Contact Contact = Stored.Get<Contact>();
            return new ContactItem(this.UserEmailID, Contact)
            {
                ItemName = Contact.Subject,
                SizeEstimate = Stored.Item.ToString().Length
            };
        }
    }
}
