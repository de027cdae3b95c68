// Stand-in for the GData contacts library's high-level types (Google.Contacts): only the members
// this project uses.
using System.Linq;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Newtonsoft.Json;

namespace Google.Contacts
{
    /// <summary>
    /// A contact; its notes are the entry's Content.
    /// </summary>
    public class Contact : Entry
    {
        /// <summary>
        /// The contact-specific part (birthday, events, addresses, ...).
        /// </summary>
        public ContactEntry ContactEntry { get; } = new ContactEntry();

        public ExtensionCollection<EMail> Emails { get; } = new ExtensionCollection<EMail>();

        public ExtensionCollection<GroupMembership> GroupMembership { get; } = new ExtensionCollection<GroupMembership>();

        public ExtensionCollection<IMAddress> IMs { get; } = new ExtensionCollection<IMAddress>();

        public Name Name { get; set; }

        public ExtensionCollection<Organization> Organizations { get; } = new ExtensionCollection<Organization>();

        public ExtensionCollection<PhoneNumber> Phonenumbers { get; } = new ExtensionCollection<PhoneNumber>();

        /// <summary>
        /// The postal addresses (those of ContactEntry).
        /// </summary>
        [JsonIgnore]
        public ExtensionCollection<StructuredPostalAddress> PostalAddresses => this.ContactEntry.PostalAddresses;

        /// <summary>
        /// The email marked primary, else the first one, else null.
        /// </summary>
        [JsonIgnore]
        public EMail PrimaryEmail => this.Emails.FirstOrDefault(Email => Email.Primary) ?? this.Emails.FirstOrDefault();
    }

    /// <summary>
    /// A contact group; its name is the entry's Title.
    /// </summary>
    public class Group : Entry
    {
    }
}
