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
        /// <summary>
        /// The attachments.
        /// </summary>
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        /// <summary>
        /// The body.
        /// </summary>
        public MessageBody Body { get; set; }

        /// <summary>
        /// The categories.
        /// </summary>
        public StringList Categories { get; set; } = new StringList();

        /// <summary>
        /// The end.
        /// </summary>
        public DateTime End { get; set; }

        /// <summary>
        /// The time zone of the end.
        /// </summary>
        public TimeZoneInfo EndTimeZone { get; set; }

        /// <summary>
        /// Whether the appointment has attachments.
        /// </summary>
        public bool HasAttachments { get; set; }

        /// <summary>
        /// The importance.
        /// </summary>
        public Importance Importance { get; set; } = Importance.Normal;

        /// <summary>
        /// Whether it lasts whole days.
        /// </summary>
        public bool IsAllDayEvent { get; set; }

        /// <summary>
        /// Whether a reminder is set.
        /// </summary>
        public bool IsReminderSet { get; set; }

        /// <summary>
        /// Whether responses are requested.
        /// </summary>
        public bool? IsResponseRequested { get; set; }

        /// <summary>
        /// How the time shows in free/busy.
        /// </summary>
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get; set; }

        /// <summary>
        /// The location as text.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// The optional attendees.
        /// </summary>
        public AttendeeCollection OptionalAttendees { get; } = new AttendeeCollection();

        /// <summary>
        /// The organizer.
        /// </summary>
        public EmailAddress Organizer { get; set; }

        /// <summary>
        /// The recurrence of a recurring appointment, else null.
        /// </summary>
        public Recurrence Recurrence { get; set; }

        /// <summary>
        /// Minutes before the start when the reminder goes off.
        /// </summary>
        public int ReminderMinutesBeforeStart { get; set; }

        /// <summary>
        /// The required attendees.
        /// </summary>
        public AttendeeCollection RequiredAttendees { get; } = new AttendeeCollection();

        /// <summary>
        /// The sensitivity.
        /// </summary>
        public Sensitivity Sensitivity { get; set; }

        /// <summary>
        /// The start.
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// The time zone of the start.
        /// </summary>
        public TimeZoneInfo StartTimeZone { get; set; }

        /// <summary>
        /// The subject.
        /// </summary>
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
        /// <summary>Normal.</summary>
        Normal,
        /// <summary>Personal.</summary>
        Personal,
        /// <summary>Private.</summary>
        Private,
        /// <summary>Confidential.</summary>
        Confidential
    }

    /// <summary>
    /// How an appointment's time shows in free/busy.
    /// </summary>
    public enum LegacyFreeBusyStatus
    {
        /// <summary>Free.</summary>
        Free,
        /// <summary>Tentative.</summary>
        Tentative,
        /// <summary>Busy.</summary>
        Busy,
        /// <summary>Out of office.</summary>
        OOF,
        /// <summary>Working elsewhere.</summary>
        WorkingElsewhere,
        /// <summary>No data.</summary>
        NoData
    }

    /// <summary>
    /// An attachment of an item.
    /// </summary>
    public abstract class Attachment
    {
        /// <summary>
        /// The attachment's name.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// A file attachment.
    /// </summary>
    public class FileAttachment : Attachment
    {
        /// <summary>
        /// The file's bytes.
        /// </summary>
        public byte[] Content { get; set; }
    }

    /// <summary>
    /// The attachments of an item.
    /// </summary>
    public class AttachmentCollection : List<Attachment>
    {
        /// <summary>
        /// Adds a file attachment with the given name and bytes.
        /// </summary>
        public FileAttachment AddFileAttachment(string Name, byte[] Content)
        {
            FileAttachment Attachment = new FileAttachment { Name = Name, Content = Content };
            this.Add(Attachment);
            return Attachment;
        }
    }
}
