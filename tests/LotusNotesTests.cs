/*
 * Builds a Notes tenant on disk through TenantStore, migrates it into a Microsoft tenant folder
 * and reads the result back through the Microsoft facade. Mail, calendar and contact folders and
 * documents are written with Notes items given as name and value pairs. MIME content and file
 * attachments are stored as separate pieces. The test checks the processed-item and job records
 * first, then folders, mail flags, bodies and attachments, event fields and recurrence, and
 * contact fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Domino;
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.ProviderFacade;
using Tenant;
using Xunit;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// Lotus Notes to Microsoft 365, from a Notes tenant the test writes.
    /// </summary>
    public class LotusNotesTests : IDisposable
    {
        private const string Source = "ann@notes.example";
        private const string Destination = "ann@microsoft.example";
        /// <summary>
        /// Every document is stamped with this UTC time, and the event start assertion expects the
        /// same clock time.
        /// </summary>
        private static readonly DateTime Date = new DateTime(2024, 3, 1, 9, 0, 0, DateTimeKind.Utc);
        private readonly MigrationSetup Setup = new MigrationSetup();

        public void Dispose()
        {
            Setup.Dispose();
        }

        [Fact]
        public void StartMigratesMailMeetingAndPersonToMicrosoft()
        {
            string SourceTenant = Setup.Tenant("notes", Source);
            string DestinationTenant = Setup.Tenant("microsoft", Destination);
            // Maps one Notes canonical name to an SMTP address; the Hello sender and the contact's
            // MailAddress use the underscore and % form of that name and are expected to resolve
            // to the mapped address.
            File.WriteAllText(Path.Combine(Helper.GetAppDataFolderPath(), "CNValueMapping.csv"), "CN=Bob Ray/O=Acme,bob.ray@acme.example\n");
            TenantStore Store = new TenantStore(SourceTenant);
            // A folder document that has only a title; its returned ID becomes the parent of the
            // mails.
            string Inbox = Write(Store, "MailFolders", null, null, null, "$TITLE", "Inbox");
            // Dated before its parent, so only the parents-first listing puts it under Inbox.
            Store.Write(Source, "MailFolders", TenantItem.Of(Inbox, Date.AddDays(-1), new NotesDocument { Items = { ["$TITLE"] = new object[] { "Projects" } } }));
            // MIME content plus one attachment; $Read 1 and Importance 1 are expected to become
            // IsRead and high importance.
            Write(Store, "Mail", Inbox, "Subject: Report\r\n\r\nFigures attached.\r\n", new[] { "report.txt", "quarterly figures" },
                "Subject", "Report", "From", "Ann Lee/Acme", "$Read", "1", "PostedDate", Date, "Importance", "1");
            // This mail has no MIME content, so its Body item is expected to become the message
            // body.
            Write(Store, "Mail", Inbox, null, null, "Subject", "Memo", "Body", "Call me.", "PostedDate", Date);
            Write(Store, "Mail", Inbox, "Subject: Hello\r\n\r\nHi Bob.\r\n", null,
                "Subject", "Hello", "From", "Bob_Ray/Acme%AcmeMail", "SendTo", "Ann Lee/Acme", "PostedDate", Date);
            string Calendar = Write(Store, "CalendarFolders", null, null, null, "$TITLE", "Calendar");
            // OrgConfidential, Alarms and RequiredAttendees are expected to become Private
            // sensitivity, a reminder and an attendee at the destination address.
            Write(Store, "Calendar", Calendar, null, new[] { "agenda.txt", "1. budget" },
                "Subject", "Planning", "STARTDATETIME", Date, "EndDateTime", Date.AddHours(1), "Location", "Room 1",
                "OrgConfidential", "1", "Alarms", 1, "RequiredAttendees", Source);
            // An object[] value stays multi-valued, and the two RepeatDates, two months apart,
            // bound the series.
            Write(Store, "Calendar", Calendar, null, null, "Subject", "Review", "STARTDATETIME", Date, "EndDateTime", Date.AddHours(1),
                "Repeats", "1", "RepeatUnit", "MD", "RepeatHow", "U", "RepeatDates", new object[] { Date, Date.AddMonths(2) });
            string Contacts = Write(Store, "ContactFolders", null, null, null, "$TITLE", "Contacts");
            // FullName has no field of its own and is expected to land in the contact's notes.
            Write(Store, "Contacts", Contacts, null, null, "FirstName", "Bob", "LastName", "Ray", "MailAddress", "Bob_Ray/Acme%AcmeMail", "FullName", "Bob Ray");
            User User = Setup.AddUser(Source, Destination);

            Setup.Start(Setup.Handler(MigrationSetup.Facade<LotusNotesFacade>(SourceTenant), MigrationSetup.Facade<MicrosoftFacade>(DestinationTenant)));

            List<ProcessedItem> Processed = Setup.ProcessedItems(User);
            // Six items: three mails, two events and one contact; folders make none.
            Assert.Equal(6, Processed.Count);
            Assert.All(Processed, P => Assert.Equal(MigrationStatus.Success, P.Status));
            Assert.Equal(MigrationStatus.Completed, Setup.ReadUser(User).OverallStatus);
            Assert.All(Setup.Repository.MasterMigrationRepo.UserJobRepo.GetAll(), J => Assert.Equal(MigrationStatus.Completed, J.OverallStatus));

            IUserServices Microsoft = MigrationSetup.Facade<MicrosoftFacade>(DestinationTenant).GetUserService(Destination);
            // All dates, so no item is filtered out by time.
            ProviderQuery All = new ProviderQuery { From = DateTime.MinValue, To = DateTime.MaxValue };
            List<FolderItem> MailFolders = Microsoft.ReadEmailFolders(All).GetPageData();
            string MailFolder = Assert.Single(MailFolders, F => F.ItemName == "Inbox").ItemID;
            // Projects is nested under Inbox even though it is dated a day earlier.
            Assert.Equal(MailFolder, Assert.Single(MailFolders, F => F.ItemName == "Projects").ParentItemID);
            Dictionary<string, EmailMessage> Mail = Microsoft.ReadEmails(All).GetPageData().ToDictionary(M => M.ItemName, M => (EmailMessage)M.Item);
            Assert.Equal(new[] { "Hello", "Memo", "Report" }, Mail.Keys.OrderBy(K => K));
            Assert.All(Microsoft.ReadEmails(All).GetPageData(), M => Assert.Equal(MailFolder, M.ParentItemID));
            Assert.True(Mail["Report"].IsRead);
            Assert.Equal(Importance.High, Mail["Report"].Importance);
            // The cast takes the body's text.
            Assert.Equal("Call me.", (string)Mail["Memo"].Body);
            FileAttachment Report = Assert.IsType<FileAttachment>(Assert.Single(Mail["Report"].Attachments));
            Assert.Equal("report.txt", Report.Name);
            Assert.Equal("quarterly figures", Encoding.UTF8.GetString(Report.Content));
            // The sender in underscore and % form resolves through the CSV mapping.
            Assert.Equal("bob.ray@acme.example", Mail["Hello"].From.Address);
            Assert.Contains("Hi Bob.", Encoding.UTF8.GetString(Mail["Hello"].MimeContent.Content));

            List<CalendarItem> Events = Microsoft.ReadCalendars(All).GetPageData();
            // Re-read by ID; its Attachments supply the agenda checked below.
            CalendarItem Meeting = Microsoft.ReadCalendar(new ProviderSelect(Assert.Single(Events, E => E.ItemName == "Planning").ItemID));
            Microsoft.Graph.Event Planning = (Microsoft.Graph.Event)Meeting.Item;
            Assert.Equal("Planning", Planning.Subject);
            // Start, sensitivity and reminder flag are checked as one string: the UTC clock time
            // unchanged, Private and True.
            Assert.Equal("2024-03-01T09:00:00 Private True", $"{Planning.Start.DateTime} {Planning.Sensitivity} {Planning.IsReminderOn}");
            Assert.Contains(Planning.Attendees, A => A.EmailAddress.Address == Destination);
            Microsoft.Graph.PatternedRecurrence Review = ((Microsoft.Graph.Event)Assert.Single(Events, E => E.ItemName == "Review").Item).Recurrence;
            // Absolute monthly, with an end date equal to the last RepeatDates value, two months
            // after Date.
            Assert.Equal("AbsoluteMonthly EndDate 2024-05-01", $"{Review.Pattern.Type} {Review.Range.Type} {Review.Range.EndDate}");
            Microsoft.Graph.FileAttachment Agenda = Assert.IsType<Microsoft.Graph.FileAttachment>(Assert.Single(Meeting.Attachments).Item);
            Assert.Equal("agenda.txt", Agenda.Name);
            Assert.Equal("1. budget", Encoding.UTF8.GetString(Agenda.ContentBytes));

            Microsoft.Graph.Contact Person = (Microsoft.Graph.Contact)Assert.Single(Microsoft.ReadContact(All).GetPageData()).Item;
            Assert.Equal(new[] { "Bob", "Ray" }, new[] { Person.GivenName, Person.Surname });
            Assert.Equal("bob.ray@acme.example", Person.EmailAddresses.First().Address);
            Assert.Contains("FullName = Bob Ray", Person.PersonalNotes);
        }

        /// <summary>
        /// Stores a Notes document with the items named and valued in turn, its content and an
        /// attachment (name and text), and returns its ID.
        /// </summary>
        private static string Write(TenantStore Store, string Collection, string ParentId, string Content, string[] Attachment, params object[] Items)
        {
            NotesDocument Document = new NotesDocument { Created = Date, LastModified = Date };
            // Items alternate name and value, so their count must be even; an odd count reads past
            // the end.
            for (int Index = 0; Index < Items.Length; Index += 2)
            {
                // An object[] value is stored as the item's list of values; any other value
                // becomes a one-element list.
                Document.Items[(string)Items[Index]] = Items[Index + 1] as object[] ?? new[] { Items[Index + 1] };
            }
            // Written under ParentId with Date as its item date; the returned ID is what the
            // content and the attachment attach to.
            string ID = Store.Write(Source, Collection, TenantItem.Of(ParentId, Date, Document));
            if (Content != null)
            {
                // The content is appended as UTF-8 bytes to the stored document.
                Store.AppendContent(Source, Collection, ID, Encoding.UTF8.GetBytes(Content));
            }
            if (Attachment != null)
            {
                // The attachment is a document of its own in Attachments, a child of the written
                // document, with the file name in $FILE and the text as its content.
                NotesDocument File = new NotesDocument { Created = Date, LastModified = Date };
                File.Items["$FILE"] = new object[] { Attachment[0] };
                string FileID = Store.Write(Source, "Attachments", TenantItem.Of(ID, Date, File));
                Store.AppendContent(Source, "Attachments", FileID, Encoding.UTF8.GetBytes(Attachment[1]));
            }
            return ID;
        }
    }
}
