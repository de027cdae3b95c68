using System;
using System.Collections.Generic;
using System.Linq;
using Google.Contacts;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// Google contacts: groups (collection "Groups"; the system group "My Contacts" exists in every
    /// account and is not stored) and contacts (collection "Contacts", photo in "&lt;id&gt;.bin"),
    /// which name their groups by GroupMembership. A group's ID is its feed URL,
    /// http://www.google.com/m8/feeds/groups/&lt;user, @ as %40&gt;/base/&lt;id&gt;.
    /// </summary>
    public class ContactProvider : GoogleProvider<ContactItem>, IContactProvider<ContactItem>
    {
        private const string Groups = "Groups";
        private const string Contacts = "Contacts";
        private const string MyContacts = "System Group: My Contacts";

        public override ContactItem Read(ProviderSelect ProviderSelect)
        {
            return ToItem(ReadStored(Contacts, ProviderSelect.ID, ErrorCode.ProviderReadItemFailed));
        }

        /// <summary>
        /// The contacts stored From to To; in the group ParentID when it is given.
        /// </summary>
        public override IPageIterator<ContactItem> Read(ProviderQuery ProviderQuery)
        {
            return PageIterator<ContactItem>.Of(() => List(Contacts, ProviderQuery.From, ProviderQuery.To).Select(ToItem)
                .Where(Item => ProviderQuery.ParentID == null || ((Contact)Item.Item).GroupMembership.Any(Membership => Membership.HRef == ProviderQuery.ParentID)), ProviderQuery.PageSize);
        }

        /// <summary>
        /// Stores the contact in the groups it names (a membership without a group is dropped),
        /// and its photo.
        /// </summary>
        public override ContactItem Write(ContactItem ContactItem)
        {
            Contact Contact = (Contact)ContactItem.Item;
            Contact.Id = NewID();
            Contact.GroupMembership.RemoveAll(Membership => Membership.HRef == null);
            TenantItem Stored = Save(Contacts, Contact.Id, Contact.GroupMembership.LastOrDefault()?.HRef, DateTime.Now, Contact);
            if (ContactItem.Photobytes != null)
            {
                this.Store.AppendContent(this.UserEmailID, Contacts, Contact.Id, ContactItem.Photobytes);
            }
            return ToItem(Stored);
        }

        /// <summary>
        /// "My Contacts", then the stored groups.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return PageIterator<FolderItem>.Of(() => AllGroups().Select(ToFolder), ProviderQuery.PageSize);
        }

        /// <summary>
        /// "My Contacts" is the system group; any other group is created.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem FolderItem)
        {
            Group Group = (Group)FolderItem.Item;
            if (Group.Title == MyContacts)
            {
                return ToFolder(AllGroups().First());
            }
            string ID = NewID();
            Group.Id = GroupID(ID);
            Save(Groups, ID, null, DateTime.Now, Group);
            return ToFolder(Group);
        }

        private IEnumerable<Group> AllGroups()
        {
            return new[] { new Group { Id = GroupID("6"), Title = MyContacts } }.Concat(List(Groups, null, null).Select(Stored => Stored.Get<Group>()));
        }

        private string GroupID(string ID)
        {
            return "http://www.google.com/m8/feeds/groups/" + this.UserEmailID.Replace("@", "%40") + "/base/" + ID;
        }

        private FolderItem ToFolder(Group Group)
        {
            return new FolderItem(this.UserEmailID, Group)
            {
                ItemID = Group.Id,
                ItemName = Group.Title,
                FolderType = FolderType.Contact
            };
        }

        /// <summary>
        /// The contact with its photo; its parent is its last group, else "My Contacts".
        /// </summary>
        private ContactItem ToItem(TenantItem Stored)
        {
            Contact Contact = Stored.Get<Contact>();
            byte[] Photo = this.Store.ReadContent(this.UserEmailID, Contacts, Contact.Id, 0, int.MaxValue);
            return new ContactItem(this.UserEmailID, Contact)
            {
                ItemID = Contact.Id,
                ItemName = Contact.Name?.FullName ?? Contact.Title,
                ParentItemID = Contact.GroupMembership.LastOrDefault()?.HRef ?? GroupID("6"),
                ItemDateTime = Stored.Date,
                SizeEstimate = Stored.Item.ToString(Formatting.None).Length + Photo.Length,
                Photobytes = Photo.Length > 0 ? Photo : null
            };
        }
    }
}
