/*
 * Runs a migration handler end to end between two Google tenants that the tests build in folders.
 * The source is seeded through the same IUserServices write calls that the handler later reads
 * with. Setup.Tenant yields a tenant folder and Facade wraps it. Setup.Handler joins a source and
 * a destination facade, and Setup.Start runs a profile job. Each test then reads the destination
 * back through its own user service and checks the processed-item, user and user-job records the
 * setup stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1.Data;
using Google.Contacts;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.MigrationHandler;
using PrinoVex.Web.ProviderFacade;
using Xunit;
using DriveFile = Google.Apis.Drive.v3.Data.File;
using Event = Google.Apis.Calendar.v3.Data.Event;
using Group = Google.Contacts.Group;
using GroupMembership = Google.GData.Contacts.GroupMembership;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// The jobs of a Google to Google migration, through Handler, on tenants the tests write.
    /// </summary>
    public class GoogleTests : IDisposable
    {
        private const string Ann = "ann@source.example";
        private const string AnnDestination = "ann@destination.example";
        /// <summary>
        /// Spans all dates with room for 100 items per page; the seeded data stays far below 100 of
        /// each kind, so one GetPageData call returns everything read back.
        /// </summary>
        private static readonly ProviderQuery Everything = new ProviderQuery { From = DateTime.MinValue, To = DateTime.MaxValue, PageSize = 100 };

        private readonly MigrationSetup Setup = new MigrationSetup();

        /// <summary>
        /// xUnit creates a new instance for each test and calls Dispose after it, so every test
        /// starts from its own MigrationSetup and tenant folders.
        /// </summary>
        public void Dispose()
        {
            Setup.Dispose();
        }

        [Fact]
        public void FetchSourceUsersStoresEveryPageThenRaisesAllFetch()
        {
            // 250 users make the listing span pages: with pages of 100 the source yields 100, 100
            // and then 50.
            string[] Emails = Enumerable.Range(0, 250).Select(I => "user" + I + "@source.example").ToArray();
            Handler Handler = Setup.Handler(Facade(Setup.Tenant("source", Emails)), Facade(Setup.Tenant("destination")));
            List<UserFetchEventData> Fetched = new List<UserFetchEventData>();
            Handler.OnSourceUserFecth += EventData => Fetched.Add(EventData);

            Handler.FetchSourceUsers();

            // Only the first three events carry user pages; the fourth is the closing event, whose
            // list is not checked.
            Assert.Equal(new[] { 100, 100, 50 }, Fetched.Take(3).Select(EventData => EventData.UserList.Count));
            Assert.Equal(new[] { UserFetchEventName.User_PageFetch, UserFetchEventName.User_PageFetch, UserFetchEventName.User_PageFetch, UserFetchEventName.User_AllFetch }, Fetched.Select(EventData => EventData.EventName));
            // Every source user is stored, in listing order, by its SourceEmailID.
            Assert.Equal(Emails, Setup.Repository.MasterMigrationRepo.UserRepo.GetAll().Select(User => User.SourceEmailID));
        }

        [Fact]
        public void FetchDestinationUsersRaisesTheEventsAndStoresNothing()
        {
            Handler Handler = Setup.Handler(Facade(Setup.Tenant("source")), Facade(Setup.Tenant("destination", AnnDestination, "bob@destination.example")));
            List<UserFetchEventData> Fetched = new List<UserFetchEventData>();
            Handler.OnDeatinationUserFecth += EventData => Fetched.Add(EventData);

            Handler.FetchDestinationUsers();

            // Two destination users fit in one page, so there is one page event and then the
            // closing event.
            Assert.Equal(new[] { UserFetchEventName.User_PageFetch, UserFetchEventName.User_AllFetch }, Fetched.Select(EventData => EventData.EventName));
            Assert.Equal(new[] { AnnDestination, "bob@destination.example" }, Fetched[0].UserList.Select(User => User.SourceEmailID));
            // Listing destination users only feeds the event; no user row is written for them.
            Assert.Empty(Setup.Repository.MasterMigrationRepo.UserRepo.GetAll());
        }

        [Fact]
        public void GetSourceUserMetaDataCountsTheUsersItemsAndSizes()
        {
            GoogleFacade Source = Facade(Setup.Tenant("source", Ann));
            Seed(Source.GetUserService(Ann));

            UserMetaData MetaData = Setup.Handler(Source, Facade(Setup.Tenant("destination"))).GetSourceUserMetaData(new UserItem(Ann, null));

            // Two mails; the expected size is the sum of the raw MIME bytes of both.
            Assert.Equal(2, MetaData.EmailCount);
            Assert.Equal(Mime("Hello").Length + Mime("Re: Hello").Length, MetaData.EmailSize);
            // Three files are counted and the Docs and Deep folders are not; the size is
            // BigContent plus 5 bytes for "small" and 6 for "agenda" in UTF-8.
            Assert.Equal(3, MetaData.DocumentCount);
            Assert.Equal(BigContent.Length + 5 + 6, MetaData.DocumentSize);
            // The Friends group does not count as a contact.
            Assert.Equal(1, MetaData.ContactCount);
            Assert.Equal(1, MetaData.CalendarCount);
        }

        [Fact]
        public async Task PauseHoldsTheUserFetchUntilResume()
        {
            string[] Emails = Enumerable.Range(0, 250).Select(I => "user" + I + "@source.example").ToArray();
            Handler Handler = Setup.Handler(Facade(Setup.Tenant("source", Emails)), Facade(Setup.Tenant("destination")));
            List<UserFetchEventName> Fetched = new List<UserFetchEventName>();
            // Runs on the fetch task's thread, so the list is locked against the test thread's
            // reads; the pause is requested from inside the first page event.
            Handler.OnSourceUserFecth += EventData =>
            {
                lock (Fetched)
                {
                    if (Fetched.Count == 0)
                    {
                        Handler.Pause();
                    }
                    Fetched.Add(EventData.EventName);
                }
            };

            // The fetch runs on its own task so the test thread can watch it while paused and then
            // call Resume.
            Task Fetch = Task.Run(() => Handler.FetchSourceUsers());

            // Waits at most one second; a fetch that ends within it fails the next assert, which
            // shows that the pause did not hold.
            await Task.WhenAny(Fetch, Task.Delay(1000));
            Assert.False(Fetch.IsCompleted);
            // 200 is two pages of 100: the last page of 50 must not be stored while the fetch is
            // paused.
            Assert.True(Setup.Repository.MasterMigrationRepo.UserRepo.GetAll().Count() <= 200);
            lock (Fetched)
            {
                Assert.DoesNotContain(UserFetchEventName.User_AllFetch, Fetched);
            }
            Handler.Resume();
            // WaitAsync throws TimeoutException if Resume does not release the fetch within 30
            // seconds.
            await Fetch.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(250, Setup.Repository.MasterMigrationRepo.UserRepo.GetAll().Count());
            // Read without the lock, because the fetch task has finished and raises no more
            // events.
            Assert.Equal(UserFetchEventName.User_AllFetch, Fetched.Last());
        }

        [Fact]
        public void StartMigratesMailDriveContactsAndCalendarGoogleToGoogle()
        {
            GoogleFacade Source = Facade(Setup.Tenant("source", Ann));
            GoogleFacade Destination = Facade(Setup.Tenant("destination", AnnDestination));
            Seed(Source.GetUserService(Ann));
            User User = Setup.AddUser(Ann, AnnDestination);

            Setup.Start(Setup.Handler(Source, Destination));

            IUserServices Migrated = Destination.GetUserService(AnnDestination);
            List<FolderItem> Labels = Migrated.ReadEmailFolders(Everything).GetPageData();
            List<EmailItem> Mails = Migrated.ReadEmails(Everything).GetPageData();
            Assert.Equal(new[] { "Hello", "Re: Hello" }, Mails.Select(Mail => Mail.ItemName));
            // System labels keep their IDs unchanged on the destination.
            Assert.Equal(new[] { "INBOX", "UNREAD" }, ((Message)Mails[0].Item).LabelIds);
            // The user label is replaced by the destination's own ID for the label with the same
            // path, not by the source ID.
            Assert.Equal(new[] { Labels.Single(Label => Label.Path == "Work/Projects").ItemID }, ((Message)Mails[1].Item).LabelIds);
            // Both mails were written with one ThreadID and must stay in one thread.
            Assert.Equal(Mails[0].ThreadID, Mails[1].ThreadID);
            // The raw MIME of the reply comes back byte for byte.
            Assert.Equal(Mime("Re: Hello"), Read(Migrated, Mails[1]));

            List<FolderItem> Folders = Migrated.ReadDocumentFolders(Everything).GetPageData();
            FolderItem Docs = Folders.Single(Folder => Folder.ItemName == "Docs");
            FolderItem Deep = Folders.Single(Folder => Folder.ItemName == "Deep");
            // Docs sits at the Drive root and Deep under the migrated Docs, so parents are
            // remapped to destination IDs.
            Assert.Equal(new[] { "ROOT", Docs.ItemID }, new[] { Docs.ParentItemID, Deep.ParentItemID });
            List<DocumentItem> Files = Migrated.ReadDocuments(Everything).GetPageData();
            DocumentItem Big = Files.Single(File => File.ItemName == "big.bin");
            Assert.Equal(Deep.ItemID, Big.ParentItemID);
            // The file larger than one chunk must arrive whole and in order.
            Assert.True(BigContent.SequenceEqual(Content(Migrated, Big)));
            Assert.Equal(Docs.ItemID, Files.Single(File => File.ItemName == "small.txt").ParentItemID);

            ContactItem Bob = Migrated.ReadContact(Everything).GetPageData().Single();
            // The group membership points at the destination ID of the migrated Friends group.
            Assert.Equal(Migrated.ReadContactFolders(Everything).GetPageData().Single(Group => Group.ItemName == "Friends").ItemID, Bob.ParentItemID);
            Assert.Equal(new byte[] { 1, 2, 3 }, Bob.Photobytes);

            CalendarItem Meeting = Migrated.ReadCalendars(Everything).GetPageData().Single();
            // The calendar ID and the organizer, both the source address in Seed, are rewritten to
            // the destination address.
            Assert.Equal(new[] { AnnDestination, AnnDestination }, new[] { Meeting.ParentItemID, ((Event)Meeting.Item).Organizer.Email });
            // The attachment now refers to the migrated copy of agenda.txt by its destination ID.
            Assert.Equal(Files.Single(File => File.ItemName == "agenda.txt").ItemID, Meeting.Attachments.Single().ItemID);

            // Seven items: 2 mails, 3 files, 1 contact and 1 event; labels, folders and groups
            // produce no processed item.
            Assert.Equal(7, Setup.ProcessedItems(User).Count);
            Assert.All(Setup.ProcessedItems(User), Item => Assert.Equal(MigrationStatus.Success, Item.Status));
            User Stored = Setup.ReadUser(User);
            Assert.Equal(MigrationStatus.Completed, Stored.OverallStatus);
            Assert.Equal(MigrationStatus.Completed, Setup.Repository.MasterMigrationRepo.UserJobRepo.GetAll().Single().OverallStatus);
            // Processed counts per kind, in the order email, document, contact, calendar.
            Assert.Equal(new long[] { 2, 3, 1, 1 }, new[] { Stored.Summary.Email, Stored.Summary.Document, Stored.Summary.Contact, Stored.Summary.Calendar }.Select(Summary => Summary.ProcessedCount));
        }

        [Fact]
        public void SecondStartMigratesOnlyWhatWasAddedSince()
        {
            GoogleFacade Source = Facade(Setup.Tenant("source", Ann));
            GoogleFacade Destination = Facade(Setup.Tenant("destination", AnnDestination));
            IUserServices Mailbox = Source.GetUserService(Ann);
            WriteMail(Mailbox, "First", new DateTime(2020, 1, 1), "INBOX");
            User User = Setup.AddUser(Ann, AnnDestination);
            Handler Handler = Setup.Handler(Source, Destination);
            Setup.Start(Handler);

            // Added after the first run with a later internal date, so it is the only new mail for
            // the second job.
            WriteMail(Mailbox, "Second", new DateTime(2020, 2, 1), "INBOX");
            // Begins a second profile job for the second Start.
            Setup.NewProfileJob();
            Setup.Start(Handler);

            // First appears once, so the second run did not copy it again.
            Assert.Equal(new[] { "First", "Second" }, Destination.GetUserService(AnnDestination).ReadEmails(Everything).GetPageData().Select(Mail => Mail.ItemName));
            // Two records, one per mail, and both are successful.
            Assert.Equal(new[] { MigrationStatus.Success, MigrationStatus.Success }, Setup.ProcessedItems(User).Select(Item => Item.Status));
            // Each of the two profile runs produced a completed user job.
            Assert.Equal(2, Setup.Repository.MasterMigrationRepo.UserJobRepo.GetAll().Count(Job => Job.OverallStatus == MigrationStatus.Completed));
        }

        [Fact]
        public void StartWithFailedItemsRetryMigratesTheItemThatFailedBefore()
        {
            GoogleFacade Source = Facade(Setup.Tenant("source", Ann));
            string DestinationFolder = Setup.Tenant("destination", AnnDestination);
            GoogleFacade Destination = Facade(DestinationFolder);
            WriteMail(Source.GetUserService(Ann), "Hello", new DateTime(2020, 1, 1), "INBOX");
            User User = Setup.AddUser(Ann, AnnDestination);
            Handler Handler = Setup.Handler(Source, Destination);
            // A file where the destination keeps its messages: every message write fails.
            string Blocked = Path.Combine(DestinationFolder, AnnDestination, "Messages");
            // The user's folder may not exist yet, and the file needs its parent directory.
            Directory.CreateDirectory(Path.GetDirectoryName(Blocked));
            System.IO.File.WriteAllText(Blocked, "");
            Setup.Start(Handler);
            // After the first run, the single mail is recorded as failed.
            Assert.Equal(MigrationStatus.Failed, Setup.ProcessedItems(User).Single().Status);

            // Removing the file lets message writes succeed again.
            System.IO.File.Delete(Blocked);
            Setup.NewProfileJob();
            // Passing true makes this run pick up the item that failed before.
            Setup.Start(Handler, true);

            Assert.Equal("Hello", Destination.GetUserService(AnnDestination).ReadEmails(Everything).GetPageData().Single().ItemName);
            // Single also proves that the retry updated the failed record rather than adding a
            // second one.
            Assert.Equal(MigrationStatus.Success, Setup.ProcessedItems(User).Single().Status);
            Assert.Equal(MigrationStatus.Completed, Setup.ReadUser(User).OverallStatus);
        }

        /// <summary>
        /// 10 MiB plus 1000 bytes, 10,486,760 in all. Byte values cycle through 0 to 250, and the
        /// cycle of 251 does not divide a power of two, so data placed at an offset shifted by a
        /// power-of-two size would not match.
        /// </summary>
        private static readonly byte[] BigContent = Enumerable.Range(0, 10 * 1024 * 1024 + 1000).Select(I => (byte)(I % 251)).ToArray();

        private static GoogleFacade Facade(string Folder)
        {
            return MigrationSetup.Facade<GoogleFacade>(Folder);
        }

        /// <summary>
        /// Ann's source account: two mails of one thread under labels, files in nested folders (one
        /// past ChunkSize), a contact in a group, an event with a Drive file attached.
        /// </summary>
        private static void Seed(IUserServices Source)
        {
            // The parent label is created before Work/Projects, whose path names it.
            Source.WriteEmailFolder(new FolderItem(Ann, new Label { Name = "Work", Type = "user" }));
            // Its returned ID is the label the reply mail is tagged with.
            string Projects = Source.WriteEmailFolder(new FolderItem(Ann, new Label { Name = "Work/Projects", Type = "user" })).ItemID;
            WriteMail(Source, "Hello", new DateTime(2020, 1, 1), "INBOX", "UNREAD");
            WriteMail(Source, "Re: Hello", new DateTime(2020, 1, 2), Projects);

            string Docs = Source.WriteDocumentFolder(new FolderItem(Ann, new DriveFile { Name = "Docs" })).ItemID;
            // Parents holds the source ID of Docs, which nests Deep one level down.
            string Deep = Source.WriteDocumentFolder(new FolderItem(Ann, new DriveFile { Name = "Deep", Parents = new List<string> { Docs } })).ItemID;
            WriteFile(Source, "small.txt", Docs, Encoding.UTF8.GetBytes("small"));
            WriteFile(Source, "big.bin", Deep, BigContent);
            // With no parent, the file is written without a Parents list; the event attaches it
            // through this DocumentItem.
            DocumentItem Agenda = WriteFile(Source, "agenda.txt", null, Encoding.UTF8.GetBytes("agenda"));

            string Friends = Source.WriteContactFolder(new FolderItem(Ann, new Group { Title = "Friends" })).ItemID;
            Contact Bob = new Contact { Title = "Bob" };
            // Membership refers to the group's source ID, which the migration has to remap.
            Bob.GroupMembership.Add(new GroupMembership { HRef = Friends });
            Source.Write(new ContactItem(Ann, Bob) { Photobytes = new byte[] { 1, 2, 3 } });

            Event Meeting = new Event
            {
                Summary = "Meeting",
                Organizer = new Event.OrganizerData { Email = Ann },
                Start = new EventDateTime { DateTime = new DateTime(2021, 5, 1, 10, 0, 0), TimeZone = "Europe/Berlin" },
                End = new EventDateTime { DateTime = new DateTime(2021, 5, 1, 11, 0, 0), TimeZone = "Europe/Berlin" }
            };
            // ParentItemID is the calendar ID, here the user's own address.
            Source.Write(new CalendarItem(Ann, Meeting) { ParentItemID = Ann, Attachments = new List<DocumentItem> { Agenda } });
        }

        private static void WriteMail(IUserServices Source, string Subject, DateTime Date, params string[] Labels)
        {
            // InternalDate is the Unix milliseconds of Date read as local time, because the
            // DateTime has no kind.
            Message Message = new Message { Raw = Convert.ToBase64String(Mime(Subject)), LabelIds = Labels.ToList(), InternalDate = new DateTimeOffset(Date).ToUnixTimeMilliseconds() };
            // Every mail gets the same ThreadID, so all mails written this way form one thread.
            Source.Write(new EmailItem(Ann, Message) { ThreadID = "thread-1" });
        }

        private static byte[] Mime(string Subject)
        {
            // CRLF line ends and a blank line split the headers from the body; the byte length of
            // the result feeds the size asserts.
            return Encoding.UTF8.GetBytes("From: ann@source.example\r\nSubject: " + Subject + "\r\n\r\nText of " + Subject + "\r\n");
        }

        private static byte[] Read(IUserServices Service, EmailItem Mail)
        {
            string Raw = ((Message)Service.ReadEmail(new ProviderSelect(Mail.ItemID)).Item).Raw;
            // Raw is base64url; mapping - and _ back to + and / lets Convert.FromBase64String
            // decode it.
            return Convert.FromBase64String(Raw.Replace('-', '+').Replace('_', '/'));
        }

        private static DocumentItem WriteFile(IUserServices Source, string Name, string Parent, byte[] Data)
        {
            // A null parent leaves Parents null instead of an empty list.
            DriveFile File = new DriveFile { Name = Name, Parents = Parent == null ? null : new List<string> { Parent } };
            DocumentItem Written = Source.Write(new DocumentItem(Ann, File) { MimeType = "text/plain" });
            // One chunk of the full length, marked as the end, so the whole content goes in a
            // single write.
            ChunkData Chunk = new ChunkData(Data.Length, Data.Length) { FileData = Data, IsEOF = true };
            // Passed by ref, so the call may update the chunk; the returned item is the one
            // written before the content.
            Source.WriteDocumentChunk(Written, ref Chunk);
            return Written;
        }

        private static byte[] Content(IUserServices Service, DocumentItem Document)
        {
            // With int.MaxValue as the first argument, one call returns the whole file, and the
            // byte comparison needs that.
            ChunkData Chunk = new ChunkData(int.MaxValue, Document.SizeEstimate);
            Service.ReadDocumentChunk(Document, ref Chunk);
            return Chunk.FileData;
        }
    }
}
