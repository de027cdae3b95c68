// Stand-in for the GData library's common element types (Google.GData.Extensions): only the members
// this project uses.
using System;
using System.Collections.Generic;

namespace Google.GData.Extensions
{
    /// <summary>
    /// A list of elements of one kind on an entry.
    /// </summary>
    public class ExtensionCollection<T> : List<T>
    {
    }

    /// <summary>
    /// A person's name in parts.
    /// </summary>
    public class Name
    {
        /// <summary>
        /// The middle name(s).
        /// </summary>
        public string AdditionalName { get; set; }

        /// <summary>
        /// How the middle name is pronounced.
        /// </summary>
        public string AdditionalNamePhonetics { get; set; }

        /// <summary>
        /// The family name.
        /// </summary>
        public string FamilyName { get; set; }

        /// <summary>
        /// How the family name is pronounced.
        /// </summary>
        public string FamilyNamePhonetics { get; set; }

        /// <summary>
        /// The whole name as one text.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// The given name.
        /// </summary>
        public string GivenName { get; set; }

        /// <summary>
        /// How the given name is pronounced.
        /// </summary>
        public string GivenNamePhonetics { get; set; }

        /// <summary>
        /// The prefix, e.g. "Dr.".
        /// </summary>
        public string NamePrefix { get; set; }

        /// <summary>
        /// The suffix, e.g. "Jr.".
        /// </summary>
        public string NameSuffix { get; set; }
    }

    /// <summary>
    /// An organization a person belongs to.
    /// </summary>
    public class Organization
    {
        /// <summary>
        /// The department.
        /// </summary>
        public string Department { get; set; }

        /// <summary>
        /// The job description.
        /// </summary>
        public string JobDescription { get; set; }

        /// <summary>
        /// The office location.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// The organization's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The person's title there.
        /// </summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// A phone number with its kind (Rel).
    /// </summary>
    public class PhoneNumber
    {
        /// <summary>
        /// The kind, e.g. "http://schemas.google.com/g/2005#work".
        /// </summary>
        public string Rel { get; set; }

        /// <summary>
        /// The number.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Whether the number is of the given kind.
        /// </summary>
        public bool IsType(string Rel)
        {
            return string.Equals(this.Rel, Rel, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// An email address.
    /// </summary>
    public class EMail
    {
        /// <summary>
        /// The address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// A free-text label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Whether this is the primary address.
        /// </summary>
        public bool Primary { get; set; }
    }

    /// <summary>
    /// A point or span in time.
    /// </summary>
    public class When
    {
        /// <summary>
        /// The start.
        /// </summary>
        public DateTime StartTime { get; set; }
    }

    /// <summary>
    /// A postal address in parts, with its kind (Rel).
    /// </summary>
    public class StructuredPostalAddress
    {
        /// <summary>
        /// The city.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// The country.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// The whole address as one text.
        /// </summary>
        public string FormattedAddress { get; set; }

        /// <summary>
        /// The post office box.
        /// </summary>
        public string Pobox { get; set; }

        /// <summary>
        /// The postal code.
        /// </summary>
        public string Postcode { get; set; }

        /// <summary>
        /// The region or state.
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// The kind, e.g. "http://schemas.google.com/g/2005#home".
        /// </summary>
        public string Rel { get; set; }

        /// <summary>
        /// The street.
        /// </summary>
        public string Street { get; set; }
    }

    /// <summary>
    /// An instant messaging address.
    /// </summary>
    public class IMAddress
    {
        /// <summary>
        /// An address with the given value.
        /// </summary>
        public IMAddress(string Address)
        {
            this.Address = Address;
        }

        /// <summary>
        /// The address.
        /// </summary>
        public string Address { get; set; }
    }
}
