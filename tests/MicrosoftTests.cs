using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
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
using Event = Microsoft.Graph.Event;
using FileAttachment = Microsoft.Graph.FileAttachment;
using MimeContent = Microsoft.Exchange.WebServices.Data.MimeContent;
using User = PrinoVex.Web.DataProvider.Model.Migration.User;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// Migrations to and from Microsoft 365 tenants, through Handler as the host runs them.
    /// </summary>
    public class MicrosoftTests : IDisposable
    {
        private const string Ann = "ann@source.example";
        private const string AnnDestination = "ann@destination.example";

        private readonly MigrationSetup Setup = new MigrationSetup();

        public void Dispose()
        {
            Setup.Dispose();
        }

        [Fact]
        public void StartMigratesMicrosoftToMicrosoft()
        {
            MicrosoftFacade Source = MigrationSetup.Facade<MicrosoftFacade>(Setup.Tenant("source", Ann));
            MicrosoftFacade Destination = MigrationSetup.Facade<MicrosoftFacade>(Setup.Tenant("destination", AnnDestination));
            IUserServices Seed = Source.GetUserService(Ann);
            FolderItem Inbox = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Inbox", ParentItemID = "ROOT" });
            FolderItem Projects = Seed.WriteEmailFolder(new FolderItem(Ann, new MailFolder()) { ItemName = "Projects", ParentItemID = Inbox.ItemID });
            Seed.Write(Mail("Hello", Inbox.ItemID, "t1", 1));
            Seed.Write(Mail("Re: Hello", Projects.ItemID, "t1", 2));
            FolderItem Reports = Seed.WriteDocumentFolder(new FolderItem(Ann, new DriveItem()) { ItemName = "Reports", ParentItemID = "ROOT" });
            byte[] Small = Encoding.UTF8.GetBytes("quarterly figures");
            byte[] Big = new byte[10 * 1024 * 1024 + 1000];
            new Random(6).NextBytes(Big);
            WriteFile(Seed, "figures.txt", Reports.ItemID, Small);
            WriteFile(Seed, "big.bin", "ROOT", Big);
            FolderItem Friends = Seed.WriteContactFolder(new FolderItem(Ann, new ContactFolder()) { ItemName = "Friends", ParentItemID = "ROOT" });
            Seed.Write(new ContactItem(Ann, new Contact { GivenName = "Bob", Surname = "Lee", DisplayName = "Bob Lee" }) { ParentItemID = Friends.ItemID, Photobytes = new byte[] { 1, 2, 3 } });
            FolderItem Group = Seed.WriteCalendarFolder(new FolderItem(Ann, new CalendarGroup()) { ItemName = "My Calendars", ParentItemID = "ROOT", FolderType = FolderType.Calendar });
            FolderItem Calendar = Seed.WriteCalendarFolder(new FolderItem(Ann, new Calendar()) { ItemName = "Calendar", ParentItemID = Group.ItemID, FolderType = FolderType.SubCalendarFolder });
            CalendarItem Review = new CalendarItem(Ann, NewEvent("Review")) { ParentItemID = Calendar.ItemID };
            Review.Attachments.Add(new DocumentItem(null, new FileAttachment { Name = "agenda.txt", ContentType = "text/plain", ContentBytes = Small }));
            Seed.Write(Review);
            User User = Setup.AddUser(Ann, AnnDestination);

            Setup.Start(Setup.Handler(Source, Destination));

            AssertCompleted(User, 6);
            IUserServices Target = Destination.GetUserService(AnnDestination);
            List<FolderItem> MailFolders = All(Target.ReadEmailFolders(new ProviderQuery()));
            Assert.Equal(new[] { "Inbox", "Projects" }, MailFolders.Select(F => F.ItemName));
            Assert.Equal(MailFolders[0].ItemID, MailFolders[1].ParentItemID);
            List<EmailItem> Mails = All(Target.ReadEmails(Everything())).OrderBy(M => M.ItemDateTime).ToList();
            Assert.Equal(new[] { "Hello", "Re: Hello" }, Mails.Select(M => M.ItemName));
            Assert.Equal(MailFolders.Select(F => F.ItemID), Mails.Select(M => M.ParentItemID));
            Assert.Equal(MimeText("Hello"), Encoding.UTF8.GetString(((EmailMessage)Mails[0].Item).MimeContent.Content));
            Assert.Equal(new DateTime(2024, 1, 1, 9, 0, 0, DateTimeKind.Utc), Mails[0].ItemDateTime.ToUniversalTime());
            Assert.Equal(Mails[0].ThreadID, Mails[1].ThreadID);
            FolderItem TargetReports = Assert.Single(All(Target.ReadDocumentFolders(new ProviderQuery())));
            Assert.Equal(("Reports", "ROOT"), (TargetReports.ItemName, TargetReports.ParentItemID));
            List<DocumentItem> Files = All(Target.ReadDocuments(Everything())).OrderBy(D => D.ItemName).ToList();
            Assert.Equal(new[] { ("big.bin", "ROOT"), ("figures.txt", TargetReports.ItemID) }, Files.Select(D => (D.ItemName, D.ParentItemID)));
            Assert.Equal(Big, Content(Target, Files[0]));
            Assert.Equal(Small, Content(Target, Files[1]));
            ContactItem Bob = Assert.Single(All(Target.ReadContact(Everything())));
            Assert.Equal(("Bob Lee", All(Target.ReadContactFolders(new ProviderQuery())).Single(F => F.ItemName == "Friends").ItemID), (Bob.ItemName, Bob.ParentItemID));
            Assert.Equal(new byte[] { 1, 2, 3 }, Bob.Photobytes);
            List<FolderItem> CalendarFolders = All(Target.ReadCalendarFolders(new ProviderQuery()));
            Assert.Equal(new[] { ("My Calendars", FolderType.Calendar), ("Calendar", FolderType.SubCalendarFolder) }, CalendarFolders.Select(F => (F.ItemName, F.FolderType)));
            CalendarItem Event = Target.ReadCalendar(new ProviderSelect(Assert.Single(All(Target.ReadCalendars(Everything()))).ItemID));
            Assert.Equal(("Review", CalendarFolders[1].ItemID), (Event.ItemName, Event.ParentItemID));
            DocumentItem Agenda = Assert.Single(Event.Attachments);
            Assert.Equal("agenda.txt", Agenda.ItemName);
            Assert.Equal(Small, Agenda.FileData);
        }

        private void AssertCompleted(User User, int ItemCount)
        {
            List<ProcessedItem> Items = Setup.ProcessedItems(User);
            Assert.Equal(ItemCount, Items.Count);
            Assert.All(Items, I => Assert.Equal(MigrationStatus.Success, I.Status));
            Assert.Equal(MigrationStatus.Completed, Setup.ReadUser(User).OverallStatus);
            Assert.All(Setup.Repository.MasterMigrationRepo.UserJobRepo.GetAll(), J => Assert.Equal(MigrationStatus.Completed, J.OverallStatus));
        }

        private static string MimeText(string Subject)
        {
            return "From: ann@source.example\r\nTo: bob@source.example\r\nSubject: " + Subject + "\r\n\r\nSee you.\r\n";
        }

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

        private static Event NewEvent(string Subject)
        {
            return new Event
            {
                Subject = Subject,
                Start = new DateTimeTimeZone { DateTime = "2024-03-01T10:00:00", TimeZone = "UTC" },
                End = new DateTimeTimeZone { DateTime = "2024-03-01T11:00:00", TimeZone = "UTC" },
                OriginalStartTimeZone = "UTC",
                OriginalEndTimeZone = "UTC",
                Attendees = new List<Attendee> { new Attendee { EmailAddress = new Microsoft.Graph.EmailAddress { Address = "bob@source.example" } } }
            };
        }

        private static void WriteFile(IUserServices Service, string Name, string ParentID, byte[] Data)
        {
            DocumentItem File = Service.Write(new DocumentItem(Ann, new DriveItem { File = new Microsoft.Graph.File { MimeType = "application/octet-stream" } }) { ItemName = Name, ParentItemID = ParentID });
            ChunkData Chunk = new ChunkData(Data.Length, Data.Length) { FileData = Data, EndOffset = Data.Length - 1, IsEOF = true };
            Service.WriteDocumentChunk(File, ref Chunk);
        }

        private static byte[] Content(IUserServices Service, DocumentItem Document)
        {
            List<byte> Data = new List<byte>();
            for (int Index = 0; !Document.IsEOF; Index++)
            {
                ChunkData Chunk = new ChunkData(1024 * 1024, Document.SizeEstimate) { ChunkIndex = Index };
                Service.ReadDocumentChunk(Document, ref Chunk);
                Data.AddRange(Chunk.FileData);
            }
            return Data.ToArray();
        }

        private static ProviderQuery Everything()
        {
            return new ProviderQuery { From = DateTime.MinValue, To = DateTime.MaxValue };
        }

        private static List<T> All<T>(IPageIterator<T> Pages)
        {
            List<T> Items = new List<T>();
            do
            {
                Items.AddRange(Pages.GetPageData());
            }
            while (Pages.HasNextPage());
            return Items;
        }
    }
}
