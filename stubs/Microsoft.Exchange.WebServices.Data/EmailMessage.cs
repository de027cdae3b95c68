// Stand-in for the EWS Managed API's message types (Microsoft.Exchange.WebServices.Data): only the
// members this project uses. Extended properties set on a message are kept, keyed by property tag.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// A connection to an Exchange server; here only what an item is created with.
    /// </summary>
    public class ExchangeService
    {
    }

    /// <summary>
    /// An email message.
    /// </summary>
    public class EmailMessage
    {
        /// <summary>
        /// A new message bound to the given service (which may be null).
        /// </summary>
        public EmailMessage(ExchangeService Service)
        {
        }

        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        public MessageBody Body { get; set; }

        public StringList Categories { get; set; } = new StringList();

        public ConversationId ConversationId { get; set; }

        public DateTime DateTimeReceived { get; set; }

        public DateTime DateTimeSent { get; set; }

        /// <summary>
        /// The extended (MAPI) properties set on the message, by property tag.
        /// </summary>
        public Dictionary<int, object> ExtendedProperties { get; } = new Dictionary<int, object>();

        public Flag Flag { get; set; }

        public EmailAddress From { get; set; }

        public Importance Importance { get; set; } = Importance.Normal;

        public bool IsDraft { get; set; }

        public bool IsRead { get; set; }

        /// <summary>
        /// The whole message as MIME.
        /// </summary>
        public MimeContent MimeContent { get; set; }

        /// <summary>
        /// The size in bytes.
        /// </summary>
        public int Size { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// Sets an extended property, replacing any value it had.
        /// </summary>
        public void SetExtendedProperty(ExtendedPropertyDefinition Definition, object Value)
        {
            this.ExtendedProperties[Definition.Tag] = Value;
        }

        public bool TryGetProperty(ExtendedPropertyDefinition Definition, out object Value)
        {
            return this.ExtendedProperties.TryGetValue(Definition.Tag, out Value);
        }
    }

    /// <summary>
    /// Names a MAPI property by tag and type.
    /// </summary>
    public class ExtendedPropertyDefinition
    {
        public ExtendedPropertyDefinition(int Tag, MapiPropertyType MapiType)
        {
            this.Tag = Tag;
            this.MapiType = MapiType;
        }

        public int Tag { get; }

        public MapiPropertyType MapiType { get; }
    }

    /// <summary>
    /// The type of a MAPI property.
    /// </summary>
    public enum MapiPropertyType
    {
        /// <summary>A 32-bit integer.</summary>
        Integer,
        String,
        /// <summary>A date and time.</summary>
        SystemTime
    }

    /// <summary>
    /// A follow-up flag.
    /// </summary>
    public class Flag
    {
        public ItemFlagStatus FlagStatus { get; set; }
    }

    /// <summary>
    /// The state of a follow-up flag.
    /// </summary>
    public enum ItemFlagStatus
    {
        NotFlagged,
        Flagged
    }

    /// <summary>
    /// The importance of an item.
    /// </summary>
    public enum Importance
    {
        Low,
        Normal,
        High
    }

    /// <summary>
    /// An item's content as MIME.
    /// </summary>
    public class MimeContent
    {
        public MimeContent()
        {
        }

        public MimeContent(string CharacterSet, byte[] Content)
        {
            this.CharacterSet = CharacterSet;
            this.Content = Content;
        }

        public string CharacterSet { get; set; }

        public byte[] Content { get; set; }
    }

    /// <summary>
    /// The body of an item: text and its type.
    /// </summary>
    public class MessageBody
    {
        /// <summary>
        /// An empty HTML body.
        /// </summary>
        public MessageBody()
        {
        }

        /// <summary>
        /// An HTML body with the given text.
        /// </summary>
        public MessageBody(string Text)
        {
            this.Text = Text;
        }

        public BodyType BodyType { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// The body's text.
        /// </summary>
        public static implicit operator string(MessageBody Body)
        {
            return Body?.Text;
        }

        /// <summary>
        /// An HTML body with the given text.
        /// </summary>
        public static implicit operator MessageBody(string Text)
        {
            return new MessageBody(Text);
        }
    }

    /// <summary>
    /// The type of a body's text.
    /// </summary>
    public enum BodyType
    {
        HTML,
        /// <summary>Plain text.</summary>
        Text
    }

    /// <summary>
    /// The ID of a conversation.
    /// </summary>
    public class ConversationId
    {
        public string UniqueId { get; set; }
    }

    /// <summary>
    /// A list of strings (categories, children, ...).
    /// </summary>
    public class StringList : List<string>
    {
    }

    /// <summary>
    /// An email address with a display name.
    /// </summary>
    public class EmailAddress
    {
        public string Address { get; set; }

        /// <summary>
        /// The display name.
        /// </summary>
        public string Name { get; set; }
    }
}
