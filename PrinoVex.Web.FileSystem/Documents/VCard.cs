/*
 * Writes a contact as vCard text. ToString emits the properties in a fixed order through Line,
 * which skips null or empty values. Simple text goes through Escape. Structured values such as N,
 * ORG and ADR are built from components escaped one by one and joined with ';', then passed
 * unescaped so the separators survive. Line and Escape are internal so that CalendarEvent can
 * share them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PrinoVex.Web.FileSystem.Documents.VCards
{
    public enum VCardVersion
    {
        V3,
        V4,
    }

    public class VCardPhone
    {
        public string Number { get; set; }
    }

    public class VCardAddress
    {
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// A contact as a vCard; ToString gives the text of its .vcf file.
    /// </summary>
    public class VCard
    {
        /// <summary>
        /// Set once by the constructor; it changes only the VERSION line, and all other output is
        /// the same for 3.0 and 4.0.
        /// </summary>
        public readonly VCardVersion Version;
        public string Organization { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
        public string Prefix { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string FullName { get; set; }
        public string NickName { get; set; }
        /// <summary>
        /// yyyyMMdd
        /// </summary>
        public string BirthDate { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// These lists and the phone and address objects start non-null because ToString calls
        /// ForEach and reads Number and the address fields without null checks; setting any of them
        /// to null makes ToString throw.
        /// </summary>
        public List<string> HomePage { get; set; } = new List<string>();
        public List<string> WorkPage { get; set; } = new List<string>();
        public List<string> Email { get; set; } = new List<string>();
        public VCardPhone WorkContact { get; set; } = new VCardPhone();
        public VCardPhone HomeContact { get; set; } = new VCardPhone();
        public VCardPhone Mobile { get; set; } = new VCardPhone();
        public VCardPhone HomeFax { get; set; } = new VCardPhone();
        public VCardPhone WorkFax { get; set; } = new VCardPhone();
        public VCardPhone Pager { get; set; } = new VCardPhone();
        public VCardAddress WorkAddress { get; set; } = new VCardAddress();
        public VCardAddress HomeAddress { get; set; } = new VCardAddress();
        public byte[] Photo { get; set; }

        public VCard(VCardVersion Version)
        {
            this.Version = Version;
        }

        public override string ToString()
        {
            StringBuilder Text = new StringBuilder();
            Text.Append("BEGIN:VCARD\r\n");
            Text.Append("VERSION:" + (Version == VCardVersion.V4 ? "4.0" : "3.0") + "\r\n");
            // With no FullName, the first and last names are joined and trimmed: FirstName "A" and
            // LastName null give "A " and then "A". If both are null the result is empty, and no
            // FN line is written.
            Line(Text, "FN", FullName ?? string.Join(" ", new[] { FirstName, LastName }).Trim());
            // N is always written, because even with every part null the joined value is ";;;;"
            // and is not empty. The component order is family, given, additional, prefix, suffix.
            Line(Text, "N", string.Join(";", Escape(LastName), Escape(FirstName), Escape(MiddleName), Escape(Prefix), Escape(Suffix)), false);
            Line(Text, "NICKNAME", NickName);
            Line(Text, "BDAY", BirthDate);
            // ORG is dropped only when both parts are null; otherwise a null part becomes empty,
            // so Department "Sales" alone gives ";Sales".
            Line(Text, "ORG", Organization == null && Department == null ? null : Escape(Organization) + ";" + Escape(Department), false);
            Line(Text, "TITLE", JobTitle);
            // Each address gets its own EMAIL line; null or empty entries are skipped by Line.
            Email.ForEach(Address => Line(Text, "EMAIL", Address));
            Line(Text, "TEL;TYPE=work,voice", WorkContact.Number);
            Line(Text, "TEL;TYPE=home,voice", HomeContact.Number);
            Line(Text, "TEL;TYPE=cell", Mobile.Number);
            Line(Text, "TEL;TYPE=home,fax", HomeFax.Number);
            Line(Text, "TEL;TYPE=work,fax", WorkFax.Number);
            Line(Text, "TEL;TYPE=pager", Pager.Number);
            Address(Text, "work", WorkAddress);
            Address(Text, "home", HomeAddress);
            HomePage.ForEach(Url => Line(Text, "URL;TYPE=home", Url));
            WorkPage.ForEach(Url => Line(Text, "URL;TYPE=work", Url));
            Line(Text, "NOTE", Note);
            // A null or zero-length photo writes nothing; otherwise the bytes are embedded as a
            // base64 data URI labelled image/jpeg, left unescaped since base64 has no ';', ',' or
            // '\'.
            Line(Text, "PHOTO", Photo == null || Photo.Length == 0 ? null : "data:image/jpeg;base64," + Convert.ToBase64String(Photo), false);
            Text.Append("END:VCARD\r\n");
            return Text.ToString();
        }

        private static void Address(StringBuilder Text, string Type, VCardAddress Address)
        {
            // An address is written when any field is non-null. The first two ADR components, post
            // office box and extended address, stay empty, so City "X" alone gives ";;;X;;;".
            if (Address.StreetAddress != null || Address.City != null || Address.State != null || Address.PostalCode != null || Address.Country != null)
            {
                Line(Text, "ADR;TYPE=" + Type, string.Join(";", "", "", Escape(Address.StreetAddress), Escape(Address.City), Escape(Address.State), Escape(Address.PostalCode), Escape(Address.Country)), false);
            }
        }

        internal static void Line(StringBuilder Text, string Name, string Value, bool EscapeValue = true)
        {
            // Callers pass false for values they have already escaped or assembled, such as
            // structured values and URIs.
            if (!string.IsNullOrEmpty(Value))
            {
                Text.Append(Name + ":" + (EscapeValue ? Escape(Value) : Value) + "\r\n");
            }
        }

        /// <summary>
        /// Escapes a text value (RFC 6350 / RFC 5545).
        /// </summary>
        internal static string Escape(string Value)
        {
            // Backslashes are replaced first so the escapes added afterwards are not doubled, and
            // CRLF before LF so a CRLF becomes one \n: "a;b\r\nc" becomes "a\;b\nc". A null value
            // returns null.
            return Value?.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }
}
