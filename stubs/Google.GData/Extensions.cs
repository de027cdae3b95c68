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

        public string FamilyName { get; set; }

        public string FamilyNamePhonetics { get; set; }

        public string FullName { get; set; }

        public string GivenName { get; set; }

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
        public string Department { get; set; }

        public string JobDescription { get; set; }

        /// <summary>
        /// The office location.
        /// </summary>
        public string Location { get; set; }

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

        public string Value { get; set; }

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
        public string Address { get; set; }

        /// <summary>
        /// A free-text label.
        /// </summary>
        public string Label { get; set; }

        public bool Primary { get; set; }
    }

    /// <summary>
    /// A point or span in time.
    /// </summary>
    public class When
    {
        public DateTime StartTime { get; set; }
    }

    /// <summary>
    /// A postal address in parts, with its kind (Rel).
    /// </summary>
    public class StructuredPostalAddress
    {
        public string City { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// The whole address as one text.
        /// </summary>
        public string FormattedAddress { get; set; }

        public string Pobox { get; set; }

        public string Postcode { get; set; }

        /// <summary>
        /// The region or state.
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// The kind, e.g. "http://schemas.google.com/g/2005#home".
        /// </summary>
        public string Rel { get; set; }

        public string Street { get; set; }
    }

    /// <summary>
    /// An instant messaging address.
    /// </summary>
    public class IMAddress
    {
        public IMAddress(string Address)
        {
            this.Address = Address;
        }

        public string Address { get; set; }
    }
}
