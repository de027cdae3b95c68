// Stand-in for the GData contacts library's element types (Google.GData.Contacts): only the members
// this project uses.
using Google.GData.Extensions;

namespace Google.GData.Contacts
{
    /// <summary>
    /// The contact-specific part of a contact.
    /// </summary>
    public class ContactEntry
    {
        /// <summary>
        /// The birthday, "yyyy-mm-dd" or "--mm-dd".
        /// </summary>
        public string Birthday { get; set; }

        /// <summary>
        /// Dated events (anniversary, ...).
        /// </summary>
        public ExtensionCollection<Event> Events { get; } = new ExtensionCollection<Event>();

        public string Initials { get; set; }

        public string Nickname { get; set; }

        public ExtensionCollection<StructuredPostalAddress> PostalAddresses { get; } = new ExtensionCollection<StructuredPostalAddress>();

        /// <summary>
        /// Related people (spouse, child, ...).
        /// </summary>
        public ExtensionCollection<Relation> Relations { get; } = new ExtensionCollection<Relation>();

        /// <summary>
        /// Free key/value fields.
        /// </summary>
        public ExtensionCollection<UserDefinedField> UserDefinedFields { get; } = new ExtensionCollection<UserDefinedField>();

        public ExtensionCollection<Website> Websites { get; } = new ExtensionCollection<Website>();
    }

    /// <summary>
    /// A dated event of a contact.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// The kind, e.g. "anniversary".
        /// </summary>
        public string Relation { get; set; }

        public When When { get; set; }
    }

    /// <summary>
    /// A web site of a contact.
    /// </summary>
    public class Website
    {
        public string Href { get; set; }

        /// <summary>
        /// The kind, e.g. "home-page".
        /// </summary>
        public string Rel { get; set; }
    }

    /// <summary>
    /// A person related to a contact.
    /// </summary>
    public class Relation
    {
        /// <summary>
        /// The kind, e.g. "spouse".
        /// </summary>
        public string Rel { get; set; }

        /// <summary>
        /// The person's name.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// A contact's membership of a group.
    /// </summary>
    public class GroupMembership
    {
        /// <summary>
        /// The group's ID (a URL).
        /// </summary>
        public string HRef { get; set; }
    }

    /// <summary>
    /// A free key/value field of a contact.
    /// </summary>
    public class UserDefinedField
    {
        public UserDefinedField(string Value, string Key)
        {
            this.Value = Value;
            this.Key = Key;
        }

        public string Value { get; set; }

        public string Key { get; set; }
    }

    /// <summary>
    /// A nickname.
    /// </summary>
    public class Nickname
    {
        public string Value { get; set; }
    }
}
