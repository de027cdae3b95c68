/*
 * Runs an Exchange-to-Microsoft migration end to end. The test lays out an Exchange tenant folder
 * with TenantStore: mail, calendar and contact folders, each item under the ID that Write returned
 * for its folder. It adds a Microsoft destination tenant and a user mapping through MigrationSetup
 * and starts Handler once. It then checks the processed-item records and the user and job
 * statuses. Last, it reads the destination back through its IUserServices to see that folder
 * nesting, MIME text, recurrence, attachments and contact names arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.ProviderFacade;
using Tenant;
using Xunit;
using Contact = Microsoft.Exchange.WebServices.Data.Contact;
using User = PrinoVex.Web.DataProvider.Model.Migration.User;
using static PrinoVex.Web.Tests.MigrationSetup;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// Exchange→Microsoft through Handler, from an Exchange tenant the test lays out.
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        private const string Ann = "ann@source.example";
        private const string AnnDestination = "ann@destination.example";
        /// <summary>
        /// A fixed UTC instant, so every item time, and the mail order used later, is the same on
        /// each run.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 5, 1, 9, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it, so each test gets
        /// its own setup, disposed at the end.
        /// </summary>
        private readonly MigrationSetup Setup = new MigrationSetup();

        public void Dispose()
        {
            Setup.Dispose();
        }

        [Fact]
        public void StartMigratesExchangeToMicrosoft()
        {
            string SourceFolder = Setup.Tenant("exchange", Ann);
            TenantStore Exchange = new TenantStore(SourceFolder);
            // Write returns the new item's ID, which the next items use as their parent; "ROOT"
            // marks a top-level folder.
            string Inbox = Exchange.Write(Ann, "MailFolders", TenantItem.Of("ROOT", Day, new { DisplayName = "Inbox" }));
            string Projects = Exchange.Write(Ann, "MailFolders", TenantItem.Of(Inbox, Day.AddDays(-1), new { DisplayName = "Projects" }));
            Exchange.Write(Ann, "Messages", TenantItem.Of(Inbox, Day, Message("Hello", Day)));
            Exchange.Write(Ann, "Messages", TenantItem.Of(Projects, Day.AddHours(1), Message("Plan", Day.AddHours(1))));
            string Calendar = Exchange.Write(Ann, "CalendarFolders", TenantItem.Of("ROOT", Day, new { DisplayName = "Calendar" }));
            Appointment Review = new Appointment { Subject = "Review", Start = Day.AddDays(1), End = Day.AddDays(1).AddHours(1), HasAttachments = true };
            // A relative monthly pattern on the second "Day" of each month; the destination must
            // express DayOfTheWeek.Day as all seven weekdays.
            Review.Recurrence = new Recurrence.RelativeMonthlyPattern { StartDate = Day.AddDays(1), DayOfTheWeek = DayOfTheWeek.Day, DayOfTheWeekIndex = DayOfTheWeekIndex.Second, Interval = 1 };
            Review.Attachments.AddFileAttachment("agenda.txt", Encoding.UTF8.GetBytes("agenda"));
            Exchange.Write(Ann, "Appointments", TenantItem.Of(Calendar, Day, Review));
            string Friends = Exchange.Write(Ann, "ContactFolders", TenantItem.Of("ROOT", Day, new { DisplayName = "Friends" }));
            Exchange.Write(Ann, "Contacts", TenantItem.Of(Friends, Day, new Contact { GivenName = "Bob", Surname = "Lee", Subject = "Bob Lee" }));
            MicrosoftFacade Destination = MigrationSetup.Facade<MicrosoftFacade>(Setup.Tenant("destination", AnnDestination));
            User User = Setup.AddUser(Ann, AnnDestination);

            Setup.Start(Setup.Handler(MigrationSetup.Facade<MicrosoftExchangeFacade>(SourceFolder), Destination));

            List<ProcessedItem> Items = Setup.ProcessedItems(User);
            // Four records: two messages, one appointment and one contact; the folders are not
            // counted among the processed items.
            Assert.Equal(4, Items.Count);
            Assert.All(Items, I => Assert.Equal(MigrationStatus.Success, I.Status));
            Assert.Equal(MigrationStatus.Completed, Setup.ReadUser(User).OverallStatus);
            Assert.All(Setup.Repository.MasterMigrationRepo.UserJobRepo.GetAll(), J => Assert.Equal(MigrationStatus.Completed, J.OverallStatus));
            IUserServices Target = Destination.GetUserService(AnnDestination);
            List<FolderItem> MailFolders = All(Target.ReadEmailFolders(new ProviderQuery()));
            // Inbox must land at the top, and Projects under the new ID of Inbox.
            Assert.Equal(new[] { ("Inbox", "ROOT"), ("Projects", MailFolders[0].ItemID) }, MailFolders.Select(F => (F.ItemName, F.ParentItemID)));
            // Sorted by ItemDateTime so that Hello (at Day) comes before Plan (an hour later),
            // whatever order the read returns.
            List<EmailItem> Mails = All(Target.ReadEmails(Everything())).OrderBy(M => M.ItemDateTime).ToList();
            Assert.Equal(new[] { ("Hello", MailFolders[0].ItemID), ("Plan", MailFolders[1].ItemID) }, Mails.Select(M => (M.ItemName, M.ParentItemID)));
            Assert.Equal(MimeText("Hello"), Encoding.UTF8.GetString(((EmailMessage)Mails[0].Item).MimeContent.Content));
            FolderItem TargetCalendar = Assert.Single(All(Target.ReadCalendarFolders(new ProviderQuery())));
            // ReadCalendars finds the one event; ReadCalendar then loads it by ID, and its
            // Attachments are checked below.
            CalendarItem Event = Target.ReadCalendar(new ProviderSelect(Assert.Single(All(Target.ReadCalendars(Everything()))).ItemID));
            Assert.Equal(("Review", TargetCalendar.ItemID, "Calendar"), (Event.ItemName, Event.ParentItemID, TargetCalendar.ItemName));
            Assert.Equal(7, ((Microsoft.Graph.Event)Event.Item).Recurrence.Pattern.DaysOfWeek.Distinct().Count());
            DocumentItem Agenda = Assert.Single(Event.Attachments);
            Assert.Equal(("agenda.txt", "agenda"), (Agenda.ItemName, Encoding.UTF8.GetString(Agenda.FileData)));
            ContactItem Bob = Assert.Single(All(Target.ReadContact(Everything())));
            FolderItem TargetFriends = Assert.Single(All(Target.ReadContactFolders(new ProviderQuery())));
            // The contact's parent must be the ID of the newly written Friends folder.
            Assert.Equal(("Bob", "Lee", "Friends", TargetFriends.ItemID), (((Microsoft.Graph.Contact)Bob.Item).GivenName, ((Microsoft.Graph.Contact)Bob.Item).Surname, TargetFriends.ItemName, Bob.ParentItemID));
        }

        /// <summary>
        /// The same text Message stores as MIME content, so it can be compared with what the
        /// destination holds.
        /// </summary>
        private static string MimeText(string Subject)
        {
            return "From: ann@source.example\r\nTo: bob@source.example\r\nSubject: " + Subject + "\r\n\r\nSee you.\r\n";
        }

        /// <summary>
        /// The message has no service; its read flag and its receive and send times equal the given
        /// time.
        /// </summary>
        private static EmailMessage Message(string Subject, DateTime Received)
        {
            return new EmailMessage(null)
            {
                MimeContent = new MimeContent("utf-8", Encoding.UTF8.GetBytes(MimeText(Subject))),
                Subject = Subject,
                IsRead = true,
                DateTimeReceived = Received,
                DateTimeSent = Received
            };
        }
    }
}
