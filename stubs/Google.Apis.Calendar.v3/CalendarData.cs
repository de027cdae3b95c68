// Stand-in for the Google Calendar API client library's data types (Google.Apis.Calendar.v3.Data):
// only the members this project uses.
using System;
using System.Collections.Generic;

namespace Google.Apis.Calendar.v3.Data
{
    /// <summary>
    /// An entry of a user's calendar list.
    /// </summary>
    public class CalendarListEntry
    {
        /// <summary>
        /// The background colour, "#rrggbb".
        /// </summary>
        public string BackgroundColor { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// The foreground colour, "#rrggbb".
        /// </summary>
        public string ForegroundColor { get; set; }

        public string Id { get; set; }

        public bool? Primary { get; set; }

        /// <summary>
        /// The calendar's title.
        /// </summary>
        public string Summary { get; set; }
    }

    /// <summary>
    /// A calendar event.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// The Drive files attached to the event.
        /// </summary>
        public IList<EventAttachment> Attachments { get; set; }

        public IList<EventAttendee> Attendees { get; set; }

        public DateTime? Created { get; set; }

        public string Description { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// The (exclusive) end.
        /// </summary>
        public EventDateTime End { get; set; }

        public string HangoutLink { get; set; }

        public string ICalUID { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// The location as free text.
        /// </summary>
        public string Location { get; set; }

        public OrganizerData Organizer { get; set; }

        /// <summary>
        /// The RRULE, EXRULE, RDATE and EXDATE lines of a recurring event.
        /// </summary>
        public IList<string> Recurrence { get; set; }

        public RemindersData Reminders { get; set; }

        /// <summary>
        /// The iCalendar sequence number.
        /// </summary>
        public int? Sequence { get; set; }

        /// <summary>
        /// The (inclusive) start.
        /// </summary>
        public EventDateTime Start { get; set; }

        /// <summary>
        /// "confirmed", "tentative" or "cancelled".
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// The title.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// "opaque" (busy) or "transparent" (free).
        /// </summary>
        public string Transparency { get; set; }

        public DateTime? Updated { get; set; }

        /// <summary>
        /// "default", "public", "private" or "confidential".
        /// </summary>
        public string Visibility { get; set; }

        /// <summary>
        /// The organizer of an event.
        /// </summary>
        public class OrganizerData
        {
            public string DisplayName { get; set; }

            public string Email { get; set; }

            /// <summary>
            /// Whether the organizer is the calendar's owner.
            /// </summary>
            public bool? Self { get; set; }
        }

        /// <summary>
        /// The reminders of an event.
        /// </summary>
        public class RemindersData
        {
            /// <summary>
            /// The reminders that replace the calendar's defaults.
            /// </summary>
            public IList<EventReminder> Overrides { get; set; }

            public bool? UseDefault { get; set; }
        }
    }

    /// <summary>
    /// A Drive file attached to an event.
    /// </summary>
    public class EventAttachment
    {
        public string FileId { get; set; }

        public string FileUrl { get; set; }

        public string MimeType { get; set; }

        public string Title { get; set; }
    }

    /// <summary>
    /// An attendee of an event.
    /// </summary>
    public class EventAttendee
    {
        public string DisplayName { get; set; }

        public string Email { get; set; }

        public bool? Optional { get; set; }

        public bool? Organizer { get; set; }

        /// <summary>
        /// Whether the attendee is a resource (a room, ...).
        /// </summary>
        public bool? Resource { get; set; }

        /// <summary>
        /// "needsAction", "declined", "tentative" or "accepted".
        /// </summary>
        public string ResponseStatus { get; set; }
    }

    /// <summary>
    /// The start or end of an event: a date (all-day) or a date and time.
    /// </summary>
    public class EventDateTime
    {
        /// <summary>
        /// The date of an all-day event, "yyyy-mm-dd".
        /// </summary>
        public string Date { get; set; }

        public DateTime? DateTime { get; set; }

        /// <summary>
        /// The date and time as RFC 3339 text.
        /// </summary>
        public string DateTimeRaw { get; set; }

        /// <summary>
        /// The IANA time zone name.
        /// </summary>
        public string TimeZone { get; set; }
    }

    /// <summary>
    /// A reminder of an event.
    /// </summary>
    public class EventReminder
    {
        /// <summary>
        /// "email" or "popup".
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// Minutes before the start.
        /// </summary>
        public int? Minutes { get; set; }
    }
}
