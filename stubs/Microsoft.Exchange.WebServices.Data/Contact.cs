// Stand-in for the EWS Managed API's contact types (Microsoft.Exchange.WebServices.Data): only the
// members this project uses; the keyed address and phone lists are dictionaries.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// A contact.
    /// </summary>
    public class Contact
    {
        /// <summary>The assistant's name.</summary>
        public string AssistantName { get; set; }

        /// <summary>The birthday.</summary>
        public DateTime? Birthday { get; set; }

        /// <summary>The notes.</summary>
        public MessageBody Body { get; set; }

        /// <summary>The business home page.</summary>
        public string BusinessHomePage { get; set; }

        /// <summary>The categories.</summary>
        public StringList Categories { get; set; } = new StringList();

        /// <summary>The children's names.</summary>
        public StringList Children { get; set; } = new StringList();

        /// <summary>The company.</summary>
        public string CompanyName { get; set; }

        /// <summary>The name's parts with their phonetic forms.</summary>
        public CompleteName CompleteName { get; set; }

        /// <summary>The department.</summary>
        public string Department { get; set; }

        /// <summary>The email addresses by key.</summary>
        public EmailAddressDictionary EmailAddresses { get; } = new EmailAddressDictionary();

        /// <summary>How the contact is filed.</summary>
        public string FileAs { get; set; }

        /// <summary>The generation, e.g. "Jr.".</summary>
        public string Generation { get; set; }

        /// <summary>The given name.</summary>
        public string GivenName { get; set; }

        /// <summary>The instant messaging addresses by key.</summary>
        public ImAddressDictionary ImAddresses { get; } = new ImAddressDictionary();

        /// <summary>The initials.</summary>
        public string Initials { get; set; }

        /// <summary>The job title.</summary>
        public string JobTitle { get; set; }

        /// <summary>The manager's name.</summary>
        public string Manager { get; set; }

        /// <summary>The middle name.</summary>
        public string MiddleName { get; set; }

        /// <summary>The nickname.</summary>
        public string NickName { get; set; }

        /// <summary>The office location.</summary>
        public string OfficeLocation { get; set; }

        /// <summary>The phone numbers by key.</summary>
        public PhoneNumberDictionary PhoneNumbers { get; } = new PhoneNumberDictionary();

        /// <summary>The postal addresses by key.</summary>
        public PhysicalAddressDictionary PhysicalAddresses { get; } = new PhysicalAddressDictionary();

        /// <summary>The profession.</summary>
        public string Profession { get; set; }

        /// <summary>The spouse's name.</summary>
        public string SpouseName { get; set; }

        /// <summary>The subject (the display name).</summary>
        public string Subject { get; set; }

        /// <summary>The surname.</summary>
        public string Surname { get; set; }
    }

    /// <summary>
    /// A contact's name with its phonetic (Yomi) forms.
    /// </summary>
    public class CompleteName
    {
        /// <summary>The phonetic given name.</summary>
        public string YomiGivenName { get; set; }

        /// <summary>The phonetic surname.</summary>
        public string YomiSurname { get; set; }
    }

    /// <summary>
    /// A contact's email addresses by key.
    /// </summary>
    public class EmailAddressDictionary : Dictionary<EmailAddressKey, EmailAddress>
    {
        /// <summary>
        /// Whether an address is set for the key.
        /// </summary>
        public bool Contains(EmailAddressKey Key)
        {
            return this.ContainsKey(Key);
        }
    }

    /// <summary>
    /// The keys of a contact's email addresses.
    /// </summary>
    public enum EmailAddressKey
    {
        /// <summary>The first address.</summary>
        EmailAddress1,
        /// <summary>The second address.</summary>
        EmailAddress2,
        /// <summary>The third address.</summary>
        EmailAddress3
    }

    /// <summary>
    /// A contact's instant messaging addresses by key.
    /// </summary>
    public class ImAddressDictionary : Dictionary<ImAddressKey, string>
    {
    }

    /// <summary>
    /// The keys of a contact's instant messaging addresses.
    /// </summary>
    public enum ImAddressKey
    {
        /// <summary>The first address.</summary>
        ImAddress1,
        /// <summary>The second address.</summary>
        ImAddress2,
        /// <summary>The third address.</summary>
        ImAddress3
    }

    /// <summary>
    /// A contact's postal addresses by key.
    /// </summary>
    public class PhysicalAddressDictionary : Dictionary<PhysicalAddressKey, PhysicalAddressEntry>
    {
        /// <summary>
        /// Whether an address is set for the key.
        /// </summary>
        public bool Contains(PhysicalAddressKey Key)
        {
            return this.ContainsKey(Key);
        }
    }

    /// <summary>
    /// The keys of a contact's postal addresses.
    /// </summary>
    public enum PhysicalAddressKey
    {
        /// <summary>The business address.</summary>
        Business,
        /// <summary>The home address.</summary>
        Home,
        /// <summary>Another address.</summary>
        Other
    }

    /// <summary>
    /// A postal address.
    /// </summary>
    public class PhysicalAddressEntry
    {
        /// <summary>The city.</summary>
        public string City { get; set; }

        /// <summary>The country or region.</summary>
        public string CountryOrRegion { get; set; }

        /// <summary>The postal code.</summary>
        public string PostalCode { get; set; }

        /// <summary>The state.</summary>
        public string State { get; set; }

        /// <summary>The street.</summary>
        public string Street { get; set; }
    }

    /// <summary>
    /// A contact's phone numbers by key.
    /// </summary>
    public class PhoneNumberDictionary : Dictionary<PhoneNumberKey, string>
    {
        /// <summary>
        /// Whether a number is set for the key.
        /// </summary>
        public bool Contains(PhoneNumberKey Key)
        {
            return this.ContainsKey(Key);
        }
    }

    /// <summary>
    /// The keys of a contact's phone numbers.
    /// </summary>
    public enum PhoneNumberKey
    {
        /// <summary>The business phone.</summary>
        BusinessPhone,
        /// <summary>The second business phone.</summary>
        BusinessPhone2,
        /// <summary>The home phone.</summary>
        HomePhone,
        /// <summary>The second home phone.</summary>
        HomePhone2,
        /// <summary>The mobile phone.</summary>
        MobilePhone
    }
}
