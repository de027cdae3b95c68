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
        /// <summary>
        /// The entity tag.
        /// </summary>
        public string ETag { get; set; }

        /// <summary>
        /// The message ID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The internal date in milliseconds since the Unix epoch.
        /// </summary>
        public long? InternalDate { get; set; }

        /// <summary>
        /// The IDs of the labels on the message.
        /// </summary>
        public IList<string> LabelIds { get; set; }

        /// <summary>
        /// The whole message in RFC 2822 form, base64url-encoded.
        /// </summary>
        public string Raw { get; set; }

        /// <summary>
        /// The ID of the thread the message belongs to.
        /// </summary>
        public string ThreadId { get; set; }
    }

    /// <summary>
    /// A Gmail label (a mail folder).
    /// </summary>
    public class Label
    {
        /// <summary>
        /// The entity tag.
        /// </summary>
        public string ETag { get; set; }

        /// <summary>
        /// The label ID.
        /// </summary>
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
