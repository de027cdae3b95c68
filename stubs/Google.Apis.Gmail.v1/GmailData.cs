// Stand-in for the Gmail API client library's data types (Google.Apis.Gmail.v1.Data): only the
// members this project uses.
using System.Collections.Generic;

namespace Google.Apis.Gmail.v1.Data
{
    /// <summary>
    /// A Gmail message.
    /// </summary>
    public class Message
    {
        public string ETag { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// The internal date in milliseconds since the Unix epoch.
        /// </summary>
        public long? InternalDate { get; set; }

        public IList<string> LabelIds { get; set; }

        /// <summary>
        /// The whole message in RFC 2822 form, base64url-encoded.
        /// </summary>
        public string Raw { get; set; }

        public string ThreadId { get; set; }
    }

    /// <summary>
    /// A Gmail label (a mail folder).
    /// </summary>
    public class Label
    {
        public string ETag { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// The display name; nested labels are written "Parent/Child".
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// "system" or "user".
        /// </summary>
        public string Type { get; set; }
    }
}
