/*
 * Runs whole migrations through MigrationSetup's Handler between file-backed Microsoft and Google
 * tenant folders, in three directions. Each test seeds the source tenant through a facade's
 * IUserServices, or by writing message records to disk, adds one user and starts the handler. It
 * then reads the destination tenant back through the same kind of services. Its asserts cover
 * folder trees, mail, files, contacts and calendar events. The private helpers build MIME text and
 * Graph, EWS and Gmail items, write files in one chunk, and read them back in 1 MiB chunks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1.Data;
using Google.GData.Extensions;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.ProviderFacade;
using Xunit;
using Attendee = Microsoft.Graph.Attendee;
using Contact = Microsoft.Graph.Contact;
using DriveFile = Google.Apis.Drive.v3.Data.File;
using Event = Microsoft.Graph.Event;
using FileAttachment = Microsoft.Graph.FileAttachment;
using GoogleContact = Google.Contacts.Contact;
using GoogleEvent = Google.Apis.Calendar.v3.Data.Event;
using GoogleGroup = Google.Contacts.Group;
using GroupMembership = Google.GData.Contacts.GroupMembership;
using Importance = Microsoft.Exchange.WebServices.Data.Importance;
using Message = Google.Apis.Gmail.v1.Data.Message;
using MimeContent = Microsoft.Exchange.WebServices.Data.MimeContent;
using User = PrinoVex.Web.DataProvider.Model.Migration.User;
using static PrinoVex.Web.Tests.MigrationSetup;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// Migrations to and from Microsoft 365 tenants, through Handler as the host runs them.
    /// </summary>
    public class MicrosoftTests : IDisposable
    {
        /// <summary>
        /// Source address used as the owner of every seeded item and as the user's source email;
        /// the helpers below also hard-code it.
        /// </summary>
        private const string Ann = "ann@source.example";
        /// <summary>
        /// Destination address that AddUser maps Ann to; target services are opened under this
        /// address.
        /// </summary>
        private const string AnnDestination = "ann@destination.example";

        /// <summary>
        /// A fresh setup per test instance gives each test its own temporary data folder, profile
        /// and profile job, and Dispose deletes that folder.
        /// </summary>
        private readonly MigrationSetup Setup = new MigrationSetup();

        public void Dispose()
        {
            Setup.Dispose();
        }

        [Fact]
        public void StartMigratesMicrosoftToMicrosoft()
        {
            string SourceFolder = Setup.Tenant("source", Ann);
            MicrosoftFacade Source = MigrationSetup.Facade<MicrosoftFacade>(SourceFolder);
            MicrosoftFacade Destination = MigrationSetup.Facade<MicrosoftFacade>(Setup.Tenant("destination", AnnDestination));
            IUserServices Seed = Source.GetUserService(Ann);
            FolderItem Inbox = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Inbox", ParentItemID = "ROOT" });
            FolderItem Projects = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Projects", ParentItemID = Inbox.ItemID });
            // Written as a JSON record on disk rather than through Seed; the extra ConversationId
            // of t1 matches the ThreadID that Mail gives the reply, so both mails should end in
            // one thread.
            WriteRecord(SourceFolder, "Hello", Inbox.ItemID, 1, ", \"ConversationId\": {\"UniqueId\": \"t1\"}");
            Seed.Write(Mail("Re: Hello", Projects.ItemID, "t1", 2));
            FolderItem Reports = Seed.WriteDocumentFolder(new FolderItem(Ann, new DriveItem()) { ItemName = "Reports", ParentItemID = "ROOT" });
            byte[] Small = Encoding.UTF8.GetBytes("quarterly figures");
            // 10 MiB plus 1000 bytes, so Content must read it back over eleven 1 MiB chunks, the
            // last holding 1000 bytes.
            byte[] Big = new byte[10 * 1024 * 1024 + 1000];
            // Seeded so the random payload is the same on every run.
            new Random(6).NextBytes(Big);
            WriteFile(Seed, "figures.txt", Reports.ItemID, Small);
            // ROOT as parent puts this file directly at the drive root instead of in a folder.
            WriteFile(Seed, "big.bin", "ROOT", Big);
            FolderItem Friends = Seed.WriteContactFolder(new FolderItem(Ann, new ContactFolder()) { ItemName = "Friends", ParentItemID = "ROOT" });
            // The photo bytes ride on the ContactItem rather than on the Graph contact and are
            // checked byte for byte on the target.
            Seed.Write(new ContactItem(Ann, new Contact { GivenName = "Bob", Surname = "Lee", DisplayName = "Bob Lee" }) { ParentItemID = Friends.ItemID, Photobytes = new byte[] { 1, 2, 3 } });
            // A calendar group holding one sub-calendar, so the target must keep both FolderType
            // values and the nesting.
            FolderItem Group = Seed.WriteCalendarFolder(new FolderItem(Ann, new CalendarGroup()) { ItemName = "My Calendars", ParentItemID = "ROOT", FolderType = FolderType.Calendar });
            FolderItem Calendar = Seed.WriteCalendarFolder(new FolderItem(Ann, new Calendar()) { ItemName = "Calendar", ParentItemID = Group.ItemID, FolderType = FolderType.SubCalendarFolder });
            CalendarItem Review = new CalendarItem(Ann, NewEvent("Review")) { ParentItemID = Calendar.ItemID };
            // The attachment has no owner and carries its bytes inline as ContentBytes; it is
            // expected back as an attachment of the migrated event, not as a separate item.
            Review.Attachments.Add(new DocumentItem(null, new FileAttachment { Name = "agenda.txt", ContentType = "text/plain", ContentBytes = Small }));
            Seed.Write(Review);
            User User = Setup.AddUser(Ann, AnnDestination);

            Setup.Start(Setup.Handler(Source, Destination));

            // Six items: two mails, two files, one contact and one event; folders and the event's
            // attachment are not counted.
            AssertCompleted(User, 6);
            IUserServices Target = Destination.GetUserService(AnnDestination);
            List<FolderItem> MailFolders = All(Target.ReadEmailFolders(new ProviderQuery()));
            // The order of the folder list is relied on: Inbox first, then Projects nested under
            // it.
            Assert.Equal(new[] { "Inbox", "Projects" }, MailFolders.Select(F => F.ItemName));
            Assert.Equal(MailFolders[0].ItemID, MailFolders[1].ParentItemID);
            // Sorted by received time, so the record from day 1 comes before the reply from day 2.
            List<EmailItem> Mails = All(Target.ReadEmails(Everything())).OrderBy(M => M.ItemDateTime).ToList();
            Assert.Equal(new[] { "Hello", "Re: Hello" }, Mails.Select(M => M.ItemName));
            // Each mail must sit in the target folder matching its source folder: Hello in Inbox,
            // the reply in Projects.
            Assert.Equal(MailFolders.Select(F => F.ItemID), Mails.Select(M => M.ParentItemID));
            Assert.Equal(MimeText("Hello"), Encoding.UTF8.GetString(((EmailMessage)Mails[0].Item).MimeContent.Content));
            // The received time comes from the record's Date field: day 1 at 09:00 UTC.
            Assert.Equal(new DateTime(2024, 1, 1, 9, 0, 0, DateTimeKind.Utc), Mails[0].ItemDateTime.ToUniversalTime());
            Assert.Equal(Mails[0].ThreadID, Mails[1].ThreadID);
            FolderItem TargetReports = Assert.Single(All(Target.ReadDocumentFolders(new ProviderQuery())));
            Assert.Equal(("Reports", "ROOT"), (TargetReports.ItemName, TargetReports.ParentItemID));
            List<DocumentItem> Files = All(Target.ReadDocuments(Everything())).OrderBy(D => D.ItemName, StringComparer.Ordinal).ToList();
            // Ordinal sort puts big.bin before figures.txt; the big file stays at ROOT and the
            // small one under the migrated Reports folder.
            Assert.Equal(new[] { ("big.bin", "ROOT"), ("figures.txt", TargetReports.ItemID) }, Files.Select(D => (D.ItemName, D.ParentItemID)));
            Assert.Equal(Big, Content(Target, Files[0]));
            Assert.Equal(Small, Content(Target, Files[1]));
            ContactItem Bob = Assert.Single(All(Target.ReadContact(Everything())));
            Assert.Equal(("Bob Lee", All(Target.ReadContactFolders(new ProviderQuery())).Single(F => F.ItemName == "Friends").ItemID), (Bob.ItemName, Bob.ParentItemID));
            Assert.Equal(new byte[] { 1, 2, 3 }, Bob.Photobytes);
            List<FolderItem> CalendarFolders = All(Target.ReadCalendarFolders(new ProviderQuery()));
            Assert.Equal(new[] { ("My Calendars", FolderType.Calendar), ("Calendar", FolderType.SubCalendarFolder) }, CalendarFolders.Select(F => (F.ItemName, F.FolderType)));
            // ReadCalendars lists the event, and ReadCalendar fetches it again by ID so that its
            // attachments are loaded.
            CalendarItem Event = Target.ReadCalendar(new ProviderSelect(Assert.Single(All(Target.ReadCalendars(Everything()))).ItemID));
            Assert.Equal(("Review", CalendarFolders[1].ItemID), (Event.ItemName, Event.ParentItemID));
            DocumentItem Agenda = Assert.Single(Event.Attachments);
            Assert.Equal("agenda.txt", Agenda.ItemName);
            Assert.Equal(Small, Agenda.FileData);
        }

        [Fact]
        public void StartMigratesGoogleToMicrosoft()
        {
            // Google source facade paired with a Microsoft destination that gets a size limit
            // below.
            GoogleFacade Source = MigrationSetup.Facade<GoogleFacade>(Setup.Tenant("source", Ann));
            string DestinationFolder = Setup.Tenant("destination", AnnDestination);
            // Caps destination messages at 1000 bytes; it is written before the facade is built
            // over this folder.
            System.IO.File.WriteAllText(Path.Combine(DestinationFolder, "settings.json"), "{ \"MaxMessageSize\": 1000 }");
            MicrosoftFacade Destination = MigrationSetup.Facade<MicrosoftFacade>(DestinationFolder);
            IUserServices Seed = Source.GetUserService(Ann);
            // Labels carry no parent ID; Work/Projects is a slash path, which the target is
            // expected to turn into Projects nested under Work.
            Seed.WriteEmailFolder(new FolderItem(Ann, new Label { Name = "Work", Type = "user" }));
            string Projects = Seed.WriteEmailFolder(new FolderItem(Ann, new Label { Name = "Work/Projects", Type = "user" })).ItemID;
            // The UNREAD label is expected to become IsRead false on the target; the reply has no
            // UNREAD label and so should arrive read.
            WriteGmail(Seed, MimeText("Hello"), 1, "UNREAD", "INBOX");
            WriteGmail(Seed, MimeText("Re: Hello"), 2, Projects);
            // A 2000-character body pushes this MIME text past the 1000-byte limit set above.
            string Large = MimeText("Large", new string('x', 2000));
            WriteGmail(Seed, Large, 3, "INBOX");
            string Docs = Seed.WriteDocumentFolder(new FolderItem(Ann, new DriveFile { Name = "Docs" })).ItemID;
            byte[] Small = Encoding.UTF8.GetBytes("quarterly figures");
            WriteFile(Seed, new DriveFile { Name = "figures.txt", Parents = new List<string> { Docs } }, Small);
            // This drive file has no parent and is reused below as the event's attachment, so the
            // same bytes appear both in the drive and on the event.
            DocumentItem Agenda = WriteFile(Seed, new DriveFile { Name = "agenda.txt" }, Encoding.UTF8.GetBytes("agenda"));
            string Friends = Seed.WriteContactFolder(new FolderItem(Ann, new GoogleGroup { Title = "Friends" })).ItemID;
            GoogleContact Bob = new GoogleContact { Name = new Name { GivenName = "Bob", FamilyName = "Lee", FullName = "Bob Lee" } };
            // Group membership refers to the Friends group by the ID returned when it was written.
            Bob.GroupMembership.Add(new GroupMembership { HRef = Friends });
            // Birthday with no year, as Google stores one; the target is expected to hold a full
            // date for it.
            Bob.ContactEntry.Birthday = "--03-15";
            Seed.Write(new ContactItem(Ann, Bob) { Photobytes = new byte[] { 1, 2, 3 } });
            // Yearly rule on the first Friday of March, with a +01:00 raw start in Europe/Berlin.
            GoogleEvent Meeting = new GoogleEvent
            {
                Summary = "Meeting",
                Recurrence = new List<string> { "RRULE:FREQ=YEARLY;BYMONTH=3;BYDAY=1FR" },
                Organizer = new GoogleEvent.OrganizerData { Email = Ann },
                Start = new EventDateTime { DateTime = new DateTime(2024, 3, 1, 10, 0, 0), DateTimeRaw = "2024-03-01T10:00:00+01:00", TimeZone = "Europe/Berlin" },
                End = new EventDateTime { DateTime = new DateTime(2024, 3, 1, 11, 0, 0), TimeZone = "Europe/Berlin" }
            };
            // ParentItemID set to Ann puts the event in the calendar whose ID is the owner's
            // address.
            Seed.Write(new CalendarItem(Ann, Meeting) { ParentItemID = Ann, Attachments = new List<DocumentItem> { Agenda } });
            User User = Setup.AddUser(Ann, AnnDestination);

            Setup.Start(Setup.Handler(Source, Destination));

            // Seven items: three mails, two files, one contact and one event; the oversized mail
            // still counts as a success.
            AssertCompleted(User, 7);
            // The oversized mail is expected to succeed with a note starting OverSizeMessage
            // instead of being sent as mail.
            Assert.StartsWith("OverSizeMessage", Setup.ProcessedItems(User).Single(I => I.SourceName == "Large").Note);
            IUserServices Target = Destination.GetUserService(AnnDestination);
            List<FolderItem> MailFolders = All(Target.ReadEmailFolders(new ProviderQuery()));
            FolderItem Inbox = MailFolders.Single(F => F.ItemName == "Inbox");
            FolderItem TargetProjects = MailFolders.Single(F => F.ItemName == "Projects");
            Assert.Equal(MailFolders.Single(F => F.ItemName == "Work").ItemID, TargetProjects.ParentItemID);
            // Sorted by subject; the target holds only Hello and the reply, because Large went to
            // the drive instead.
            List<EmailItem> Mails = All(Target.ReadEmails(Everything())).OrderBy(M => M.ItemName).ToList();
            Assert.Equal(new[] { ("Hello", Inbox.ItemID, false), ("Re: Hello", TargetProjects.ItemID, true) }, Mails.Select(M => (M.ItemName, M.ParentItemID, M.IsRead)));
            Assert.Equal(MimeText("Hello"), Encoding.UTF8.GetString(((EmailMessage)Mails[0].Item).MimeContent.Content));
            List<FolderItem> DriveFolders = All(Target.ReadDocumentFolders(new ProviderQuery()));
            List<DocumentItem> Files = All(Target.ReadDocuments(Everything())).OrderBy(D => D.ItemName, StringComparer.Ordinal).ToList();
            // The oversized mail appears as Large.eml in a drive folder named EmailFolder; the
            // unparented agenda goes to ROOT, and figures.txt keeps its Docs folder.
            Assert.Equal(new[] { ("Large.eml", DriveFolders.Single(F => F.ItemName == "EmailFolder").ItemID), ("agenda.txt", "ROOT"), ("figures.txt", DriveFolders.Single(F => F.ItemName == "Docs").ItemID) },
                Files.Select(D => (D.ItemName, D.ParentItemID)));
            // The .eml file holds the exact MIME text, so the message is not cut to the size
            // limit.
            Assert.Equal(Large, Encoding.UTF8.GetString(Content(Target, Files[0])));
            Assert.Equal(Small, Content(Target, Files[2]));
            ContactItem TargetBob = Assert.Single(All(Target.ReadContact(Everything())));
            Assert.Equal(("Bob", All(Target.ReadContactFolders(new ProviderQuery())).Single(F => F.ItemName == "Friends").ItemID), (((Contact)TargetBob.Item).GivenName, TargetBob.ParentItemID));
            Assert.Equal(new byte[] { 1, 2, 3 }, TargetBob.Photobytes);
            // The yearless birthday is expected back with the fixed year and day the assert names,
            // in UTC.
            Assert.Equal(new DateTimeOffset(1604, 3, 15, 0, 0, 0, TimeSpan.Zero), ((Contact)TargetBob.Item).Birthday);
            CalendarItem Event = Target.ReadCalendar(new ProviderSelect(Assert.Single(All(Target.ReadCalendars(Everything()))).ItemID));
            Assert.Equal(("Meeting", All(Target.ReadCalendarFolders(new ProviderQuery())).Single(F => F.ItemName == "Calendar").ItemID), (Event.ItemName, Event.ParentItemID));
            // The start stays at the local wall-clock time, 10:00, in the event's own zone, not
            // converted to UTC.
            Assert.Equal("2024-03-01T10:00:00", ((Event)Event.Item).Start.DateTime);
            RecurrencePattern Yearly = ((Event)Event.Item).Recurrence.Pattern;
            // BYMONTH=3;BYDAY=1FR maps to a RelativeYearly pattern with index First, month 3 and
            // Friday as the only day.
            Assert.Equal((RecurrencePatternType.RelativeYearly, WeekIndex.First, 3), (Yearly.Type, Yearly.Index, Yearly.Month));
            Assert.Equal(new[] { Microsoft.Graph.DayOfWeek.Friday }, Yearly.DaysOfWeek);
            Assert.Equal(("agenda.txt", "agenda"), (Assert.Single(Event.Attachments).ItemName, Encoding.UTF8.GetString(Event.Attachments[0].FileData)));
        }

        [Fact]
        public void StartMigratesMicrosoftToGoogle()
        {
            string SourceFolder = Setup.Tenant("source", Ann);
            MicrosoftFacade Source = MigrationSetup.Facade<MicrosoftFacade>(SourceFolder);
            // Microsoft source paired with a Google destination, where mail folders become labels.
            GoogleFacade Destination = MigrationSetup.Facade<GoogleFacade>(Setup.Tenant("destination", AnnDestination));
            IUserServices Seed = Source.GetUserService(Ann);
            FolderItem Inbox = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Inbox", ParentItemID = "ROOT" });
            // Archive is a separate root folder; its record is expected to land with an
            // ArchiveEmail label.
            FolderItem Archive = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Archive", ParentItemID = "ROOT" });
            FolderItem Projects = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Projects", ParentItemID = Inbox.ItemID });
            // Low importance is set below and is expected to add a LowPriorityEmail label on the
            // target.
            EmailItem Hello = Mail("Hello", Inbox.ItemID, null, 1);
            ((EmailMessage)Hello.Item).Importance = Importance.Low;
            Seed.Write(Hello);
            // Day 2 record in Archive, which has no ConversationId, so no thread is set for it.
            WriteRecord(SourceFolder, "Filed", Archive.ItemID, 2);
            // Marked unread below, so its Gmail copy should carry the UNREAD label.
            EmailItem Reply = Mail("Re: Hello", Projects.ItemID, null, 3);
            ((EmailMessage)Reply.Item).IsRead = false;
            Seed.Write(Reply);
            FolderItem Reports = Seed.WriteDocumentFolder(new FolderItem(Ann, new DriveItem()) { ItemName = "Reports", ParentItemID = "ROOT" });
            byte[] Small = Encoding.UTF8.GetBytes("quarterly figures");
            // A read permission granted to a guest identity; the asserts only check the file's
            // name, folder and content.
            Permission Guest = new Permission { Roles = new[] { "read" }, GrantedTo = new IdentitySet { User = new Identity { DisplayName = "Guest", AdditionalData = new Dictionary<string, object>() } } };
            WriteFile(Seed, new DocumentItem(Ann, new DriveItem { File = new Microsoft.Graph.File { MimeType = "text/plain" }, Permissions = new DriveItemPermissionsCollectionPage { Guest } }) { ItemName = "figures.txt", ParentItemID = Reports.ItemID }, Small);
            FolderItem Friends = Seed.WriteContactFolder(new FolderItem(Ann, new ContactFolder()) { ItemName = "Friends", ParentItemID = "ROOT" });
            Seed.Write(new ContactItem(Ann, new Contact { GivenName = "Bob", Surname = "Lee", DisplayName = "Bob Lee", Birthday = new DateTimeOffset(1990, 3, 7, 0, 0, 0, TimeSpan.Zero) }) { ParentItemID = Friends.ItemID });
            FolderItem Calendar = Seed.WriteCalendarFolder(new FolderItem(Ann, new Calendar()) { ItemName = "Calendar", ParentItemID = "ROOT", FolderType = FolderType.SubCalendarFolder });
            // Weekly every Friday for four occurrences; the recurrence is set on the item below
            // and must become an RRULE with COUNT=4.
            CalendarItem Review = new CalendarItem(Ann, NewEvent("Review")) { ParentItemID = Calendar.ItemID };
            ((Microsoft.Graph.Event)Review.Item).Recurrence = new PatternedRecurrence { Pattern = new RecurrencePattern { Type = RecurrencePatternType.Weekly, Interval = 1, DaysOfWeek = new[] { Microsoft.Graph.DayOfWeek.Friday } },
                Range = new RecurrenceRange { Type = RecurrenceRangeType.Numbered, NumberOfOccurrences = 4 } };
            // An all-day event recurring every 25 December, three times, which must come out as
            // date-only start and end on Google.
            Seed.Write(new CalendarItem(Ann, new Microsoft.Graph.Event
            {
                Subject = "Holiday", IsAllDay = true, OriginalStartTimeZone = "UTC", OriginalEndTimeZone = "",
                Start = new DateTimeTimeZone { DateTime = "2024-12-25T00:00:00", TimeZone = "UTC" },
                End = new DateTimeTimeZone { DateTime = "2024-12-26T00:00:00", TimeZone = "UTC" },
                Recurrence = new PatternedRecurrence { Pattern = new RecurrencePattern { Type = RecurrencePatternType.AbsoluteYearly, Interval = 1, Month = 12, DayOfMonth = 25 },
                    Range = new RecurrenceRange { Type = RecurrenceRangeType.Numbered, NumberOfOccurrences = 3 } }
            }) { ParentItemID = Calendar.ItemID });
            // Attached after Seed.Write of the holiday but before Review is written, so it is
            // stored with Review.
            Review.Attachments.Add(new DocumentItem(null, new FileAttachment { Name = "agenda.txt", ContentType = "text/plain", ContentBytes = Encoding.UTF8.GetBytes("agenda") }));
            Seed.Write(Review);
            User User = Setup.AddUser(Ann, AnnDestination);

            Setup.Start(Setup.Handler(Source, Destination));

            // Seven items: three mails, one file, one contact and two events; the event attachment
            // is not counted.
            AssertCompleted(User, 7);
            IUserServices Target = Destination.GetUserService(AnnDestination);
            List<FolderItem> Labels = All(Target.ReadEmailFolders(new ProviderQuery()));
            // Looks up a label's ID by its full path, such as INBOX/Projects for a folder nested
            // under Inbox.
            string LabelID(string Path) => Labels.Single(L => L.Path == Path).ItemID;
            List<EmailItem> Mails = All(Target.ReadEmails(Everything()));
            // The read order of the target mail is relied on here; no sort is applied.
            Assert.Equal(new[] { "Hello", "Filed", "Re: Hello" }, Mails.Select(M => M.ItemName));
            // Inbox maps to the INBOX system label, and low importance adds the LowPriorityEmail
            // label.
            Assert.Equal(new[] { "INBOX", LabelID("LowPriorityEmail") }, ((Message)Mails[0].Item).LabelIds);
            // A mail outside Inbox is expected to get CATEGORY_PERSONAL plus the label made from
            // its Archive folder.
            Assert.Equal(new[] { "CATEGORY_PERSONAL", LabelID("ArchiveEmail") }, ((Message)Mails[1].Item).LabelIds);
            // InternalDate in Unix milliseconds must match the record's day 2 at 09:00 UTC.
            Assert.Equal(new DateTimeOffset(2024, 1, 2, 9, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), ((Message)Mails[1].Item).InternalDate);
            Assert.Contains("Filed", Setup.ProcessedItems(User).Select(I => I.SourceName));
            // The folder path becomes a label, and IsRead false becomes UNREAD.
            Assert.Equal(new[] { LabelID("INBOX/Projects"), "UNREAD" }, ((Message)Mails[2].Item).LabelIds);
            List<FolderItem> DriveFolders = All(Target.ReadDocumentFolders(new ProviderQuery()));
            List<DocumentItem> Files = All(Target.ReadDocuments(Everything())).OrderBy(D => D.ItemName, StringComparer.Ordinal).ToList();
            // The event attachment is stored as a drive file in a CalendarFolder folder, beside
            // figures.txt in Reports.
            Assert.Equal(new[] { ("agenda.txt", DriveFolders.Single(F => F.ItemName == "CalendarFolder").ItemID), ("figures.txt", DriveFolders.Single(F => F.ItemName == "Reports").ItemID) },
                Files.Select(D => (D.ItemName, D.ParentItemID)));
            Assert.Equal("agenda", Encoding.UTF8.GetString(Content(Target, Files[0])));
            Assert.Equal(Small, Content(Target, Files[1]));
            ContactItem Bob = Assert.Single(All(Target.ReadContact(Everything())));
            Assert.Equal(All(Target.ReadContactFolders(new ProviderQuery())).Single(F => F.ItemName == "Friends").ItemID, Bob.ParentItemID);
            // The Graph birthday is expected as a year-month-day string on the Google contact.
            Assert.Equal("1990-03-07", ((GoogleContact)Bob.Item).ContactEntry.Birthday);
            List<CalendarItem> Events = All(Target.ReadCalendars(Everything()));
            Assert.Equal(new[] { "Review", "Holiday" }, Events.Select(E => E.ItemName));
            CalendarItem Event = Events[0];
            // On Google the event's parent is the destination address, the calendar ID used for
            // the primary calendar.
            Assert.Equal(("Review", AnnDestination), (Event.ItemName, Event.ParentItemID));
            // The event's attachment refers to the drive file uploaded for it, by the same ItemID.
            Assert.Equal(Files[0].ItemID, Assert.Single(Event.Attachments).ItemID);
            Assert.Equal("RRULE:FREQ=WEEKLY;INTERVAL=1;COUNT=4;BYDAY=FR", Assert.Single(((GoogleEvent)Event.Item).Recurrence));
            GoogleEvent Holiday = (GoogleEvent)Events[1].Item;
            // The all-day event keeps Date values with a null DateTime, and the end day is
            // exclusive, one day after the start.
            Assert.Equal(("2024-12-25", null, "2024-12-26", "RRULE:FREQ=YEARLY;BYMONTH=12;BYMONTHDAY=25;INTERVAL=1;COUNT=3"), (Holiday.Start.Date, Holiday.Start.DateTime, Holiday.End.Date, Assert.Single(Holiday.Recurrence)));
        }

        /// <summary>
        /// Checks that a run finished cleanly: exactly ItemCount processed items, each one Success,
        /// the user Completed, and every user job in the repository Completed.
        /// </summary>
        private void AssertCompleted(User User, int ItemCount)
        {
            List<ProcessedItem> Items = Setup.ProcessedItems(User);
            Assert.Equal(ItemCount, Items.Count);
            Assert.All(Items, I => Assert.Equal(MigrationStatus.Success, I.Status));
            Assert.Equal(MigrationStatus.Completed, Setup.ReadUser(User).OverallStatus);
            Assert.All(Setup.Repository.MasterMigrationRepo.UserJobRepo.GetAll(), J => Assert.Equal(MigrationStatus.Completed, J.OverallStatus));
        }

        /// <summary>
        /// Builds a minimal MIME message: From, To and Subject headers, a blank line, then the
        /// body, all with CRLF line ends.
        /// </summary>
        private static string MimeText(string Subject, string Body = "See you.")
        {
            return "From: ann@source.example\r\nTo: bob@source.example\r\nSubject: " + Subject + "\r\n\r\n" + Body + "\r\n";
        }

        /// <summary>
        /// Seeds one Gmail message under the given labels, received on the given January day at
        /// 09:00 UTC and put in thread t1.
        /// </summary>
        private static void WriteGmail(IUserServices Service, string Mime, int Day, params string[] Labels)
        {
            // Raw is base64 of the MIME bytes; InternalDate is Unix milliseconds, so Day 1 gives
            // 09:00 UTC on the first day of January.
            Message Message = new Message { Raw = Convert.ToBase64String(Encoding.UTF8.GetBytes(Mime)), LabelIds = Labels.ToList(), InternalDate = new DateTimeOffset(new DateTime(2024, 1, Day, 9, 0, 0, DateTimeKind.Utc)).ToUnixTimeMilliseconds() };
            Service.Write(new EmailItem(Ann, Message) { ThreadID = "t1" });
        }

        /// <summary>
        /// Builds an EWS mail for Ann that is already read and received on the given January day at
        /// 09:00 UTC; ThreadID may be null.
        /// </summary>
        private static EmailItem Mail(string Subject, string ParentID, string ThreadID, int Day)
        {
            EmailMessage Message = new EmailMessage(null)
            {
                MimeContent = new MimeContent("utf-8", Encoding.UTF8.GetBytes(MimeText(Subject))),
                IsRead = true,
                DateTimeReceived = new DateTime(2024, 1, Day, 9, 0, 0, DateTimeKind.Utc)
            };
            return new EmailItem(Ann, Message) { ParentItemID = ParentID, ThreadID = ThreadID };
        }

        /// <summary>
        /// A message record as the README lays one out: MIME content and IsRead, received on the record's Date.
        /// </summary>
        private static void WriteRecord(string TenantFolder, string Subject, string ParentID, int Day, string More = "")
        {
            // Records go in the owner's Messages folder inside the tenant folder, one file per day
            // named m followed by the day, so two records on one day would overwrite each other.
            string Messages = Path.Combine(TenantFolder, Ann, "Messages");
            System.IO.Directory.CreateDirectory(Messages);
            // The date is formed as 2024-01-0 followed by Day, so only days 1 to 9 make a valid
            // date; More is placed inside the Item object before its closing brace.
            System.IO.File.WriteAllText(Path.Combine(Messages, "m" + Day + ".json"), $"{{\"ParentId\": \"{ParentID}\", \"Date\": \"2024-01-0{Day}T09:00:00Z\", "
                + $"\"Item\": {{\"MimeContent\": {{\"Content\": \"{Convert.ToBase64String(Encoding.UTF8.GetBytes(MimeText(Subject)))}\"}}, \"IsRead\": true{More}}}}}");
        }

        /// <summary>
        /// A one-hour event starting at 10:00 UTC, organized by Ann, with a single attendee.
        /// </summary>
        private static Event NewEvent(string Subject)
        {
            return new Event
            {
                Subject = Subject,
                Start = new DateTimeTimeZone { DateTime = "2024-03-01T10:00:00", TimeZone = "UTC" },
                End = new DateTimeTimeZone { DateTime = "2024-03-01T11:00:00", TimeZone = "UTC" },
                OriginalStartTimeZone = "UTC",
                OriginalEndTimeZone = "UTC",
                Organizer = new Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Address = Ann } },
                Attendees = new List<Attendee> { new Attendee { EmailAddress = new Microsoft.Graph.EmailAddress { Address = "bob@source.example" } } }
            };
        }

        /// <summary>
        /// Writes a Graph drive file with text/plain MIME type under the given parent ID, which may
        /// be ROOT.
        /// </summary>
        private static void WriteFile(IUserServices Service, string Name, string ParentID, byte[] Data)
        {
            WriteFile(Service, new DocumentItem(Ann, new DriveItem { File = new Microsoft.Graph.File { MimeType = "text/plain" } }) { ItemName = Name, ParentItemID = ParentID }, Data);
        }

        /// <summary>
        /// Wraps a Google drive file as a text/plain DocumentItem and returns the written item, so
        /// callers can use its new ID.
        /// </summary>
        private static DocumentItem WriteFile(IUserServices Service, DriveFile File, byte[] Data)
        {
            return WriteFile(Service, new DocumentItem(Ann, File) { MimeType = "text/plain" }, Data);
        }

        /// <summary>
        /// Writes the item's metadata first, then uploads all of Data as one chunk against the
        /// written item, whose ID the upload needs.
        /// </summary>
        private static DocumentItem WriteFile(IUserServices Service, DocumentItem Document, byte[] Data)
        {
            DocumentItem Written = Service.Write(Document);
            // Total size and chunk size are both the full length, so a single chunk spanning
            // offsets 0 to Length-1 ends the file.
            ChunkData Chunk = new ChunkData(Data.Length, Data.Length) { FileData = Data, EndOffset = Data.Length - 1, IsEOF = true };
            Service.WriteDocumentChunk(Written, ref Chunk);
            return Written;
        }

        /// <summary>
        /// Reads a document back in 1 MiB chunks by index; the loop ends only once a read marks the
        /// document IsEOF.
        /// </summary>
        private static byte[] Content(IUserServices Service, DocumentItem Document)
        {
            List<byte> Data = new List<byte>();
            for (int Index = 0; !Document.IsEOF; Index++)
            {
                // SizeEstimate is the document's total size as the target reported it.
                ChunkData Chunk = new ChunkData(1024 * 1024, Document.SizeEstimate) { ChunkIndex = Index };
                Service.ReadDocumentChunk(Document, ref Chunk);
                Data.AddRange(Chunk.FileData);
            }
            return Data.ToArray();
        }
    }
}
