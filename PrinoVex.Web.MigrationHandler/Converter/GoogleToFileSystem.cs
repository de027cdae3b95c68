/*
 * Converts Google data held as the Item of a migration item into file-system documents: Gmail
 * messages become raw MIME email text, Calendar events become iCalendar events, and Contacts
 * entries become version 4 vCards. Each Convert overload casts the source item, fills a new
 * document field by field, finds a destination folder through the base-class lookups
 * (GetEmailParentFolder, GetFolder or GetContactParentFolder), and returns a new item addressed to
 * converterParam.DestinationEmailID. Email and contact items fall back to "ROOT" when no folder is
 * found. Any exception raised along the way, including a failed cast, is rethrown as a
 * ConvertException that carries the inner exception.
 */
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1.Data;
using Google.Contacts;
using Google.GData.Contacts;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.FileSystem.Documents.VCards;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GData = Google.GData;
using ICalendar = PrinoVex.Web.FileSystem.Documents.ICalendar;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    using Google = global::Google;
    /// <summary>
    /// Supplies the Google-specific overrides of the three ProviderToFileSystem Convert methods;
    /// the base class provides the folder lookups they call.
    /// </summary>
    public class GoogleToFileSystem : ProviderToFileSystem
    {
        /// <summary>
        /// Member names are compared through ToString() with Gmail label IDs, so they must stay
        /// upper case and spelled exactly as the labels are.
        /// </summary>
        public enum EmailLabelIDs
        {
            IMPORTANT,
            UNREAD,
            STARRED,
            INBOX
        }

        private object _emailLabel;
        public object EmailLabel
        {
            get { return _emailLabel; }
            private set { _emailLabel = value; }
        }

        #region Email
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            EmailItem convertedEmailItem = null;
            try
            {
                // The Item must be a Gmail Message fetched with its Raw body; any other type
                // throws here and is wrapped below.
                Message gMessage = (Message)(SourceEmailItem).Item;
                // Raw is base64url, so '-' and '_' are mapped back to '+' and '/' for the standard
                // decoder.
                string base64String = gMessage.Raw.Replace('-', '+').Replace('_', '/');
                byte[] data = System.Convert.FromBase64String(base64String);
                // The decoded bytes are read as UTF-8 and the whole MIME text becomes the content
                // of the converted email.
                var result = Encoding.UTF8.GetString(data, 0, data.Length);
                var Subject = Helper.GetEmailSubject(result);
                // The chosen label becomes the source item's parent ID before the folder lookup
                // receives that item. A null LabelIds stays null through ?. and then fails inside
                // GetEmailLabelID.
                SourceEmailItem.ParentItemID = GetEmailLabelID(gMessage.LabelIds?.ToList());

                // Subject is passed by ref, so the lookup may replace it, and whatever it leaves
                // becomes the item name below.
                Folder parentFolder = GetEmailParentFolder(SourceEmailItem, converterParam, ref Subject);
                EmailItem tempConvertedEmail = new EmailItem(converterParam.DestinationEmailID, result) { ItemID = SourceEmailItem.ItemID };
                // A null or empty subject falls back to the source ItemID, so the item always gets
                // a name.
                tempConvertedEmail.ItemName = string.IsNullOrEmpty(Subject) ? SourceEmailItem.ItemID : Subject;

                tempConvertedEmail.ThreadID = gMessage.ThreadId;
                tempConvertedEmail.ItemDateTime = SourceEmailItem.ItemDateTime;
                tempConvertedEmail.SizeEstimate = SourceEmailItem.SizeEstimate;

                // With no matching folder the email is placed under the "ROOT" parent ID;
                // otherwise the folder's DestinationID is used.
                tempConvertedEmail.ParentItemID = parentFolder == null ? "ROOT" : parentFolder.DestinationID;
                convertedEmailItem = tempConvertedEmail;
            }
            catch (Exception ex)
            {
                // Decode, cast and lookup failures all surface as one ConvertException with
                // ErrorConvertingEmailItem.
                throw new ConvertException("Error convert email item", new Error(ErrorCode.ErrorConvertingEmailItem, ex));
            }
            return convertedEmailItem;
        }
        /// <summary>
        /// Picks one label in a fixed priority order: IMPORTANT, then UNREAD, STARRED and INBOX.
        /// For example, a message labelled UNREAD and INBOX returns "UNREAD".
        /// </summary>
        public string GetEmailLabelID(List<string> LabelIds)
        {
            if (LabelIds.Contains(EmailLabelIDs.IMPORTANT.ToString()))
            {
                return EmailLabelIDs.IMPORTANT.ToString();
            }
            else if (LabelIds.Contains(EmailLabelIDs.UNREAD.ToString()))
            {
                return EmailLabelIDs.UNREAD.ToString();
            }
            else if (LabelIds.Contains(EmailLabelIDs.STARRED.ToString()))
            {
                return EmailLabelIDs.STARRED.ToString();
            }
            else if (LabelIds.Contains(EmailLabelIDs.INBOX.ToString()))
            {
                return EmailLabelIDs.INBOX.ToString();
            }
            else
            {
                // With none of the four labels present, the first label in the list is used; an
                // empty list throws an out-of-range exception here.
                return LabelIds[0];
            }
        }
        #endregion

        #region Calendar
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            CalendarItem convertedCalendarItem = null;
            try
            {
                // The Item must be a Calendar v3 Event; a different type throws and is wrapped.
                Google.Apis.Calendar.v3.Data.Event googleEvent = (Google.Apis.Calendar.v3.Data.Event)(SourceCalendarItem).Item;
                ICalendar.CalendarEvent calendarEvent = new ICalendar.CalendarEvent();
                calendarEvent.Summary = googleEvent.Summary;
                calendarEvent.Location = googleEvent.Location;
                calendarEvent.Description = googleEvent.Description;
                calendarEvent.UID = googleEvent.ICalUID;
                // Sequence is nullable, so a missing value becomes an empty string.
                calendarEvent.Sequence = googleEvent.Sequence.ToString();

                // An all-day event keeps its yyyy-MM-dd date with hyphens removed, giving
                // yyyyMMdd. A timed event is converted to UTC and written as yyyyMMddTHHmmssZ. If
                // Start has neither value, the field ends up null.
                calendarEvent.StartDate = googleEvent.Start?.Date != null ? googleEvent.Start?.Date.Replace("-", "") : googleEvent.Start?.DateTime?.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                calendarEvent.EndDate = googleEvent.End?.Date != null ? googleEvent.End?.Date.Replace("-", "") : googleEvent.End?.DateTime?.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");

                // Created and Updated are read through .Value, so an event missing either
                // timestamp throws and the conversion fails.
                calendarEvent.CreatedDateTime = googleEvent.Created.Value.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                calendarEvent.LastModified = googleEvent.Updated.Value.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                // DateStamp records the time of conversion, not any time taken from the source
                // event.
                calendarEvent.DateStamp = DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ");
                // The organizer object is created only when the source organizer has an email
                // address.
                if (googleEvent.Organizer != null)
                {
                    if (googleEvent.Organizer.Email != null)
                    {
                        calendarEvent.Organizer = new ICalendar.Organizer();
                    }
                    calendarEvent.Organizer.CN = googleEvent.Organizer.DisplayName;
                    calendarEvent.Organizer.MailTo = googleEvent.Organizer.Email;
                }
                // The attendee list is created on first use, and each source attendee adds one
                // entry in source order.
                if (googleEvent.Attendees != null && googleEvent.Attendees.Count() > 0)
                {
                    if (calendarEvent.Attendees == null)
                    {
                        calendarEvent.Attendees = new List<ICalendar.EventAttendees>();
                    }
                    foreach (EventAttendee attendee in googleEvent.Attendees)
                    {
                        string participantStatus = null;
                        // An Optional value of null or false counts as required; only an explicit
                        // true yields NON-PARTICIPANT.
                        if (attendee.Optional != true)
                        {
                            participantStatus = "REQ-PARTICIPANT";
                        }
                        else
                        {
                            participantStatus = "NON-PARTICIPANT";
                        }

                        ICalendar.EventAttendees participant = new ICalendar.EventAttendees
                        {
                            CN = attendee.DisplayName,
                            MailTo = attendee.Email,
                            PartStatus = GetResponseStatus(attendee.ResponseStatus),
                            Role = participantStatus
                        };
                        calendarEvent.Attendees.Add(participant);
                    }
                }
                if (googleEvent.Transparency != null)
                {
                    // The source value is compared with the lower-cased OPAQUE name, and any other
                    // value maps to TRANSPARENT.
                    if (googleEvent.Transparency.ToString().Equals(ICalendar.Transparency.OPAQUE.ToString().ToLower()))
                    { calendarEvent.Transp = ICalendar.Transparency.OPAQUE; }
                    else
                    { calendarEvent.Transp = ICalendar.Transparency.TRANSPARENT; }
                }
                /// Map The status field        
                if (googleEvent.Status != null)
                {
                    // Only the three listed status strings are mapped; any other value leaves
                    // Status at its default.
                    switch (googleEvent.Status)
                    {
                        case "confirmed":
                            calendarEvent.Status = ICalendar.EventStatus.CONFIRMED;
                            break;
                        case "cancelled":
                            calendarEvent.Status = ICalendar.EventStatus.CANCELLED;
                            break;
                        case "tentative":
                            calendarEvent.Status = ICalendar.EventStatus.TENTATIVE;
                            break;
                    }
                }

                if (googleEvent.Visibility != null)
                {
                    // "public" and "private" map directly, and every other value, including
                    // "default", maps to CONFIDENTIAL.
                    if (googleEvent.Visibility.Equals(ICalendar.Visibility.PUBLIC.ToString().ToLower()))
                    { calendarEvent.Visibility = ICalendar.Visibility.PUBLIC; }
                    else if (googleEvent.Visibility.Equals(ICalendar.Visibility.PRIVATE.ToString().ToLower()))
                    { calendarEvent.Visibility = ICalendar.Visibility.PRIVATE; }
                    else
                    { calendarEvent.Visibility = ICalendar.Visibility.CONFIDENTIAL; }
                }

                CalendarItem tempConvertedCalendar = new CalendarItem(converterParam.DestinationEmailID, calendarEvent);
                // The converted event is named after the source item's ParentItemID rather than
                // after the event itself.
                tempConvertedCalendar.ItemName = SourceCalendarItem.ParentItemID;

                {
                    // A parent is looked up only when the organizer has an email address;
                    // otherwise ParentItemID keeps whatever the constructor set.
                    if (googleEvent.Organizer != null && googleEvent.Organizer.Email != null)
                    {
                        Folder parentFolder = GetFolder(googleEvent.Organizer.Email, converterParam);
                        tempConvertedCalendar.ParentItemID = parentFolder?.SourceID;
                    }
                }

                convertedCalendarItem = tempConvertedCalendar;
            }
            catch (Exception ex)
            {
                // Failures are wrapped the same way as in the email path, with the same error
                // code.
                throw new ConvertException("Error convert calendar item", new Error(ErrorCode.ErrorConvertingEmailItem, ex));
            }
            return convertedCalendarItem;
        }
        /// <summary>
        /// Maps a status string onto the event-status enum; null and any unlisted string return
        /// NEEDS_ACTION.
        /// </summary>
        private ICalendar.EventStatus GetResponseStatus(string SourceStatus)
        {
            switch (SourceStatus)
            {
                case "confirmed":
                    return ICalendar.EventStatus.CONFIRMED;
                case "cancelled":
                    return ICalendar.EventStatus.CANCELLED;
                case "tentative":
                    return ICalendar.EventStatus.TENTATIVE;
                default:
                    return ICalendar.EventStatus.NEEDS_ACTION;
            }
        }
        #endregion

        #region Contact
        public override ContactItem Convert(ContactItem ContactItem, ConverterParam converterParam)
        {
            ContactItem convertedContactItem = null;
            try
            {
                // The Item must be a Google Contacts Contact; Name and ContactEntry are
                // dereferenced without null checks below.
                Contact cGoogleContact = (Contact)(ContactItem).Item;
                VCard card = new VCard(VCardVersion.V4);
                // Only the first organization is carried over, and any later ones are dropped.
                if (cGoogleContact.Organizations.Count() > 0)
                {
                    card.Organization = cGoogleContact.Organizations[0].Name;
                    card.JobTitle = cGoogleContact.Organizations[0].Title;
                    card.Department = cGoogleContact.Organizations[0].Department;
                }
                card.Prefix = cGoogleContact.Name.NamePrefix;
                card.FirstName = cGoogleContact.Name.GivenName;
                card.MiddleName = cGoogleContact.Name.AdditionalName;
                card.LastName = cGoogleContact.Name.FamilyName;
                card.Suffix = cGoogleContact.Name.NameSuffix;
                card.FullName = cGoogleContact.Name.FullName;
                card.NickName = cGoogleContact.ContactEntry.Nickname;
                card.BirthDate = cGoogleContact.ContactEntry.Birthday?.Replace("-", "");
                card.Note = cGoogleContact.Content;
                // Only websites whose Rel contains "home" or "work" are kept. "home-page" already
                // contains "home", and a Rel containing both words lands in HomePage.
                foreach (Website webAddress in cGoogleContact.ContactEntry?.Websites)
                {
                    if (webAddress.Rel != null)
                    {
                        if (webAddress.Rel.Contains("home") || webAddress.Rel.Contains("home-page"))
                        {
                            card.HomePage.Add(webAddress.Href);
                        }
                        else if (webAddress.Rel.Contains("work"))
                        {
                            card.WorkPage.Add(webAddress.Href);
                        }
                    }
                }

                if (cGoogleContact.Emails != null && cGoogleContact.Emails.Count() > 0)
                {
                    foreach (GData.Extensions.EMail email in cGoogleContact.Emails)
                    {
                        // Every address is added in source order, and its type is not kept.
                        card.Email.Add(email.Address);
                    }
                }

                #region PhonenumberMap
                if (cGoogleContact.Phonenumbers != null && cGoogleContact.Phonenumbers.Count() > 0)
                {
                    // For each vCard phone slot, the first number with the matching Google rel is
                    // taken and its spaces are removed, so "12 34" becomes "1234". If there is no
                    // match, the slot's Number is null.
                    card.WorkContact.Number = cGoogleContact.Phonenumbers.Where(number => number.Rel == "http://schemas.google.com/g/2005#work")
                                                                            .Select(number => number.Value).FirstOrDefault()?.Replace(" ", "");
                    card.HomeContact.Number = cGoogleContact.Phonenumbers.Where(number => number.Rel == "http://schemas.google.com/g/2005#home")
                                                                            .Select(number => number.Value).FirstOrDefault()?.Replace(" ", "");
                    card.Mobile.Number = cGoogleContact.Phonenumbers.Where(number => number.Rel == "http://schemas.google.com/g/2005#mobile")
                                                                            .Select(number => number.Value).FirstOrDefault()?.Replace(" ", "");
                    card.HomeFax.Number = cGoogleContact.Phonenumbers.Where(number => number.Rel == "http://schemas.google.com/g/2005#home_fax")
                                                                            .Select(number => number.Value).FirstOrDefault()?.Replace(" ", "");
                    card.WorkFax.Number = cGoogleContact.Phonenumbers.Where(number => number.Rel == "http://schemas.google.com/g/2005#work_fax")
                                                                            .Select(number => number.Value).FirstOrDefault()?.Replace(" ", "");
                    // Pager takes the first number tagged either pager or work_pager, whichever
                    // comes first in the source list.
                    card.Pager.Number = cGoogleContact.Phonenumbers.Where(number => number.Rel == "http://schemas.google.com/g/2005#pager" ||
                    number.Rel == "http://schemas.google.com/g/2005#work_pager")
                               .Select(number => number.Value).FirstOrDefault()?.Replace(" ", "");
                }
                #endregion

                #region AdressMap
                if (cGoogleContact.PostalAddresses != null && cGoogleContact.PostalAddresses.Count() > 0)
                {
                    // Only the first work and first home address are used, and addresses with any
                    // other rel are ignored.
                    var workAddress = cGoogleContact.PostalAddresses.Where(address => address.Rel == "http://schemas.google.com/g/2005#work").FirstOrDefault();
                    if (workAddress != null)
                    {
                        card.WorkAddress.City = workAddress.City;
                        card.WorkAddress.Country = workAddress.Country;
                        // StreetAddress receives the whole formatted address, not only the street
                        // line.
                        card.WorkAddress.StreetAddress = workAddress.FormattedAddress;
                        card.WorkAddress.PostalCode = workAddress.Postcode;
                        card.WorkAddress.State = workAddress.Region;
                    }
                    var homeAddress = cGoogleContact.PostalAddresses.Where(address => address.Rel == "http://schemas.google.com/g/2005#home").FirstOrDefault();
                    if (homeAddress != null)
                    {
                        card.HomeAddress.City = homeAddress.City;
                        card.HomeAddress.Country = homeAddress.Country;
                        card.HomeAddress.StreetAddress = homeAddress.FormattedAddress;
                        card.HomeAddress.PostalCode = homeAddress.Postcode;
                        card.HomeAddress.State = homeAddress.Region;
                    }
                }
                #endregion

                #region Custom note field
                // Collects fields that have no vCard property, one line each, and appends them to
                // the note below.
                StringBuilder ContactDetails = new StringBuilder();

                if (cGoogleContact.Name.GivenNamePhonetics != null)
                {
                    ContactDetails.AppendLine(" Phonetic First - " + cGoogleContact.Name.GivenNamePhonetics);
                }
                if (cGoogleContact.Name.AdditionalNamePhonetics != null)
                {
                    ContactDetails.AppendLine(" Phonetic Middle - " + cGoogleContact.Name.AdditionalNamePhonetics);
                }
                if (cGoogleContact.Name.FamilyNamePhonetics != null)
                {
                    ContactDetails.AppendLine(" Phonetic Last - " + cGoogleContact.Name.FamilyNamePhonetics);
                }

                if (cGoogleContact.ContactEntry.Relations != null && cGoogleContact.ContactEntry.Relations.Count > 0)
                {
                    foreach (Relation relation in cGoogleContact.ContactEntry.Relations)
                    {
                        if (relation.Rel != null)
                        {
                            // Each relation is written as its raw Rel string and its value;
                            // relations without a Rel are skipped.
                            ContactDetails.AppendLine(" " + relation.Rel + " - " + relation.Value);
                        }
                    }
                }

                if (cGoogleContact.ContactEntry.Events != null && cGoogleContact.ContactEntry.Events.Count > 0)
                {
                    foreach (GData.Contacts.Event contactEvent in cGoogleContact.ContactEntry.Events)
                    {
                        if (contactEvent.Relation != null)
                        {
                            // The two checks are independent, so a relation string containing both
                            // "anniversary" and "other" writes two lines. Dates are formatted with
                            // the current culture's short date pattern.
                            if (contactEvent.Relation.Contains("anniversary"))
                            {
                                ContactDetails.AppendLine(" Anniversary - " + contactEvent.When.StartTime.ToShortDateString());
                            }
                            if (contactEvent.Relation.Contains("other"))
                            {
                                ContactDetails.AppendLine(" other event - " + contactEvent.When.StartTime.ToShortDateString());
                            }
                        }
                    }
                }

                // The note is extended only when at least one extra field was collected, so
                // contacts without one keep their note unchanged.
                if (ContactDetails.Length > 0)
                {
                    string newLine = Environment.NewLine;
                    // Produces the original note, a dashed separator, a heading line, a blank line
                    // and then the collected lines.
                    card.Note = card.Note + newLine + "--------------------------------" + newLine + " VCF UnSupported Fields " + newLine + newLine + ContactDetails;
                }
                #endregion

                Folder parentFolder = null;
                var contactFileName = ContactItem.ItemName;
                // When the contact belongs to groups, the last membership's HRef becomes the
                // parent ID used for the folder lookup.
                if (cGoogleContact.GroupMembership != null && cGoogleContact.GroupMembership.Count > 0)
                { ContactItem.ParentItemID = cGoogleContact.GroupMembership[cGoogleContact.GroupMembership.Count - 1].HRef; }
                else
                {
                    // Without group membership, a default group ID is built from the user's
                    // address with '@' written as %40. An address without '@' throws an
                    // out-of-range exception at userIDparts[1].
                    string[] userIDparts = ContactItem.UserEmailID.Split('@');
                    string parentGroupID = "http://www.google.com/m8/feeds/groups/" + userIDparts[0]
                        + "%40" + userIDparts[1] + "/base/6";
#pragma warning disable CS0618 // Type or member is obsolete
                    ContactItem.ParentItemID = parentGroupID;
#pragma warning restore CS0618 // Type or member is obsolete
                }
                // contactFileName starts as the source item name and is passed by ref. Whatever the
                // lookup leaves in it becomes the converted item's name.
                parentFolder = GetContactParentFolder(ContactItem, converterParam, ref contactFileName);

                // Partial-data flag, date, ID, path and photo bytes are copied from the source
                // item; only the name and parent come from the folder lookup.
                ContactItem tempConvertedContact = new ContactItem(converterParam.DestinationEmailID, card)
                {
                    IsPartialData = ContactItem.IsPartialData,
                    ItemDateTime = ContactItem.ItemDateTime,
                    ItemID = ContactItem.ItemID,
                    ItemName = contactFileName,
                    ParentItemID = parentFolder == null ? "ROOT" : parentFolder.DestinationID,
                    Path = ContactItem.Path,
                    Photobytes = ContactItem.Photobytes
                };

                convertedContactItem = tempConvertedContact;
            }
            catch (Exception ex)
            {
                // Contact failures are wrapped the same way, with the same error code as the other
                // two conversions.
                throw new ConvertException("Error convert contact item", new Error(ErrorCode.ErrorConvertingEmailItem, ex));
            }
            return convertedContactItem;
        }
        #endregion

    }
}
