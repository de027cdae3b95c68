/*
 * Migrates mail from an IMAP server into a Google tenant folder and checks the IMAP source's
 * date-filtered paging. The server comes from a class fixture, so one instance serves every test
 * of the class and messages appended in one test remain for the others. The tests therefore use
 * different users to keep their mailboxes apart. Append puts messages on the server over MailKit,
 * and Source builds the ImapFacade that the handler reads through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Google.Apis.Gmail.v1.Data;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.ProviderFacade;
using Xunit;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// IMAP to Google, from a Dovecot server of the tests' own to a Google tenant folder.
    /// </summary>
    public class ImapTests : IClassFixture<DovecotServer>, IDisposable
    {
        private const string AnnDestination = "ann@destination.example";
        private static readonly ProviderQuery Everything = new ProviderQuery { From = DateTime.MinValue, To = DateTime.MaxValue, PageSize = 100 };

        private readonly MigrationSetup Setup = new MigrationSetup();
        private readonly DovecotServer Server;

        /// <summary>
        /// xUnit passes in the shared fixture.
        /// </summary>
        public ImapTests(DovecotServer Server)
        {
            this.Server = Server;
        }

        public void Dispose()
        {
            Setup.Dispose();
        }

        [Fact]
        public void StartMigratesInboxAndNestedFolderToGoogleLabelsOfTheSamePath()
        {
            byte[] Hello = Mime("Hello", "Inbox body");
            byte[] Plan = Mime("Plan", "Project body");
            // A fixed UTC time whose millisecond value must reappear as the Gmail internal date.
            DateTimeOffset Sent = new DateTimeOffset(2019, 7, 4, 9, 30, 0, TimeSpan.Zero);
            Append("ann@imap.example", Hello, Sent);
            // Nested folders, Work and then Projects, which Append creates if they are missing.
            Append("ann@imap.example", Plan, DateTimeOffset.Now, "Work", "Projects");
            GoogleFacade Destination = MigrationSetup.Facade<GoogleFacade>(Setup.Tenant("destination", AnnDestination));
            User User = Setup.AddUser("ann@imap.example", AnnDestination);

            Setup.Start(Setup.Handler(Source("ann@imap.example"), Destination));

            IUserServices Migrated = Destination.GetUserService(AnnDestination);
            // Maps label ID to path so that each message's label can be turned into a folder path.
            Dictionary<string, string> Paths = Migrated.ReadEmailFolders(Everything).GetPageData().ToDictionary(Label => Label.ItemID, Label => Label.Path);
            Assert.Contains("Work", Paths.Values);
            List<Message> Messages = Migrated.ReadEmails(Everything).GetPageData().Select(Mail => (Message)Mail.Item).ToList();
            Assert.Contains(Sent.ToUnixTimeMilliseconds(), Messages.Select(Message => Message.InternalDate));
            Dictionary<string, byte[]> Mails = Messages
                .ToDictionary(Message => Paths[Message.LabelIds.Single()], Message => Convert.FromBase64String(Message.Raw.Replace('-', '+').Replace('_', '/')));
            // INBOX maps to the system label, and the nested folder maps to a label whose path
            // joins the folder names with a slash.
            Assert.Equal(new[] { "INBOX", "Work/Projects" }, Mails.Keys.OrderBy(Path => Path));
            // The MIME content arrives unchanged.
            Assert.Equal(Hello, Mails["INBOX"]);
            Assert.Equal(Plan, Mails["Work/Projects"]);
            // Two processed items, one per message; folders add none.
            Assert.Equal(2, Setup.ProcessedItems(User).Count);
            Assert.All(Setup.ProcessedItems(User), Item => Assert.Equal(MigrationStatus.Success, Item.Status));
            Assert.Equal(MigrationStatus.Completed, Setup.ReadUser(User).OverallStatus);
            Assert.Equal(MigrationStatus.Completed, Setup.Repository.MasterMigrationRepo.UserJobRepo.GetAll().Single().OverallStatus);
        }

        [Fact]
        public void ListingKeepsTheInclusiveDateRangeAcrossFoldersAndPages()
        {
            // Local kind, because Append receives these through the implicit conversion to
            // DateTimeOffset, which uses the local offset for a Local DateTime.
            DateTime Day = new DateTime(2005, 3, 1, 10, 0, 0, DateTimeKind.Local);
            // The four messages fall one second before From, exactly at From, exactly at To and
            // one second after To, so only the two on the bounds are inside the range.
            Append("bob@imap.example", Mime("Before", "a"), Day.AddSeconds(-1));
            Append("bob@imap.example", Mime("First", "b"), Day);
            Append("bob@imap.example", Mime("Last", "c"), Day.AddDays(3), "Archive");
            Append("bob@imap.example", Mime("After", "d"), Day.AddDays(3).AddSeconds(1), "Archive");

            // PageSize 1 forces one message per page, so the listing has to page both within and
            // across INBOX and Archive.
            IPageIterator<EmailItem> Pages = Source("bob@imap.example").GetUserService("bob@imap.example").ReadEmails(new ProviderQuery { From = Day, To = Day.AddDays(3), PageSize = 1 });
            List<string> Listed = new List<string>();
            // The do/while reads the first page before it asks HasNextPage.
            do
            {
                Listed.AddRange(Pages.GetPageData().Select(Mail => Mail.ItemName));
            }
            while (Pages.HasNextPage());

            // Sorted, because the test does not fix the order across folders.
            Assert.Equal(new[] { "First", "Last" }, Listed.OrderBy(Name => Name));
        }

        private IProviderFacade Source(string User)
        {
            // A connection to the fixture's port on the loopback address, limited to one user's
            // mailbox.
            return new ImapFacade().Initialize(new Authenticator { Server = "127.0.0.1", Port = Server.Port, Password = DovecotServer.Password, UserEmailIDs = new[] { User } });
        }

        private static byte[] Mime(string Subject, string Body)
        {
            return Encoding.UTF8.GetBytes("From: Carl <carl@imap.example>\r\nSubject: " + Subject + "\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + Body + "\r\n");
        }

        /// <summary>
        /// Appends the message with its internal date to the user's folder of the given path
        /// (INBOX when none), creating the folders.
        /// </summary>
        private void Append(string User, byte[] Mime, DateTimeOffset Date, params string[] FolderNames)
        {
            using (ImapClient Imap = new ImapClient())
            {
                // No TLS: the fixture's port takes plain IMAP.
                Imap.Connect("127.0.0.1", Server.Port, MailKit.Security.SecureSocketOptions.None);
                Imap.Authenticate(User, DovecotServer.Password);
                // With no folder names the target is INBOX; otherwise the walk starts at the root
                // of the first personal namespace.
                IMailFolder Folder = FolderNames.Length == 0 ? Imap.Inbox : Imap.GetFolder(Imap.PersonalNamespaces[0]);
                foreach (string Name in FolderNames)
                {
                    // An existing subfolder of that name is reused, so repeated paths create no
                    // duplicates; true makes the new folder one that holds messages.
                    Folder = Folder.GetSubfolders().FirstOrDefault(Sub => Sub.Name == Name) ?? Folder.Create(Name, true);
                }
                // The date argument sets the server's internal date, which the range query filters
                // on.
                Folder.Append(MimeMessage.Load(new MemoryStream(Mime)), MessageFlags.None, Date);
                // true sends LOGOUT before closing.
                Imap.Disconnect(true);
            }
        }
    }
}
