/*
 * Runs migrations from a Google source and a Microsoft source into a file system destination
 * through Handler. Each source is seeded through its own IUserServices, and then the written files
 * are read back. The asserted layout is target folder, destination user, category, then the source
 * folder path and the item name with .eml or .vcf; documents keep their own name. The events of
 * one calendar share one .ics named after that calendar. A second start after NewProfileJob must
 * add only the new mail, in the existing directory. AssertCompleted checks the records and
 * statuses; AssertMail compares a file with the bytes Mime builds and parses it with MimeKit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Google.Apis.Calendar.v3.Data;
using Microsoft.Graph;
using MimeKit;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.MigrationHandler;
using PrinoVex.Web.ProviderFacade;
using Xunit;
using DriveFile = Google.Apis.Drive.v3.Data.File;
using EmailMessage = Microsoft.Exchange.WebServices.Data.EmailMessage;
using EMail = Google.GData.Extensions.EMail;
using GoogleContact = Google.Contacts.Contact;
using GoogleEvent = Google.Apis.Calendar.v3.Data.Event;
using GoogleName = Google.GData.Extensions.Name;
using GraphContact = Microsoft.Graph.Contact;
using GraphEvent = Microsoft.Graph.Event;
using Label = Google.Apis.Gmail.v1.Data.Label;
using Message = Google.Apis.Gmail.v1.Data.Message;
using User = PrinoVex.Web.DataProvider.Model.Migration.User;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// Migrations to a file system destination, through Handler; the written files are read back.
    /// </summary>
    public class FileSystemTests : IDisposable
    {
        private const string Ann = "ann@source.example";
        private const string AnnDestination = "ann@destination.example";

        private readonly MigrationSetup Setup = new MigrationSetup();

        public void Dispose()
        {
            Setup.Dispose();
        }

        [Fact]
        public void StartMigratesGoogleToFileSystem()
        {
            // The tenant folder holds the fake source data; Facade builds a GoogleFacade over it.
            GoogleFacade Source = MigrationSetup.Facade<GoogleFacade>(Setup.Tenant("source", Ann));
            IUserServices Seed = Source.GetUserService(Ann);
            // A user label; the ItemID it returns is then used as the Report message's label,
            // which becomes the Work directory.
            string Work = Seed.WriteEmailFolder(new FolderItem(Ann, new Label { Name = "Work", Type = "user" })).ItemID;
            // InternalDate is in milliseconds; Hello carries only the system label INBOX, which
            // ends up as the directory name.
            Seed.Write(new EmailItem(Ann, new Message { Raw = Convert.ToBase64String(Mime("Hello")), LabelIds = new List<string> { "INBOX" }, InternalDate = 1577869200000 }));
            Seed.Write(new EmailItem(Ann, new Message { Raw = Convert.ToBase64String(Mime("Report")), LabelIds = new List<string> { Work }, InternalDate = 1577955600000 }));
            string Docs = Seed.WriteDocumentFolder(new FolderItem(Ann, new DriveFile { Name = "Docs" })).ItemID;
            // Parents nests Deep under Docs, and notes.txt under Deep, so the file must land in
            // Docs/Deep.
            string Deep = Seed.WriteDocumentFolder(new FolderItem(Ann, new DriveFile { Name = "Deep", Parents = new List<string> { Docs } })).ItemID;
            DocumentItem Notes = Seed.Write(new DocumentItem(Ann, new DriveFile { Name = "notes.txt", Parents = new List<string> { Deep } }) { MimeType = "text/plain" });
            // The five bytes of "notes", written as one final chunk; both constructor arguments
            // equal that length.
            ChunkData Chunk = new ChunkData(5, 5) { FileData = Encoding.UTF8.GetBytes("notes"), IsEOF = true };
            Seed.WriteDocumentChunk(Notes, ref Chunk);
            // The contact gets no folder; it must be written under "System Group: My Contacts".
            GoogleContact Bob = new GoogleContact { Name = new GoogleName { GivenName = "Bob", FamilyName = "Lee", FullName = "Bob Lee" } };
            Bob.Emails.Add(new EMail { Address = "bob@example.com" });
            Seed.Write(new ContactItem(Ann, Bob));
            // ParentItemID is Ann's address, used as the calendar ID; the event must land in
            // Calendar/Ann/Ann.ics.
            Seed.Write(new CalendarItem(Ann, new GoogleEvent
            {
                Summary = "Review",
                ICalUID = "review-1",
                Organizer = new GoogleEvent.OrganizerData { Email = Ann },
                Start = new EventDateTime { DateTime = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc) },
                End = new EventDateTime { DateTime = new DateTime(2024, 3, 1, 11, 0, 0, DateTimeKind.Utc) }
            }) { ParentItemID = Ann });
            User User = Setup.AddUser(Ann, AnnDestination);
            string Target = Path.Combine(Setup.Folder, "files");

            Setup.Start(Setup.Handler(Source, MigrationSetup.Facade<FileSystemFacade>(Target)));

            // Five items: two mails, one document, one contact and one event.
            AssertCompleted(User, 5);
            string Home = Path.Combine(Target, AnnDestination);
            AssertMail(Path.Combine(Home, "Email", "INBOX", "Hello.eml"), "Hello");
            AssertMail(Path.Combine(Home, "Email", "Work", "Report.eml"), "Report");
            Assert.Equal("notes", System.IO.File.ReadAllText(Path.Combine(Home, "Document", "Docs", "Deep", "notes.txt")));
            string Card = System.IO.File.ReadAllText(Path.Combine(Home, "Contact", "System Group: My Contacts", "Bob Lee.vcf"));
            Assert.Contains("FN:Bob Lee\r\nN:Lee;Bob;;;\r\n", Card);
            Assert.Contains("EMAIL:bob@example.com\r\n", Card);
            string Calendar = System.IO.File.ReadAllText(Path.Combine(Home, "Calendar", Ann, Ann + ".ics"));
            Assert.Contains("SUMMARY:Review\r\n", Calendar);
            Assert.Contains("DTSTART:20240301T100000Z\r\nDTEND:20240301T110000Z\r\n", Calendar);
            // The organizer has no display name, so no CN parameter is expected.
            Assert.Contains("ORGANIZER:mailto:" + Ann + "\r\n", Calendar);
        }

        [Fact]
        public void StartMigratesMicrosoftToFileSystem()
        {
            MicrosoftFacade Source = MigrationSetup.Facade<MicrosoftFacade>(Setup.Tenant("source", Ann));
            IUserServices Seed = Source.GetUserService(Ann);
            FolderItem Inbox = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Inbox", ParentItemID = "ROOT" });
            FolderItem Projects = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Projects", ParentItemID = Inbox.ItemID });
            Seed.Write(Mail("Hello", Inbox.ItemID, 1));
            Seed.Write(Mail("Report", Projects.ItemID, 2));
            // A second mail with the same subject, "Hello", in the same folder; it must be written
            // as "Hello (2).eml" instead of replacing the first.
            Seed.Write(Mail("Hello", Inbox.ItemID, 3));
            // A mail with no subject; its file must be named after its source item ID.
            string Untitled = Seed.Write(Mail(null, Inbox.ItemID, 4)).ItemID;
            FolderItem Reports = Seed.WriteDocumentFolder(new FolderItem(Ann, new DriveItem()) { ItemName = "Reports", ParentItemID = "ROOT" });
            DocumentItem Figures = Seed.Write(new DocumentItem(Ann, new DriveItem { File = new Microsoft.Graph.File { MimeType = "text/plain" } }) { ItemName = "figures.txt", ParentItemID = Reports.ItemID });
            // The seven bytes of "figures" as one final chunk; EndOffset 6 is the index of the
            // last byte.
            ChunkData Chunk = new ChunkData(7, 7) { FileData = Encoding.UTF8.GetBytes("figures"), EndOffset = 6, IsEOF = true };
            Seed.WriteDocumentChunk(Figures, ref Chunk);
            FolderItem Friends = Seed.WriteContactFolder(new FolderItem(Ann, new ContactFolder()) { ItemName = "Friends", ParentItemID = "ROOT" });
            GraphContact Bob = new GraphContact { GivenName = "Bob", Surname = "Lee", DisplayName = "Bob Lee", EmailAddresses = new List<EmailAddress> { new EmailAddress { Address = "bob@example.com" } } };
            Seed.Write(new ContactItem(Ann, Bob) { ParentItemID = Friends.ItemID });
            // Eve sits at the source's top and carries the photo bytes 1, 2 and 3, which encode in
            // base64 as AQID.
            Seed.Write(new ContactItem(Ann, new GraphContact { GivenName = "Eve", DisplayName = "Eve" }) { ParentItemID = "ROOT", Photobytes = new byte[] { 1, 2, 3 } });
            FolderItem Calendar = Seed.WriteCalendarFolder(new FolderItem(Ann, new Microsoft.Graph.Calendar()) { ItemName = "Calendar", ParentItemID = "ROOT", FolderType = FolderType.Calendar });
            // 10:00 in Europe/Berlin on 1 March 2024 is UTC+1, so the file must hold DTSTART
            // 09:00Z and DTEND 10:00Z.
            Seed.Write(new CalendarItem(Ann, new GraphEvent
            {
                Subject = "Review",
                Start = new DateTimeTimeZone { DateTime = "2024-03-01T10:00:00", TimeZone = "Europe/Berlin" },
                End = new DateTimeTimeZone { DateTime = "2024-03-01T11:00:00", TimeZone = "Europe/Berlin" },
                Organizer = new Recipient { EmailAddress = new EmailAddress { Name = "Ann", Address = Ann } },
                Attendees = new List<Attendee> { new Attendee { EmailAddress = new EmailAddress { Address = "bob@example.com" } } }
            }) { ParentItemID = Calendar.ItemID });
            // Standup sits at the source's top, so it must go to the Calendar.ics at the top of
            // the category; Retro shares Calendar.ics with Review.
            Seed.Write(new CalendarItem(Ann, new GraphEvent { Subject = "Standup", Start = new DateTimeTimeZone { DateTime = "2024-03-03T10:00:00", TimeZone = "UTC" }, End = new DateTimeTimeZone { DateTime = "2024-03-03T10:15:00", TimeZone = "UTC" } }) { ParentItemID = "ROOT" });
            Seed.Write(new CalendarItem(Ann, new GraphEvent { Subject = "Retro", Start = new DateTimeTimeZone { DateTime = "2024-03-02T10:00:00", TimeZone = "UTC" }, End = new DateTimeTimeZone { DateTime = "2024-03-02T11:00:00", TimeZone = "UTC" } }) { ParentItemID = Calendar.ItemID });
            User User = Setup.AddUser(Ann, AnnDestination);
            string Target = Path.Combine(Setup.Folder, "files");

            Handler Handler = Setup.Handler(Source, MigrationSetup.Facade<FileSystemFacade>(Target));
            Setup.Start(Handler);

            // Ten items: four mails, one document, two contacts and three events.
            AssertCompleted(User, 10);
            string Home = Path.Combine(Target, AnnDestination);
            AssertMail(Path.Combine(Home, "Email", "Inbox", "Hello.eml"), "Hello");
            AssertMail(Path.Combine(Home, "Email", "Inbox", "Hello (2).eml"), "Hello");
            AssertMail(Path.Combine(Home, "Email", "Inbox", "Projects", "Report.eml"), "Report");
            Assert.Equal("figures", System.IO.File.ReadAllText(Path.Combine(Home, "Document", "Reports", "figures.txt")));
            string Card = System.IO.File.ReadAllText(Path.Combine(Home, "Contact", "Friends", "Bob Lee.vcf"));
            Assert.Contains("FN:Bob Lee\r\nN:Lee;Bob;;;\r\n", Card);
            Assert.Contains("EMAIL:bob@example.com\r\n", Card);
            string Events = System.IO.File.ReadAllText(Path.Combine(Home, "Calendar", "Calendar", "Calendar.ics"));
            Assert.Contains("SUMMARY:Review\r\n", Events);
            Assert.Contains("DTSTART:20240301T090000Z\r\nDTEND:20240301T100000Z\r\n", Events);
            Assert.Contains("ORGANIZER;CN=\"Ann\":mailto:" + Ann + "\r\n", Events);
            Assert.Contains("mailto:bob@example.com\r\n", Events);
            Assert.Contains("SUMMARY:Retro\r\n", Events);
            // The source's top (the default contact folder and calendar) is the category's top.
            Assert.Contains("PHOTO:data:image/jpeg;base64,AQID\r\n", System.IO.File.ReadAllText(Path.Combine(Home, "Contact", "Eve.vcf")));
            Assert.Contains("SUMMARY:Standup\r\n", System.IO.File.ReadAllText(Path.Combine(Home, "Calendar", "Calendar.ics")));
            Assert.StartsWith("From: ann@source.example\r\n", System.IO.File.ReadAllText(Path.Combine(Home, "Email", "Inbox", Untitled + ".eml")));
            UserMetaData Written = Handler.GetDestinationUserMetaData(new UserItem(AnnDestination, null));
            // The destination metadata is read back through the same Handler; DocumentSize 7 is
            // the byte length of "figures".
            Assert.Equal((4, 1, 2, 2), (Written.EmailCount, Written.DocumentCount, Written.ContactCount, Written.CalendarCount));
            Assert.Equal(7, Written.DocumentSize);
        }

        [Fact]
        public void SecondStartWritesNewMailIntoTheDirectoryOfItsFolder()
        {
            MicrosoftFacade Source = MigrationSetup.Facade<MicrosoftFacade>(Setup.Tenant("source", Ann));
            IUserServices Seed = Source.GetUserService(Ann);
            FolderItem Inbox = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Inbox", ParentItemID = "ROOT" });
            FolderItem Projects = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Projects", ParentItemID = Inbox.ItemID });
            Seed.Write(Mail("Hello", Projects.ItemID, 1));
            User User = Setup.AddUser(Ann, AnnDestination);
            string Target = Path.Combine(Setup.Folder, "files");
            // The same Handler serves both starts, so what the second start does can rest on what
            // the first one wrote.
            Handler Handler = Setup.Handler(Source, MigrationSetup.Facade<FileSystemFacade>(Target));
            Setup.Start(Handler);

            Seed.Write(Mail("Report", Projects.ItemID, 2));
            // A new profile job lets the second start run; Report is the only mail added since the
            // first run.
            Setup.NewProfileJob();
            Setup.Start(Handler);

            AssertMail(Path.Combine(Target, AnnDestination, "Email", "Inbox", "Projects", "Report.eml"), "Report");
            // The Email directory must still hold Inbox alone, so the second start must reuse
            // Inbox/Projects and create no other folder.
            Assert.Equal(new[] { "Inbox" }, System.IO.Directory.GetDirectories(Path.Combine(Target, AnnDestination, "Email")).Select(Path.GetFileName));
            // Exactly two records, both Success: Hello from the first start and Report from the
            // second, so Hello is not processed again.
            Assert.Equal(new[] { MigrationStatus.Success, MigrationStatus.Success }, Setup.ProcessedItems(User).Select(Item => Item.Status));
        }

        /// <summary>
        /// Single also requires that exactly one user job exists.
        /// </summary>
        private void AssertCompleted(User User, int ItemCount)
        {
            List<ProcessedItem> Items = Setup.ProcessedItems(User);
            Assert.Equal(ItemCount, Items.Count);
            Assert.All(Items, Item => Assert.Equal(MigrationStatus.Success, Item.Status));
            Assert.Equal(MigrationStatus.Completed, Setup.ReadUser(User).OverallStatus);
            Assert.Equal(MigrationStatus.Completed, Setup.Repository.MasterMigrationRepo.UserJobRepo.GetAll().Single().OverallStatus);
        }

        /// <summary>
        /// First an exact text match with what Mime builds, then a MimeKit parse for the subject
        /// and the body with its trailing CRLF trimmed.
        /// </summary>
        private static void AssertMail(string FilePath, string Subject)
        {
            Assert.Equal(Encoding.UTF8.GetString(Mime(Subject)), System.IO.File.ReadAllText(FilePath));
            MimeMessage Message = MimeMessage.Load(FilePath);
            Assert.Equal((Subject, "Text of " + Subject), (Message.Subject, Message.TextBody.TrimEnd()));
        }

        private static byte[] Mime(string Subject)
        {
            // A null subject leaves out the Subject header, and the concatenation turns the null
            // into an empty string, so the body reads "Text of " and nothing more.
            return Encoding.UTF8.GetBytes("From: ann@source.example\r\nTo: bob@example.com\r\n" + (Subject == null ? "" : "Subject: " + Subject + "\r\n") + "\r\nText of " + Subject + "\r\n");
        }

        /// <summary>
        /// Day is the day of January 2024, at 09:00 UTC; for example 3 gives 3 January, so every
        /// mail gets its own receive time.
        /// </summary>
        private static EmailItem Mail(string Subject, string ParentID, int Day)
        {
            EmailMessage Message = new EmailMessage(null)
            {
                MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("utf-8", Mime(Subject)),
                DateTimeReceived = new DateTime(2024, 1, Day, 9, 0, 0, DateTimeKind.Utc)
            };
            return new EmailItem(Ann, Message) { ParentItemID = ParentID };
        }
    }
}
