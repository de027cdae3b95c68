/*
 * Checks, one converter at a time, how a migration converter turns a source item into the
 * destination's form. The cases are a Gmail message into an Exchange message, an Exchange message
 * into a Gmail message, a Google event into iCalendar text, and Graph mail, events and contacts
 * into file content. Each test calls Convert directly with a ConverterParam from Param. The Folder
 * list that Mapped builds tells the converter which source folder or label goes to which
 * destination ID, and the test checks the converted item's ParentItemID against that mapping.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.FileSystem.Documents.VCards;
using PrinoVex.Web.MigrationHandler;
using PrinoVex.Web.MigrationHandler.Converter;
using Xunit;
using ICalendar = PrinoVex.Web.FileSystem.Documents.ICalendar;

namespace PrinoVex.Web.Tests
{
    using Google = global::Google;

    /// <summary>
    /// The rules of the converters that the migrations rest on.
    /// </summary>
    public class ConverterTests
    {
        /// <summary>
        /// A minimal mail with CRLF line ends and a trailing CRLF; the mail tests compare it back
        /// byte for byte after conversion, so every conversion must carry it unchanged.
        /// </summary>
        private const string Mime = "From: ann@source.example\r\nTo: bob@source.example\r\nSubject: Quarterly report\r\n\r\nFigures attached.\r\n";

        /// <summary>
        /// Deserializing "{}" gives an instance whose members keep their constructor values; the
        /// one instance is shared by every ConverterParam these tests build.
        /// </summary>
        private static readonly ModuleMigrationSettings Settings = JsonConvert.DeserializeObject<ModuleMigrationSettings>("{}");

        /// <summary>
        /// The destination user is fixed; the folders are copied into a new list, so each call gets
        /// its own mapping.
        /// </summary>
        private static ConverterParam Param(CategoryType CategoryType, params Folder[] Folders)
        {
            return new ConverterParam("ann@destination.example", CategoryType, Settings) { Folders = new List<Folder>(Folders) };
        }

        /// <summary>
        /// SourceName repeats the source ID; the Graph calendar case builds its Folder by hand
        /// instead, because its converted ItemName is asserted to be that name.
        /// </summary>
        private static Folder Mapped(CategoryType CategoryType, string SourceID, string DestinationID)
        {
            return new Folder { CategoryType = CategoryType, SourceID = SourceID, DestinationID = DestinationID, SourceName = SourceID };
        }

        [Fact]
        public void GoogleToMicrosoftFilesAMessageUnderItsLastMappedUserLabelElseItsSystemLabelElseRoot()
        {
            // The first call shows the rule: Label_2 and Label_1 are both mapped user labels and
            // Label_1 comes later in LabelIds, so folder-1 wins; INBOX is passed over, and the
            // unmapped Label_9 is ignored.
            GoogleToMicrosoft Converter = new GoogleToMicrosoft();
            ConverterParam Param = ConverterTests.Param(CategoryType.Email, Mapped(CategoryType.Email, "Label_1", "folder-1"), Mapped(CategoryType.Email, "Label_2", "folder-2"), Mapped(CategoryType.Email, "INBOX", "inbox"));
            // Raw is written in Gmail's URL-safe base64 ('+' as '-', '/' as '_'); InternalDate is
            // in milliseconds, as Gmail gives it.
            Func<string[], EmailItem> Convert = Labels => Converter.Convert(new EmailItem("ann@source.example", new Google.Apis.Gmail.v1.Data.Message
            {
                Raw = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(Mime)).Replace('+', '-').Replace('/', '_'),
                LabelIds = new List<string>(Labels),
                InternalDate = 1500000000000
            }) { ItemID = "m1" }, Param);

            EmailItem Converted = Convert(new[] { "INBOX", "UNREAD", "Label_2", "Label_1", "Label_9" });
            Assert.Equal("folder-1", Converted.ParentItemID);
            // The UNREAD label must turn into IsRead false on the Exchange message.
            Assert.False(((Microsoft.Exchange.WebServices.Data.EmailMessage)Converted.Item).IsRead);
            Assert.Equal(Mime, Encoding.UTF8.GetString(((Microsoft.Exchange.WebServices.Data.EmailMessage)Converted.Item).MimeContent.Content));
            // With no mapped user label, the mapped system label INBOX decides the folder; with
            // nothing mapped, the result falls back to the "ROOT" marker.
            Assert.Equal("inbox", Convert(new[] { "INBOX", "Label_9" }).ParentItemID);
            Assert.Equal("ROOT", Convert(new[] { "Label_9" }).ParentItemID);
        }

        [Fact]
        public void MicrosoftToGoogleLabelsAMessageOfAMappedFolderAndMarksItUnread()
        {
            MicrosoftToGoogle Converter = new MicrosoftToGoogle();
            ConverterParam Param = ConverterTests.Param(CategoryType.Email, Mapped(CategoryType.Email, "inbox-id", "INBOX"));
            // Built without a service, so only the local property values set here are used.
            Microsoft.Exchange.WebServices.Data.EmailMessage Message = new Microsoft.Exchange.WebServices.Data.EmailMessage(null)
            {
                IsRead = false,
                MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("unicode", Encoding.UTF8.GetBytes(Mime))
            };

            EmailItem Converted = Converter.Convert(new EmailItem("ann@source.example", Message) { ItemID = "m1", ParentItemID = "inbox-id" }, Param);

            Google.Apis.Gmail.v1.Data.Message Gmail = (Google.Apis.Gmail.v1.Data.Message)Converted.Item;
            // The mapped folder gives the INBOX label, and IsRead false adds UNREAD after it, in
            // that order.
            Assert.Equal(new[] { "INBOX", "UNREAD" }, Gmail.LabelIds);
            // Reverses the URL-safe alphabet and pads to a multiple of four before decoding; for
            // example a length of 10 gets (4 - 2) % 4 = 2 '=' signs, and a length of 12 gets none.
            string Raw = Gmail.Raw.Replace('-', '+').Replace('_', '/');
            Assert.Equal(Mime, Encoding.UTF8.GetString(System.Convert.FromBase64String(Raw.PadRight(Raw.Length + (4 - Raw.Length % 4) % 4, '='))));
            // A message whose parent folder is not in the mapping converts to null rather than to
            // a message filed somewhere else.
            Assert.Null(Converter.Convert(new EmailItem("ann@source.example", Message) { ItemID = "m2", ParentItemID = "unmapped" }, Param));
        }

        [Fact]
        public void GoogleToFileSystemTurnsAnEventIntoAnIcsEventWithItsOrganizerAndTimes()
        {
            Google.Apis.Calendar.v3.Data.Event Event = new Google.Apis.Calendar.v3.Data.Event
            {
                Summary = "Planning",
                ICalUID = "evt-1@google.com",
                Start = new Google.Apis.Calendar.v3.Data.EventDateTime { DateTime = new DateTime(2021, 3, 5, 14, 30, 0, DateTimeKind.Utc) },
                End = new Google.Apis.Calendar.v3.Data.EventDateTime { DateTime = new DateTime(2021, 3, 5, 15, 0, 0, DateTimeKind.Utc) },
                Created = new DateTime(2021, 3, 1, 0, 0, 0, DateTimeKind.Utc),
                Updated = new DateTime(2021, 3, 2, 0, 0, 0, DateTimeKind.Utc),
                Organizer = new Google.Apis.Calendar.v3.Data.Event.OrganizerData { Email = "ann@source.example", DisplayName = "Ann" }
            };

            // The mapping points the source calendar to "calendar-dir", yet the final assertion
            // expects ParentItemID to stay the source calendar ID.
            CalendarItem Converted = new GoogleToFileSystem().Convert(new CalendarItem("ann@source.example", Event) { ParentItemID = "ann@source.example" },
                Param(CategoryType.Calendar, Mapped(CategoryType.Calendar, "ann@source.example", "calendar-dir")));

            string Ics = ((ICalendar.CalendarEvent)Converted.Item).ToString();
            // UTC DateTime values must come out in the basic form with a Z suffix, and the
            // organizer's display name as a quoted CN parameter.
            Assert.Contains("DTSTART:20210305T143000Z\r\n", Ics);
            Assert.Contains("DTEND:20210305T150000Z\r\n", Ics);
            Assert.Contains("ORGANIZER;CN=\"Ann\":mailto:ann@source.example\r\n", Ics);
            Assert.Contains("SUMMARY:Planning\r\n", Ics);
            Assert.Equal("ann@source.example", Converted.ParentItemID);
        }

        [Fact]
        public void MicrosoftToFileSystemTurnsMailEventsAndContactsIntoFileContent()
        {
            MicrosoftToFileSystem Converter = new MicrosoftToFileSystem();
            Microsoft.Exchange.WebServices.Data.EmailMessage Message = new Microsoft.Exchange.WebServices.Data.EmailMessage(null)
            {
                MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("unicode", Encoding.UTF8.GetBytes(Mime))
            };
            EmailItem Mail = Converter.Convert(new EmailItem("ann@source.example", Message) { ItemID = "m1", ParentItemID = "inbox-id" },
                Param(CategoryType.Email, Mapped(CategoryType.Email, "inbox-id", "Inbox")));
            // For mail, Item becomes the MIME text as a string, and ItemName is taken from the
            // Subject header.
            Assert.Equal(Mime, Mail.Item);
            Assert.Equal("Quarterly report", Mail.ItemName);
            Assert.Equal("Inbox", Mail.ParentItemID);

            Microsoft.Graph.Event Event = new Microsoft.Graph.Event
            {
                Subject = "Planning",
                Start = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2021-03-05T14:30:00", TimeZone = "W. Europe Standard Time" },
                End = new Microsoft.Graph.DateTimeTimeZone { DateTime = "2021-03-05T15:00:00", TimeZone = "W. Europe Standard Time" },
                Organizer = new Microsoft.Graph.Recipient { EmailAddress = new Microsoft.Graph.EmailAddress { Name = "Ann", Address = "ann@source.example" } }
            };
            CalendarItem Calendar = Converter.Convert(new CalendarItem("ann@source.example", Event) { ItemID = "e1", ParentItemID = "calendar-id" },
                Param(CategoryType.Calendar, new Folder { CategoryType = CategoryType.Calendar, SourceID = "calendar-id", SourceName = "Calendar", DestinationID = "calendar-id" }));
            string Ics = ((ICalendar.CalendarEvent)Calendar.Item).ToString();
            // 14:30 in W. Europe Standard Time on 5 March 2021 is UTC+1, since summer time had not
            // begun, so the converter must write 13:30Z.
            Assert.Contains("DTSTART:20210305T133000Z\r\n", Ics);
            Assert.Contains("ORGANIZER;CN=\"Ann\":mailto:ann@source.example\r\n", Ics);
            // The event's ItemName is the folder's SourceName, "Calendar", not the event subject.
            Assert.Equal("Calendar", Calendar.ItemName);

            Microsoft.Graph.Contact Contact = new Microsoft.Graph.Contact
            {
                GivenName = "Bob",
                Surname = "Stone",
                DisplayName = "Bob Stone",
                EmailAddresses = new[] { new Microsoft.Graph.EmailAddress { Address = "bob@source.example" } },
                MobilePhone = "+1 555 0100",
                ParentFolderId = "contacts-id"
            };
            // The item has no ParentItemID, so the mapped "Contacts" parent can only come from the
            // contact's ParentFolderId, "contacts-id".
            ContactItem Card = Converter.Convert(new ContactItem("ann@source.example", Contact) { ItemID = "c1", ItemName = "Bob Stone" },
                Param(CategoryType.Contact, Mapped(CategoryType.Contact, "contacts-id", "Contacts")));
            string Vcf = ((VCard)Card.Item).ToString();
            // N lists family name, then given name, then three empty parts; MobilePhone must come
            // out as a TEL with TYPE=cell.
            Assert.Contains("N:Stone;Bob;;;\r\n", Vcf);
            Assert.Contains("EMAIL:bob@source.example\r\n", Vcf);
            Assert.Contains("TEL;TYPE=cell:+1 555 0100\r\n", Vcf);
            Assert.Equal("Contacts", Card.ParentItemID);
        }
    }
}
