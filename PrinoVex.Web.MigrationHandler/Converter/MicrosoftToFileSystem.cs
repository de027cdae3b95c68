/*
 * Converts items read from a Microsoft source into file-system destination items: an EWS message
 * becomes its MIME text, a Graph event becomes an iCalendar CalendarEvent, and a Graph contact
 * becomes a version 4 VCard. Each Convert casts the source item's Item to the expected library
 * type and builds the payload. It then asks the base class's parent-folder lookup for the parent,
 * passing the file name by ref so the lookup can change it. Any exception inside a Convert,
 * including a wrong cast or an unknown time zone, is rethrown as a ConvertException carrying the
 * original.
 */
using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.FileSystem.Documents.VCards;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICalendar = PrinoVex.Web.FileSystem.Documents.ICalendar;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    /// <summary>
    /// Converts Microsoft 365 mail (EWS messages), events and contacts (Graph) into the files of a
    /// file system destination: MIME text, iCalendar events and vCards.
    /// </summary>
    public class MicrosoftToFileSystem : ProviderToFileSystem
    {
        #region Email
        /// <summary>
        /// The subject comes from the MIME headers, not the EWS Subject property, and the ItemID
        /// stands in when it is empty, so each message gets a name.
        /// </summary>
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            try
            {
                // The cast throws unless the item holds an EWS EmailMessage, and a missing
                // MimeContent throws on the next line; both end in the ConvertException below.
                EmailMessage SourceMessage = (EmailMessage)SourceEmailItem.Item;
                string MimeText = Encoding.UTF8.GetString(SourceMessage.MimeContent.Content);
                string Subject = Helper.GetEmailSubject(MimeText);
                // Microsoft mail keeps real folder IDs, so the source parent is looked up as it is.
                Folder ParentFolder = GetEmailParentFolder(SourceEmailItem, converterParam, ref Subject);
                // Without a resolved parent folder the message goes to "ROOT", otherwise to the
                // folder's destination ID; ThreadID prefers the item's own and falls back to the
                // EWS conversation ID.
                return new EmailItem(converterParam.DestinationEmailID, MimeText)
                {
                    ItemID = SourceEmailItem.ItemID,
                    ItemName = string.IsNullOrEmpty(Subject) ? SourceEmailItem.ItemID : Subject,
                    ThreadID = SourceEmailItem.ThreadID ?? SourceMessage.ConversationId?.UniqueId,
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ParentItemID = ParentFolder == null ? "ROOT" : ParentFolder.DestinationID
                };
            }
            catch (Exception ex)
            {
                // The caught exception is kept inside the Error, so the cause reaches the caller.
                throw new ConvertException("Error convert email item", new Error(ErrorCode.ErrorConvertingEmailItem, ex));
            }
        }
        #endregion

        #region Calendar
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            try
            {
                // Created, modified and stamp times are written in UTC in the iCalendar basic
                // form; start and end go through GetCalendarDate because Graph gives them as
                // zone-local strings.
                Microsoft.Graph.Event SourceEvent = (Microsoft.Graph.Event)SourceCalendarItem.Item;
                // Only ShowAs Free makes the event transparent; Normal or missing sensitivity is
                // public, Private is private, and any other value is confidential.
                ICalendar.CalendarEvent calendarEvent = new ICalendar.CalendarEvent
                {
                    Summary = SourceEvent.Subject,
                    Location = SourceEvent.Location?.DisplayName,
                    Description = SourceEvent.Body?.Content,
                    UID = SourceEvent.ICalUId,
                    StartDate = GetCalendarDate(SourceEvent.Start, SourceEvent.OriginalStartTimeZone, SourceEvent.IsAllDay == true),
                    EndDate = GetCalendarDate(SourceEvent.End, SourceEvent.OriginalEndTimeZone, SourceEvent.IsAllDay == true),
                    CreatedDateTime = SourceEvent.CreatedDateTime?.UtcDateTime.ToString("yyyyMMddTHHmmssZ"),
                    LastModified = SourceEvent.LastModifiedDateTime?.UtcDateTime.ToString("yyyyMMddTHHmmssZ"),
                    DateStamp = DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ"),
                    Transp = SourceEvent.ShowAs == Microsoft.Graph.FreeBusyStatus.Free ? ICalendar.Transparency.TRANSPARENT : ICalendar.Transparency.OPAQUE,
                    Status = SourceEvent.IsCancelled == true ? ICalendar.EventStatus.CANCELLED : ICalendar.EventStatus.CONFIRMED,
                    Visibility = SourceEvent.Sensitivity == Microsoft.Graph.Sensitivity.Normal || SourceEvent.Sensitivity == null ? ICalendar.Visibility.PUBLIC
                        : SourceEvent.Sensitivity == Microsoft.Graph.Sensitivity.Private ? ICalendar.Visibility.PRIVATE : ICalendar.Visibility.CONFIDENTIAL
                };
                // The organizer is set only when Graph gives an email address.
                if (SourceEvent.Organizer?.EmailAddress != null)
                {
                    calendarEvent.Organizer = new ICalendar.Organizer { CN = SourceEvent.Organizer.EmailAddress.Name, MailTo = SourceEvent.Organizer.EmailAddress.Address };
                }
                // Attendees stays null when the source has none; each response maps through
                // GetResponseStatus.
                calendarEvent.Attendees = SourceEvent.Attendees?.Select(attendee => new ICalendar.EventAttendees
                {
                    CN = attendee.EmailAddress?.Name,
                    MailTo = attendee.EmailAddress?.Address,
                    PartStatus = GetResponseStatus(attendee.Status?.Response),
                    Role = attendee.Type == Microsoft.Graph.AttendeeType.Optional ? "NON-PARTICIPANT" : "REQ-PARTICIPANT"
                }).ToList();

                // The calendar file is named after the source calendar, which the folder gives.
                string CalendarFileName = null;
                // Unlike mail and contacts, the parent is the folder's source ID, and the name is
                // whatever the lookup puts into CalendarFileName, which starts null.
                Folder ParentFolder = GetParentFolder(SourceCalendarItem, converterParam, ref CalendarFileName);
                return new CalendarItem(converterParam.DestinationEmailID, calendarEvent)
                {
                    ItemID = SourceCalendarItem.ItemID,
                    ItemName = CalendarFileName,
                    ItemDateTime = SourceCalendarItem.ItemDateTime,
                    ParentItemID = ParentFolder?.SourceID
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert calendar item", new Error(ErrorCode.ErrorConvertingEmailItem, ex));
            }
        }

        /// <summary>
        /// A Graph date in its time zone as iCalendar text: UTC for a timed event, the date alone
        /// for an all-day event.
        /// </summary>
        private static string GetCalendarDate(Microsoft.Graph.DateTimeTimeZone Date, string OriginalTimeZone, bool IsAllDay)
        {
            // A missing date gives null, leaving that iCalendar field unset.
            if (Date?.DateTime == null)
            {
                return null;
            }
            // Invariant culture makes parsing independent of the server locale; the Kind is reset
            // to Unspecified below so ConvertTimeToUtc reads the value as local to Zone.
            DateTime Local = DateTime.Parse(Date.DateTime, System.Globalization.CultureInfo.InvariantCulture);
            if (IsAllDay)
            {
                // An all-day date keeps its local calendar day with no time or zone, so no UTC
                // shift can move it to another day.
                return Local.ToString("yyyyMMdd");
            }
            // The date's own zone wins over the event's original zone, with UTC as the last
            // fallback; an ID the system does not know makes FindSystemTimeZoneById throw and
            // fails the conversion.
            string TimeZoneID = Date.TimeZone ?? OriginalTimeZone ?? "UTC";
            TimeZoneInfo Zone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneID);
            // Example: 09:30:00 in a zone two hours ahead of UTC becomes 07:30:00 followed by Z.
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(Local, DateTimeKind.Unspecified), Zone).ToString("yyyyMMddTHHmmssZ");
        }

        /// <summary>
        /// Maps an attendee's Graph response to the status used for the attendee; a null or
        /// unlisted response gives NEEDS_ACTION.
        /// </summary>
        private static ICalendar.EventStatus GetResponseStatus(Microsoft.Graph.ResponseType? Response)
        {
            switch (Response)
            {
                // The organizer's own response counts as accepted.
                case Microsoft.Graph.ResponseType.Accepted:
                case Microsoft.Graph.ResponseType.Organizer:
                    return ICalendar.EventStatus.CONFIRMED;
                case Microsoft.Graph.ResponseType.Declined:
                    return ICalendar.EventStatus.CANCELLED;
                case Microsoft.Graph.ResponseType.TentativelyAccepted:
                    return ICalendar.EventStatus.TENTATIVE;
                default:
                    return ICalendar.EventStatus.NEEDS_ACTION;
            }
        }
        #endregion

        #region Contact
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam converterParam)
        {
            try
            {
                // Title becomes the name prefix and Generation the suffix; a missing birthday
                // leaves BirthDate null, otherwise it is written as yyyyMMdd.
                Microsoft.Graph.Contact SourceContact = (Microsoft.Graph.Contact)SourceContactItem.Item;
                VCard card = new VCard(VCardVersion.V4)
                {
                    Prefix = SourceContact.Title,
                    FirstName = SourceContact.GivenName,
                    MiddleName = SourceContact.MiddleName,
                    LastName = SourceContact.Surname,
                    Suffix = SourceContact.Generation,
                    FullName = SourceContact.DisplayName,
                    NickName = SourceContact.NickName,
                    BirthDate = SourceContact.Birthday?.ToString("yyyyMMdd"),
                    Note = SourceContact.PersonalNotes,
                    Organization = SourceContact.CompanyName,
                    JobTitle = SourceContact.JobTitle,
                    Department = SourceContact.Department
                };
                // Only the business home page is copied, and a null one adds nothing.
                if (SourceContact.BusinessHomePage != null)
                {
                    card.WorkPage.Add(SourceContact.BusinessHomePage);
                }
                // Null addresses are dropped and a missing list adds nothing; of the phone lists
                // only the first business and first home number are kept.
                card.Email.AddRange(SourceContact.EmailAddresses?.Select(email => email.Address).Where(address => address != null) ?? new string[0]);
                card.WorkContact.Number = SourceContact.BusinessPhones?.FirstOrDefault();
                card.HomeContact.Number = SourceContact.HomePhones?.FirstOrDefault();
                card.Mobile.Number = SourceContact.MobilePhone;
                // SetAddress skips a null Graph address, leaving the card's address as
                // constructed.
                SetAddress(card.WorkAddress, SourceContact.BusinessAddress);
                SetAddress(card.HomeAddress, SourceContact.HomeAddress);

                // Microsoft contacts keep their folder in ParentFolderId.
                SourceContactItem.ParentItemID = SourceContactItem.ParentItemID ?? SourceContact.ParentFolderId;
                // The file name starts as the item's name, or its ID when the name is empty; the
                // folder lookup may replace it through ref.
                string ContactFileName = string.IsNullOrEmpty(SourceContactItem.ItemName) ? SourceContactItem.ItemID : SourceContactItem.ItemName;
                Folder ParentFolder = GetContactParentFolder(SourceContactItem, converterParam, ref ContactFileName);
                // Partial-data state and photo bytes come from the source item, not from the Graph
                // contact.
                return new ContactItem(converterParam.DestinationEmailID, card)
                {
                    IsPartialData = SourceContactItem.IsPartialData,
                    ItemDateTime = SourceContactItem.ItemDateTime,
                    ItemID = SourceContactItem.ItemID,
                    ItemName = ContactFileName,
                    ParentItemID = ParentFolder == null ? "ROOT" : ParentFolder.DestinationID,
                    Path = SourceContactItem.Path,
                    Photobytes = SourceContactItem.Photobytes
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert contact item", new Error(ErrorCode.ErrorConvertingEmailItem, ex));
            }
        }

        /// <summary>
        /// Copies the five address parts only when a source address exists; CountryOrRegion goes
        /// into Country.
        /// </summary>
        private static void SetAddress(VCardAddress Address, Microsoft.Graph.PhysicalAddress Source)
        {
            if (Source != null)
            {
                Address.StreetAddress = Source.Street;
                Address.City = Source.City;
                Address.State = Source.State;
                Address.PostalCode = Source.PostalCode;
                Address.Country = Source.CountryOrRegion;
            }
        }
        #endregion
    }
}
