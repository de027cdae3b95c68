// Stand-in for the EWS Managed API's appointment and attachment types
// (Microsoft.Exchange.WebServices.Data): only the members this project uses.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// A calendar appointment or meeting.
    /// </summary>
    public class Appointment
    {
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        public MessageBody Body { get; set; }

        public StringList Categories { get; set; } = new StringList();

        public DateTime End { get; set; }

        public TimeZoneInfo EndTimeZone { get; set; }

        public bool HasAttachments { get; set; }

        public Importance Importance { get; set; } = Importance.Normal;

        public bool IsAllDayEvent { get; set; }

        public bool IsReminderSet { get; set; }

        public bool? IsResponseRequested { get; set; }

        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get; set; }

        /// <summary>
        /// The location as text.
        /// </summary>
        public string Location { get; set; }

        public AttendeeCollection OptionalAttendees { get; } = new AttendeeCollection();

        public EmailAddress Organizer { get; set; }

        /// <summary>
        /// The recurrence of a recurring appointment, else null.
        /// </summary>
        public Recurrence Recurrence { get; set; }

        public int ReminderMinutesBeforeStart { get; set; }

        public AttendeeCollection RequiredAttendees { get; } = new AttendeeCollection();

        public Sensitivity Sensitivity { get; set; }

        public DateTime Start { get; set; }

        public TimeZoneInfo StartTimeZone { get; set; }

        public string Subject { get; set; }
    }

    /// <summary>
    /// An attendee of a meeting.
    /// </summary>
    public class Attendee : EmailAddress
    {
    }

    /// <summary>
    /// The attendees of a meeting.
    /// </summary>
    public class AttendeeCollection : List<Attendee>
    {
    }

    /// <summary>
    /// The sensitivity of an item.
    /// </summary>
    public enum Sensitivity
    {
        Normal,
        Personal,
        Private,
        Confidential
    }

    /// <summary>
    /// How an appointment's time shows in free/busy.
    /// </summary>
    public enum LegacyFreeBusyStatus
    {
        Free,
        Tentative,
        Busy,
        /// <summary>Out of office.</summary>
        OOF,
        WorkingElsewhere,
        NoData
    }

    /// <summary>
    /// An attachment of an item.
    /// </summary>
    public abstract class Attachment
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A file attachment.
    /// </summary>
    public class FileAttachment : Attachment
    {
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// The attachments of an item.
    /// </summary>
    public class AttachmentCollection : List<Attachment>
    {
        public FileAttachment AddFileAttachment(string Name, byte[] Content)
        {
            FileAttachment Attachment = new FileAttachment { Name = Name, Content = Content };
            this.Add(Attachment);
            return Attachment;
        }
    }
}
