/*
 * Builds the iCalendar text of events through VCard's Line and Escape helpers, so empty properties
 * are dropped and text values are escaped as in vCards. Enum values are written by their names,
 * with underscores turned into hyphens where the iCalendar keyword needs them. ToCalendar then
 * wraps the VEVENT strings in a VCALENDAR block with its version and producer lines.
 */
using System.Collections.Generic;
using System.Text;
using PrinoVex.Web.FileSystem.Documents.VCards;

namespace PrinoVex.Web.FileSystem.Documents.ICalendar
{
    public enum Transparency
    {
        OPAQUE,
        TRANSPARENT,
    }

    public enum EventStatus
    {
        CONFIRMED,
        CANCELLED,
        TENTATIVE,
        NEEDS_ACTION,
    }

    public enum Visibility
    {
        PUBLIC,
        PRIVATE,
        CONFIDENTIAL,
    }

    public class Organizer
    {
        public string CN { get; set; }
        public string MailTo { get; set; }
    }

    public class EventAttendees
    {
        public string CN { get; set; }
        public string MailTo { get; set; }
        public EventStatus PartStatus { get; set; }
        public string Role { get; set; }
    }

    /// <summary>
    /// An event as an iCalendar VEVENT; dates are iCalendar text (yyyyMMdd or yyyyMMddTHHmmssZ).
    /// ToString gives the VEVENT, ToCalendar the text of an .ics file holding events.
    /// </summary>
    public class CalendarEvent
    {
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public string UID { get; set; }
        public string Sequence { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string CreatedDateTime { get; set; }
        public string LastModified { get; set; }
        public string DateStamp { get; set; }
        public Organizer Organizer { get; set; }
        public List<EventAttendees> Attendees { get; set; }
        public Transparency Transp { get; set; }
        public EventStatus Status { get; set; }
        public Visibility Visibility { get; set; }

        public override string ToString()
        {
            StringBuilder Text = new StringBuilder();
            Text.Append("BEGIN:VEVENT\r\n");
            VCard.Line(Text, "UID", UID);
            VCard.Line(Text, "SEQUENCE", Sequence);
            // Date values are passed unescaped because they hold only digits and the letters T and
            // Z, so Escape would not change them.
            VCard.Line(Text, "DTSTAMP", DateStamp, false);
            // Only an eight-character value in the yyyyMMdd form gets the VALUE=DATE parameter;
            // the sixteen-character yyyyMMddTHHmmssZ form gets a plain DTSTART.
            VCard.Line(Text, StartDate?.Length == 8 ? "DTSTART;VALUE=DATE" : "DTSTART", StartDate, false);
            VCard.Line(Text, EndDate?.Length == 8 ? "DTEND;VALUE=DATE" : "DTEND", EndDate, false);
            VCard.Line(Text, "CREATED", CreatedDateTime, false);
            VCard.Line(Text, "LAST-MODIFIED", LastModified, false);
            VCard.Line(Text, "SUMMARY", Summary);
            VCard.Line(Text, "LOCATION", Location);
            VCard.Line(Text, "DESCRIPTION", Description);
            if (Organizer != null)
            {
                // The common name is put in double quotes as a parameter rather than passed
                // through Escape, and the mailto value is left unescaped.
                VCard.Line(Text, "ORGANIZER" + (Organizer.CN != null ? ";CN=\"" + Organizer.CN + "\"" : ""), "mailto:" + Organizer.MailTo, false);
            }
            // A null Attendees list writes no ATTENDEE lines instead of throwing.
            foreach (EventAttendees Attendee in Attendees ?? new List<EventAttendees>())
            {
                // The participation status comes from EventStatus, so NEEDS_ACTION is written as
                // PARTSTAT=NEEDS-ACTION.
                VCard.Line(Text, "ATTENDEE" + (Attendee.CN != null ? ";CN=\"" + Attendee.CN + "\"" : "") + ";ROLE=" + Attendee.Role + ";PARTSTAT=" + Attendee.PartStatus.ToString().Replace('_', '-'), "mailto:" + Attendee.MailTo, false);
            }
            // These three lines are always written, because an enum's name is never empty; a new
            // event writes TRANSP:OPAQUE, STATUS:CONFIRMED and CLASS:PUBLIC, the first member of
            // each enum.
            VCard.Line(Text, "TRANSP", Transp.ToString(), false);
            VCard.Line(Text, "STATUS", Status.ToString().Replace('_', '-'), false);
            VCard.Line(Text, "CLASS", Visibility.ToString(), false);
            Text.Append("END:VEVENT\r\n");
            return Text.ToString();
        }

        /// <summary>
        /// The text of an .ics file holding the events.
        /// </summary>
        public static string ToCalendar(IEnumerable<string> Events)
        {
            // The events are joined with no separator, so each one must already end in CRLF, as
            // ToString's output does.
            return "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//PrinoVex//Migration//EN\r\n" + string.Concat(Events) + "END:VCALENDAR\r\n";
        }
    }
}
