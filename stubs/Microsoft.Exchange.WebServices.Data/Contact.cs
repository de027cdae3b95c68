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
        public string AssistantName { get; set; }

        public DateTime? Birthday { get; set; }

        /// <summary>The notes.</summary>
        public MessageBody Body { get; set; }

        public string BusinessHomePage { get; set; }

        public StringList Categories { get; set; } = new StringList();

        /// <summary>The children's names.</summary>
        public StringList Children { get; set; } = new StringList();

        public string CompanyName { get; set; }

        /// <summary>The name's parts with their phonetic forms.</summary>
        public CompleteName CompleteName { get; set; }

        public string Department { get; set; }

        public EmailAddressDictionary EmailAddresses { get; } = new EmailAddressDictionary();

        public string FileAs { get; set; }

        /// <summary>The generation, e.g. "Jr.".</summary>
        public string Generation { get; set; }

        public string GivenName { get; set; }

        public ImAddressDictionary ImAddresses { get; } = new ImAddressDictionary();

        public string Initials { get; set; }

        public string JobTitle { get; set; }

        /// <summary>The manager's name.</summary>
        public string Manager { get; set; }

        public string MiddleName { get; set; }

        public string NickName { get; set; }

        public string OfficeLocation { get; set; }

        public PhoneNumberDictionary PhoneNumbers { get; } = new PhoneNumberDictionary();

        public PhysicalAddressDictionary PhysicalAddresses { get; } = new PhysicalAddressDictionary();

        public string Profession { get; set; }

        public string SpouseName { get; set; }

        /// <summary>The subject (the display name).</summary>
        public string Subject { get; set; }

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
        EmailAddress1,
        EmailAddress2,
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
        ImAddress1,
        ImAddress2,
        ImAddress3
    }

    /// <summary>
    /// A contact's postal addresses by key.
    /// </summary>
    public class PhysicalAddressDictionary : Dictionary<PhysicalAddressKey, PhysicalAddressEntry>
    {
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
        Business,
        Home,
        Other
    }

    /// <summary>
    /// A postal address.
    /// </summary>
    public class PhysicalAddressEntry
    {
        public string City { get; set; }

        public string CountryOrRegion { get; set; }

        public string PostalCode { get; set; }

        public string State { get; set; }

        public string Street { get; set; }
    }

    /// <summary>
    /// A contact's phone numbers by key.
    /// </summary>
    public class PhoneNumberDictionary : Dictionary<PhoneNumberKey, string>
    {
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
        BusinessPhone,
        BusinessPhone2,
        HomePhone,
        HomePhone2,
        MobilePhone
    }
}
