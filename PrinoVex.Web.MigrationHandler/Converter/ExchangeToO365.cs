/*
 * Converts items read through Exchange Web Services (mail messages, folders, calendar appointments
 * and contacts) into Microsoft Graph objects, each wrapped in the program's common item types and
 * addressed to the mailbox in ConverterParam.DestinationEmailID. Each Convert overload casts the
 * source item's Item, copies or maps its fields, and resolves the destination parent through
 * GetFolder, falling back to the "ROOT" marker when no folder is found. Problems that should not
 * stop an item, such as an unreadable end time zone, birthday or recurrence, are collected as
 * Error values and attached with Helper.AddWarningErrortoItem. Any other exception is rethrown as
 * a ConvertException. The calendar path calls SetRecurrence, which picks a pattern by the
 * recurrence's runtime type name and uses the small Set* helpers to fill days, first day of week
 * and week index.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    /// <summary>
    /// Converter from Exchange (EWS) item types to Microsoft Graph item types. The class declares
    /// no fields, so each call works only on its arguments and on what the inherited GetFolder and
    /// GetMappingResourceEmail return.
    /// </summary>
    public class ExchangeToO365 : BaseConverter
    {
        /// <summary>
        /// Builds a new EWS EmailMessage from the source message's MIME content rather than copying
        /// fields one by one, then sets read state, categories, flag and the delivery and submit
        /// times. Returns null when the source item holds no message. Any failure, including a
        /// source Item that is not an EmailMessage, surfaces as a ConvertException.
        /// </summary>
        public override PrinoVex.Web.Common.EmailItem Convert(PrinoVex.Web.Common.EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            PrinoVex.Web.Common.EmailItem outlook = null;
            EmailMessage email = null;
            EmailMessage esource = null;
            try
            {
                // A missing payload is treated as nothing to convert. The caller gets null, not an
                // exception.
                if (SourceEmailItem.Item == null)
                {
                    return null;
                }
                // A direct cast, so an Item of any other type throws InvalidCastException here.
                // The catch block below turns that into a ConvertException.
                esource = (EmailMessage)SourceEmailItem.Item;
                // The MIME content carries the full message (headers, body and attachments) into
                // the new object. IsRead has to be copied separately because it is not taken from
                // the MIME stream here. The new ExchangeService only gives the EmailMessage
                // constructor the service object it requires.
                email = new EmailMessage(new ExchangeService()) { MimeContent = esource.MimeContent, IsRead = esource.IsRead };

                // Categories are copied only when present, so a null source list leaves the new
                // message's categories unset.
                if (esource.Categories != null)
                    email.Categories = esource.Categories;
                // For any message that is not a draft, the value "1" is written to the
                // message-flags MAPI property. Drafts get no value written.
                if (!esource.IsDraft)
                    email.SetExtendedProperty(new ExtendedPropertyDefinition((int)Common.MapiPropertyFlag.PR_MESSAGE_FLAGS, MapiPropertyType.Integer), "1");
                // The follow-up flag is always reset to NotFlagged, whatever the source flag was.
                email.Flag = new Flag();
                email.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                // The received and sent times are converted to UTC before they are written as
                // SystemTime MAPI properties. This lets the destination keep the original
                // timestamps instead of the time of import.
                email.SetExtendedProperty(new ExtendedPropertyDefinition((int)Common.MapiPropertyFlag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyType.SystemTime), esource.DateTimeReceived.ToUniversalTime());
                email.SetExtendedProperty(new ExtendedPropertyDefinition((int)Common.MapiPropertyFlag.PR_CLIENT_SUBMIT_TIME, MapiPropertyType.SystemTime), esource.DateTimeSent.ToUniversalTime());

                // Looks up the destination folder mapped to the source parent ID. A null result is
                // handled on the next lines.
                var DestinationFolder = GetFolder(SourceEmailItem.ParentItemID, ConverterParam);

                // The source ItemID, ThreadID, size estimate and item time are carried over
                // unchanged, so the destination item can be matched back to its source.
                PrinoVex.Web.Common.EmailItem oitem = new PrinoVex.Web.Common.EmailItem(ConverterParam.DestinationEmailID, email) { ItemID = SourceEmailItem.ItemID };
                // "ROOT" is the fallback parent whenever no mapped folder exists.
                oitem.ParentItemID = (DestinationFolder == null) ? "ROOT" : DestinationFolder.DestinationID;
                oitem.ThreadID = SourceEmailItem.ThreadID;
                oitem.SizeEstimate = SourceEmailItem.SizeEstimate;
                oitem.ItemDateTime = SourceEmailItem.ItemDateTime;
                {
                    outlook = oitem;
                }

            }
            catch (Exception ex)
            {
                // Every exception, whatever its type, is wrapped in ConvertException with
                // ErrorCode.ConvertException, and the original exception is kept inside the Error.
                throw new ConvertException("Error convert email item", new Common.Error(Common.ErrorCode.ConvertException, ex));
            }


            return outlook;
        }
        /// <summary>
        /// Creates a Graph folder object of the kind matching the source FolderType (Mail, Calendar
        /// or Contacts) under the same display name. The parent is resolved through GetFolder,
        /// first for the source parent and then for "ROOT". Any other folder type returns null
        /// without an exception.
        /// </summary>
        public override PrinoVex.Web.Common.FolderItem Convert(PrinoVex.Web.Common.FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            PrinoVex.Web.Common.FolderItem outlook = null;
            PrinoVex.Web.DataProvider.Model.User.Folder folder = null;
            try
            {
                string folderName = SourceFolderItem.ItemName;
                // Only three folder types map to a Graph object. For every other FolderType,
                // outlook stays null and the parent lookup below is skipped.
                switch (SourceFolderItem.FolderType)
                {
                    case Common.FolderType.Mail:
                        outlook = new PrinoVex.Web.Common.FolderItem(ConverterParam.DestinationEmailID, new Microsoft.Graph.MailFolder() { DisplayName = folderName });
                        break;
                    case Common.FolderType.Calendar:
                        // A Graph Calendar uses Name rather than DisplayName. The FolderType set
                        // in this initializer is overwritten with the same value at the shared
                        // assignment below.
                        outlook = new PrinoVex.Web.Common.FolderItem(ConverterParam.DestinationEmailID, new Microsoft.Graph.Calendar() { Name = folderName }) { FolderType = PrinoVex.Web.Common.FolderType.Calendar };
                        break;
                    case Common.FolderType.Contacts:
                        outlook = new PrinoVex.Web.Common.FolderItem(ConverterParam.DestinationEmailID, new Microsoft.Graph.ContactFolder() { DisplayName = folderName });
                        break;
                    default:
                        break;
                }
                if (outlook != null)
                {
                    // There are two lookups. If the source parent has no mapping, the folder
                    // mapped to "ROOT" is tried. If that also returns null, the literal "ROOT" is
                    // stored as the parent ID.
                    folder = GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
                    if (folder == null)
                    {
                        folder = GetFolder("ROOT", ConverterParam);
                    }
                    outlook.FolderType = SourceFolderItem.FolderType;
                    // ItemName is set explicitly from the source name, because the Graph object's
                    // own name property is not read back here.
                    outlook.ItemName = folderName;
                    outlook.ParentItemID = (folder == null) ? "ROOT" : folder.DestinationID;

                }


            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.ConvertException, ex));
            }


            return outlook;
        }
        /// <summary>
        /// Maps an EWS Appointment to a Graph Event field by field: subject, location, organizer,
        /// attendees, body, times and time zones, sensitivity, free/busy, importance, reminder,
        /// file attachments and recurrence. The event is wrapped in a CalendarItem placed under the
        /// mapped parent folder. A failing end time zone or recurrence is recorded as a warning on
        /// the item instead of aborting the conversion. Other failures become a ConvertException.
        /// </summary>
        public override PrinoVex.Web.Common.CalendarItem Convert(PrinoVex.Web.Common.CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            PrinoVex.Web.Common.CalendarItem calendarItem = null;
            // Collects the non-fatal errors from the end time zone and from SetRecurrence. The
            // list is attached to the item once conversion is done.
            List<PrinoVex.Web.Common.Error> RecuuranceError = new List<PrinoVex.Web.Common.Error>();
            PrinoVex.Web.DataProvider.Model.User.Folder parentFolder = null;
            try
            {
                // A direct cast, so a source Item that is not an Appointment throws here and is
                // reported as a ConvertException.
                Microsoft.Exchange.WebServices.Data.Appointment sourceEvent = (Microsoft.Exchange.WebServices.Data.Appointment)SourceCalendarItem.Item;
                var DestinationEvent = new Event();
                DestinationEvent.Subject = sourceEvent.Subject;
                // EWS holds the location as a plain string. A Graph Location object is created
                // only when that string is non-null.
                if (sourceEvent.Location != null)
                {
                    DestinationEvent.Location = new Microsoft.Graph.Location();
                    DestinationEvent.Location.DisplayName = sourceEvent.Location;
                }
                // Only the organizer's address is copied. The organizer's name is not set on the
                // Graph recipient.
                if (sourceEvent.Organizer != null)
                {
                    DestinationEvent.Organizer = new Recipient();
                    DestinationEvent.Organizer.EmailAddress = new Microsoft.Graph.EmailAddress();
                    DestinationEvent.Organizer.EmailAddress.Address = sourceEvent.Organizer.Address;
                }
                DestinationEvent.IsAllDay = sourceEvent.IsAllDayEvent;


                // Required attendees are added first, then optional ones, so the Graph list keeps
                // that order and tags each entry with its type.
                List<Microsoft.Graph.Attendee> attendees = new List<Microsoft.Graph.Attendee>();
                if (sourceEvent.RequiredAttendees != null)
                {

                    foreach (var req in sourceEvent.RequiredAttendees)
                    {
                        Microsoft.Graph.Attendee attendee = new Microsoft.Graph.Attendee();
                        attendee.EmailAddress = new Microsoft.Graph.EmailAddress();
                        // The display name is always copied. The address is filled only when the
                        // source address is non-null, so an attendee without an address keeps a
                        // null Address.
                        attendee.EmailAddress.Name = req.Name;
                        if (req.Address != null)
                        {
                            // The address is replaced by the mapped resource email. When the
                            // mapping returns null or an empty string, the original address is
                            // used instead.
                            attendee.EmailAddress.Address = GetMappingResourceEmail(req.Address);
                            if (string.IsNullOrEmpty(attendee.EmailAddress.Address))
                            {
                                attendee.EmailAddress.Address = req.Address;
                            }
                        }
                        attendee.Type = AttendeeType.Required;
                        attendees.Add(attendee);
                    }
                }
                if (sourceEvent.OptionalAttendees != null)
                {

                    foreach (var opt in sourceEvent.OptionalAttendees)
                    {
                        Microsoft.Graph.Attendee attendee = new Microsoft.Graph.Attendee();
                        attendee.EmailAddress = new Microsoft.Graph.EmailAddress();
                        attendee.EmailAddress.Name = opt.Name;
                        if (opt.Address != null)
                        {
                            // Same rule as for required attendees: use the mapped address when it
                            // is non-empty, otherwise keep the source address.
                            attendee.EmailAddress.Address = GetMappingResourceEmail(opt.Address);
                            if (string.IsNullOrEmpty(attendee.EmailAddress.Address))
                            {
                                attendee.EmailAddress.Address = opt.Address;
                            }
                        }
                        attendee.Type = AttendeeType.Optional;
                        attendees.Add(attendee);
                    }
                }
                DestinationEvent.Attendees = attendees;
                if (sourceEvent.Body != null)
                {
                    DestinationEvent.Body = new ItemBody();
                    // Assigns the EWS body directly as the content string. The content type is set
                    // only for the "HTML" and "Text" body types. Any other name leaves ContentType
                    // unset.
                    DestinationEvent.Body.Content = sourceEvent.Body;
                    switch (sourceEvent.Body.BodyType.ToString())
                    {
                        case "HTML":
                            DestinationEvent.Body.ContentType = Microsoft.Graph.BodyType.Html;
                            break;
                        case "Text":
                            DestinationEvent.Body.ContentType = Microsoft.Graph.BodyType.Text;
                            break;
                        default:
                            break;
                    }

                }


                DestinationEvent.Categories = sourceEvent.Categories;
                DestinationEvent.Start = new DateTimeTimeZone();
                // The Start and End objects created just above are replaced at once by
                // FromDateTime. The time zones set further down are applied to these new objects.
                DestinationEvent.Start = DateTimeTimeZone.FromDateTime(sourceEvent.Start);
                DestinationEvent.End = new DateTimeTimeZone();
                DestinationEvent.End = DateTimeTimeZone.FromDateTime(sourceEvent.End);
                // For all-day events the times are cut to whole dates. When start and end fall on
                // the same date, the end is moved to the following midnight so the event still
                // spans one day. For example, a start of day D at 09:00 and an end of day D at
                // 17:00 become D 00:00 to D+1 00:00. A multi-day event keeps its end date at
                // midnight.
                if (sourceEvent.IsAllDayEvent)
                {
                    DestinationEvent.Start = DateTimeTimeZone.FromDateTime(sourceEvent.Start.Date);
                    DestinationEvent.End = (sourceEvent.Start.Date == sourceEvent.End.Date ? DateTimeTimeZone.FromDateTime(sourceEvent.End.Date.AddHours(24)) : DateTimeTimeZone.FromDateTime(sourceEvent.End.Date));
                }
                // Both the original start time zone and Start.TimeZone use the source start zone's
                // StandardName, or UTC's StandardName when the source has none. SetRecurrence
                // later copies OriginalStartTimeZone into the recurrence range, so this line must
                // run before it.
                DestinationEvent.OriginalStartTimeZone = sourceEvent.StartTimeZone != null ? sourceEvent.StartTimeZone.StandardName : TimeZoneInfo.Utc.StandardName;
                DestinationEvent.Start.TimeZone = sourceEvent.StartTimeZone != null ? sourceEvent.StartTimeZone.StandardName : TimeZoneInfo.Utc.StandardName;
                // Reading EndTimeZone is guarded separately. If it throws, the error becomes a
                // warning and End.TimeZone keeps whatever FromDateTime set.
                try
                {
                    DestinationEvent.End.TimeZone = sourceEvent.EndTimeZone != null ? sourceEvent.EndTimeZone.StandardName : TimeZoneInfo.Utc.StandardName;
                }
                catch (Exception Eimerr)
                {
                    RecuuranceError.Add(new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.GenericException, new PrinoVex.Web.Common.ProviderException("Error in EndTimeZone", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.GenericException, Eimerr))));
                }
                // Sensitivity is matched by enum name. An unmatched name leaves the Graph
                // Sensitivity unset.
                switch (sourceEvent.Sensitivity.ToString())
                {
                    case "Private":
                        DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Private;
                        break;
                    case "Confidential":
                        DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Confidential;
                        break;
                    case "Normal":
                        DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Normal;
                        break;
                    case "Personal":
                        DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Personal;
                        break;
                    default:
                        break;
                }
                // Free/busy is matched by the lower-cased enum name. Any value not listed, for
                // example one with no Graph counterpart, leaves ShowAs unset.
                switch (sourceEvent.LegacyFreeBusyStatus.ToString().ToLower())
                {
                    case "busy":
                        DestinationEvent.ShowAs = FreeBusyStatus.Busy;
                        break;
                    case "free":
                        DestinationEvent.ShowAs = FreeBusyStatus.Free;
                        break;
                    case "oof":
                        DestinationEvent.ShowAs = FreeBusyStatus.Oof;
                        break;
                    case "tentative":
                        DestinationEvent.ShowAs = FreeBusyStatus.Tentative;
                        break;
                    case "unknown":
                        DestinationEvent.ShowAs = FreeBusyStatus.Unknown;
                        break;
                    case "workingelsewhere":
                        DestinationEvent.ShowAs = FreeBusyStatus.WorkingElsewhere;
                        break;
                    default:
                        break;
                }

                // The EWS and Graph importance levels are matched one to one. The default branch
                // leaves Importance unset.
                switch (sourceEvent.Importance)
                {
                    case Microsoft.Exchange.WebServices.Data.Importance.High:
                        DestinationEvent.Importance = Microsoft.Graph.Importance.High;
                        break;
                    case Microsoft.Exchange.WebServices.Data.Importance.Low:
                        DestinationEvent.Importance = Microsoft.Graph.Importance.Low;
                        break;
                    case Microsoft.Exchange.WebServices.Data.Importance.Normal:
                        DestinationEvent.Importance = Microsoft.Graph.Importance.Normal;
                        break;
                    default:
                        break;
                }
                // The reminder fields are copied only when a reminder is set. Otherwise
                // IsReminderOn and ReminderMinutesBeforeStart stay unset rather than being set to
                // false.
                if (sourceEvent.IsReminderSet)
                {
                    DestinationEvent.IsReminderOn = sourceEvent.IsReminderSet;
                    DestinationEvent.ReminderMinutesBeforeStart = sourceEvent.ReminderMinutesBeforeStart;
                }
                // The Graph event is wrapped for the destination mailbox. HasAttachments comes
                // from the source even when no attachment is actually copied below.
                calendarItem = new Common.CalendarItem(converterParam.DestinationEmailID, DestinationEvent);
                calendarItem.HasAttachments = sourceEvent.HasAttachments;
                calendarItem.ItemName = SourceCalendarItem.ItemName;
                {

                    // The attachment block runs only when the CalendarItem already has an
                    // Attachments list and the source has at least one attachment. The list is
                    // then replaced by a new one that holds only the copied attachments.
                    if (calendarItem.Attachments != null && sourceEvent.Attachments.Count > 0)
                    {
                        calendarItem.Attachments = new List<PrinoVex.Web.Common.DocumentItem>();
                        DestinationEvent.HasAttachments = true;
                        for (int index = 0; index < sourceEvent.Attachments.Count; index++)
                        {
                            // Attachments are told apart by runtime type name. Only
                            // "FileAttachment" is copied, and any other kind, such as an item
                            // attachment, is skipped.
                            string name = sourceEvent.Attachments[index].GetType().Name;
                            switch (name)
                            {
                                case "FileAttachment":
                                    {
                                        Microsoft.Exchange.WebServices.Data.FileAttachment Fattach = (Microsoft.Exchange.WebServices.Data.FileAttachment)sourceEvent.Attachments[index];
                                        var validAttachment = new Microsoft.Graph.FileAttachment();
                                        // A file attachment is copied only when its Content and
                                        // Name are both non-null. Content is present only if it
                                        // was loaded from the server, so an unloaded attachment is
                                        // skipped without error. Copied attachments are always
                                        // marked as not inline.
                                        if (Fattach != null && Fattach.Content != null && Fattach.Name != null)
                                        {
                                            validAttachment.Name = Fattach.Name;
                                            validAttachment.ContentBytes = Fattach.Content;
                                            validAttachment.IsInline = false;
                                            PrinoVex.Web.Common.DocumentItem item = new Common.DocumentItem(null, validAttachment);
                                            calendarItem.Attachments.Add(item);
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    DestinationEvent.ResponseRequested = sourceEvent.IsResponseRequested;
                    // Runs after the time zones are set, because the recurrence range takes its
                    // zone from OriginalStartTimeZone. SetRecurrence catches its own exceptions
                    // and adds them to RecuuranceError, so a bad pattern never aborts the item.
                    SetRecurrence(sourceEvent, DestinationEvent, ref RecuuranceError);
                    parentFolder = GetFolder(SourceCalendarItem.ParentItemID, converterParam);
                    // Places the item under the mapped folder, or "ROOT" when GetFolder returns
                    // null.
                    calendarItem.ParentItemID = (parentFolder == null) ? "ROOT" : parentFolder.DestinationID;
                    // Attaches every warning gathered so far, including the end time zone error,
                    // to the finished item.
                    PrinoVex.Web.Common.Helper.AddWarningErrortoItem(calendarItem, RecuuranceError);
                }


            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert calendar item", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.ConvertException, ex));
            }

            return calendarItem;
        }
        /// <summary>
        /// Maps an EWS Contact to a Graph Contact: names, up to three email and IM addresses,
        /// business/home/other postal addresses, work details, birthday and phone numbers. The
        /// result is wrapped in a ContactItem under the mapped parent folder. A birthday that
        /// cannot be read becomes a warning on the item. Any other failure becomes a
        /// ConvertException.
        /// </summary>
        public override PrinoVex.Web.Common.ContactItem Convert(PrinoVex.Web.Common.ContactItem SourceContactItem, ConverterParam converterParam)
        {
            PrinoVex.Web.DataProvider.Model.User.Folder folder = null;
            PrinoVex.Web.Common.ContactItem contactItem = null;
            List<PrinoVex.Web.Common.Error> warning = new List<PrinoVex.Web.Common.Error>();
            try
            {
                // A direct cast, so a source Item that is not a Contact throws and is reported as
                // a ConvertException.
                Microsoft.Exchange.WebServices.Data.Contact contact = (Microsoft.Exchange.WebServices.Data.Contact)SourceContactItem.Item;

                Microsoft.Graph.Contact graphContact = new Microsoft.Graph.Contact();
                graphContact.PersonalNotes = contact.Body;
                graphContact.Title = contact.Subject;
                // A null given name is replaced by a single space, so GivenName is never null on
                // the Graph contact.
                graphContact.GivenName = contact.GivenName != null ? contact.GivenName : " ";
                graphContact.MiddleName = contact.MiddleName;
                graphContact.Surname = contact.Surname;
                graphContact.NickName = contact.NickName;
                graphContact.Generation = contact.Generation;
                graphContact.FileAs = contact.FileAs;
                graphContact.Initials = contact.Initials;
                graphContact.YomiGivenName = contact.CompleteName?.YomiGivenName;
                graphContact.YomiSurname = contact.CompleteName?.YomiSurname;

                Microsoft.Graph.EmailAddress em1 = null;
                Microsoft.Graph.EmailAddress em2 = null;
                Microsoft.Graph.EmailAddress em3 = null;

                graphContact.EmailAddresses = new List<Microsoft.Graph.EmailAddress>();

                // Works on a List copy so addresses can be appended. The result is assigned back
                // to EmailAddresses after the three keys are checked.
                var EmailAddresses = graphContact.EmailAddresses.ToList();
                // Each of the three email keys is added only when present with a non-empty
                // address. The list keeps the order 1, 2, 3 and skips gaps, so an address stored
                // only under key 3 becomes the first entry.
                if (contact.EmailAddresses.Contains(EmailAddressKey.EmailAddress1))
                {
                    if (!string.IsNullOrEmpty(contact.EmailAddresses?[EmailAddressKey.EmailAddress1].Address))
                    {
                        em1 = new Microsoft.Graph.EmailAddress();
                        em1.Address = contact.EmailAddresses?[EmailAddressKey.EmailAddress1].Address;
                        em1.Name = contact.EmailAddresses?[EmailAddressKey.EmailAddress1].Name;
                        EmailAddresses.Add(em1);
                    }
                }
                if (contact.EmailAddresses.Contains(EmailAddressKey.EmailAddress2))
                {
                    if (!string.IsNullOrEmpty(contact.EmailAddresses?[EmailAddressKey.EmailAddress2].Address))
                    {
                        em2 = new Microsoft.Graph.EmailAddress();
                        em2.Address = contact.EmailAddresses?[EmailAddressKey.EmailAddress2].Address;
                        em2.Name = contact.EmailAddresses?[EmailAddressKey.EmailAddress2].Name;
                        EmailAddresses.Add(em2);
                    }
                }
                if (contact.EmailAddresses.Contains(EmailAddressKey.EmailAddress3))
                {
                    if (!string.IsNullOrEmpty(contact.EmailAddresses?[EmailAddressKey.EmailAddress3].Address))
                    {
                        em3 = new Microsoft.Graph.EmailAddress();
                        em3.Address = contact.EmailAddresses?[EmailAddressKey.EmailAddress3].Address;
                        em3.Name = contact.EmailAddresses?[EmailAddressKey.EmailAddress3].Name;
                        EmailAddresses.Add(em3);
                    }
                }
                graphContact.EmailAddresses = EmailAddresses;

                string im1 = null;
                string im2 = null;
                string im3 = null;

                // TryGetValue leaves the out value null for a missing key. The IM list therefore
                // always has exactly three entries, with null where a slot is empty.
                contact.ImAddresses.TryGetValue(ImAddressKey.ImAddress1, out im1);
                contact.ImAddresses.TryGetValue(ImAddressKey.ImAddress2, out im2);
                contact.ImAddresses.TryGetValue(ImAddressKey.ImAddress3, out im3);

                graphContact.ImAddresses = new List<string>() { im1, im2, im3 };

                PhysicalAddressDictionary physicalAddressDictionary = contact.PhysicalAddresses;
                // A Graph address object is created for each physical address key that is present.
                // The null-conditional reads keep a null entry under a present key from throwing.
                if (physicalAddressDictionary.Contains(PhysicalAddressKey.Business))
                {
                    graphContact.BusinessAddress = new Microsoft.Graph.PhysicalAddress();
                    graphContact.BusinessAddress.Street = physicalAddressDictionary[PhysicalAddressKey.Business]?.Street;
                    graphContact.BusinessAddress.State = physicalAddressDictionary[PhysicalAddressKey.Business]?.State;
                    graphContact.BusinessAddress.City = physicalAddressDictionary[PhysicalAddressKey.Business]?.City;
                    graphContact.BusinessAddress.CountryOrRegion = physicalAddressDictionary[PhysicalAddressKey.Business]?.CountryOrRegion;
                    graphContact.BusinessAddress.PostalCode = physicalAddressDictionary[PhysicalAddressKey.Business]?.PostalCode;
                }
                if (physicalAddressDictionary.Contains(PhysicalAddressKey.Home))
                {
                    graphContact.HomeAddress = new Microsoft.Graph.PhysicalAddress();
                    graphContact.HomeAddress.Street = physicalAddressDictionary[PhysicalAddressKey.Home]?.Street;
                    graphContact.HomeAddress.State = physicalAddressDictionary[PhysicalAddressKey.Home]?.State;
                    graphContact.HomeAddress.City = physicalAddressDictionary[PhysicalAddressKey.Home]?.City;
                    graphContact.HomeAddress.CountryOrRegion = physicalAddressDictionary[PhysicalAddressKey.Home]?.CountryOrRegion;
                    graphContact.HomeAddress.PostalCode = physicalAddressDictionary[PhysicalAddressKey.Home]?.PostalCode;
                }
                if (physicalAddressDictionary.Contains(PhysicalAddressKey.Other))
                {
                    graphContact.OtherAddress = new Microsoft.Graph.PhysicalAddress();
                    graphContact.OtherAddress.Street = physicalAddressDictionary[PhysicalAddressKey.Other]?.Street;
                    graphContact.OtherAddress.State = physicalAddressDictionary[PhysicalAddressKey.Other]?.State;
                    graphContact.OtherAddress.City = physicalAddressDictionary[PhysicalAddressKey.Other]?.City;
                    graphContact.OtherAddress.CountryOrRegion = physicalAddressDictionary[PhysicalAddressKey.Other]?.CountryOrRegion;
                    graphContact.OtherAddress.PostalCode = physicalAddressDictionary[PhysicalAddressKey.Other]?.PostalCode;
                }
                graphContact.SpouseName = contact.SpouseName;
                graphContact.Children = contact.Children;
                graphContact.Manager = contact.Manager;
                graphContact.BusinessHomePage = contact.BusinessHomePage;
                graphContact.Profession = contact.Profession;
                graphContact.JobTitle = contact.JobTitle;
                graphContact.Department = contact.Department;
                graphContact.OfficeLocation = contact.OfficeLocation;
                graphContact.Categories = contact.Categories;
                graphContact.CompanyName = contact.CompanyName;
                graphContact.AssistantName = contact.AssistantName;
                // Reading Birthday is guarded, because the property may not be loaded on the
                // source. A failure is recorded as a warning and the rest of the contact is still
                // converted.
                try
                {
                    graphContact.Birthday = contact.Birthday;
                }
                catch (Exception exe)
                {
                    warning.Add(new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.GenericException, new PrinoVex.Web.Common.ProviderException("Birthday property is not loaded", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.GenericException, exe))));
                }


                // Business and home phones are always two-entry lists in the order primary then
                // second, with null where a number is missing. MobilePhone is null when absent.
                graphContact.BusinessPhones = new List<string>() { contact.PhoneNumbers.Contains(PhoneNumberKey.BusinessPhone) ? contact.PhoneNumbers[PhoneNumberKey.BusinessPhone] : null, contact.PhoneNumbers.Contains(PhoneNumberKey.BusinessPhone2) ? contact.PhoneNumbers[PhoneNumberKey.BusinessPhone2] : null };
                graphContact.MobilePhone = contact.PhoneNumbers.Contains(PhoneNumberKey.MobilePhone) ? contact.PhoneNumbers[PhoneNumberKey.MobilePhone] : null;
                graphContact.HomePhones = new List<string>() { contact.PhoneNumbers.Contains(PhoneNumberKey.HomePhone) ? contact.PhoneNumbers[PhoneNumberKey.HomePhone] : null, contact.PhoneNumbers.Contains(PhoneNumberKey.HomePhone2) ? contact.PhoneNumbers[PhoneNumberKey.HomePhone2] : null };

                folder = GetFolder(SourceContactItem.ParentItemID, converterParam);
                // The parent is the mapped folder or "ROOT". The photo bytes and item time come
                // straight from the source item.
                contactItem = new PrinoVex.Web.Common.ContactItem(converterParam.DestinationEmailID, graphContact) { ParentItemID = ((folder == null) ? "ROOT" : folder.DestinationID), Photobytes = SourceContactItem.Photobytes, ItemDateTime = SourceContactItem.ItemDateTime };

                // Attaches the birthday warning, if there was one, to the finished contact.
                PrinoVex.Web.Common.Helper.AddWarningErrortoItem(contactItem, warning);
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert contact item", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.ConvertException, ex));
            }
            return contactItem;
        }
        /// <summary>
        /// Fills DestinationEvent.Recurrence from the source appointment's recurrence, when there
        /// is one: the range first, then the pattern chosen by the recurrence's runtime type name.
        /// It relies on DestinationEvent.OriginalStartTimeZone already being set. Any exception is
        /// added to RecuuranceError instead of being thrown, which can leave a partly filled
        /// recurrence on the event.
        /// </summary>
        void SetRecurrence(Appointment SourceEvent, Event DestinationEvent, ref List<PrinoVex.Web.Common.Error> RecuuranceError)
        {
            try
            {
                // A non-recurring appointment has no recurrence, and DestinationEvent.Recurrence
                // then stays unset.
                if (SourceEvent.Recurrence != null)
                {
                    DestinationEvent.Recurrence = new PatternedRecurrence();
                    DestinationEvent.Recurrence.Pattern = new RecurrencePattern();
                    DestinationEvent.Recurrence.Range = new RecurrenceRange();
                    // Only the calendar date is kept. The time of day is dropped, because Graph's
                    // Date has no time part.
                    DestinationEvent.Recurrence.Range.StartDate = new Date(SourceEvent.Recurrence.StartDate.Year, SourceEvent.Recurrence.StartDate.Month, SourceEvent.Recurrence.StartDate.Day);
                    DestinationEvent.Recurrence.Range.RecurrenceTimeZone = DestinationEvent.OriginalStartTimeZone;
                    // The end date is copied whenever the source has one, even if the range type
                    // chosen below is not EndDate.
                    if (SourceEvent.Recurrence.EndDate != null)
                        DestinationEvent.Recurrence.Range.EndDate = new Date(SourceEvent.Recurrence.EndDate.Value.Year, SourceEvent.Recurrence.EndDate.Value.Month, SourceEvent.Recurrence.EndDate.Value.Day);

                    // The range type is chosen by priority: EndDate when the recurrence has an end
                    // and an end date, else Numbered when an occurrence count exists, else NoEnd.
                    if (SourceEvent.Recurrence.HasEnd && SourceEvent.Recurrence.EndDate != null)
                    {
                        DestinationEvent.Recurrence.Range.Type = RecurrenceRangeType.EndDate;
                    }
                    else if (SourceEvent.Recurrence.NumberOfOccurrences != null)
                    {
                        DestinationEvent.Recurrence.Range.Type = RecurrenceRangeType.Numbered;
                    }
                    else
                    {
                        DestinationEvent.Recurrence.Range.Type = RecurrenceRangeType.NoEnd;
                    }
                    // The occurrence count is copied for every range type, and is null when the
                    // source has none.
                    DestinationEvent.Recurrence.Range.NumberOfOccurrences = SourceEvent.Recurrence.NumberOfOccurrences;
                    string name = SourceEvent.Recurrence.GetType().Name;
                    // A type name that matches none of the six patterns leaves Pattern.Type unset,
                    // with only the range filled.
                    switch (name)
                    {
                        case "DailyPattern":
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern r = (Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern)SourceEvent.Recurrence;
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.Daily;
                                DestinationEvent.Recurrence.Pattern.Interval = r.Interval;
                            }
                            break;
                        case "WeeklyPattern":
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern r = (Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern)SourceEvent.Recurrence;
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.Weekly;
                                DestinationEvent.Recurrence.Pattern.Interval = r.Interval;
                                // Weekly patterns also need the chosen weekdays and the first day
                                // of the week, which the helpers write onto the pattern created
                                // above.
                                SetDaysOfTheWeek(r.DaysOfTheWeek, DestinationEvent);
                                SetFirstDayOfWeek(r.FirstDayOfWeek, DestinationEvent);

                            }
                            break;
                        case "MonthlyPattern":
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern r = (Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern)SourceEvent.Recurrence;
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.AbsoluteMonthly;
                                DestinationEvent.Recurrence.Pattern.Interval = r.Interval;
                                // Absolute monthly: the event repeats on a fixed day number every
                                // Interval months.
                                DestinationEvent.Recurrence.Pattern.DayOfMonth = r.DayOfMonth;
                            }
                            break;
                        case "RelativeMonthlyPattern":
                            {

                                Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern r = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern)SourceEvent.Recurrence;
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.RelativeMonthly;
                                DestinationEvent.Recurrence.Pattern.Interval = r.Interval;
                                // Relative monthly, for example the second Tuesday every Interval
                                // months, needs both the day or day group and the week index.
                                SetMonthlyDaysOfTheWeek(r.DayOfTheWeek, DestinationEvent);
                                SetWeekIndex(r.DayOfTheWeekIndex, DestinationEvent);
                            }
                            break;
                        case "YearlyPattern":
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern r = (Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern)SourceEvent.Recurrence;
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.AbsoluteYearly;
                                // Yearly patterns always get an interval of 1 rather than a value
                                // read from the source.
                                DestinationEvent.Recurrence.Pattern.Interval = 1;
                                DestinationEvent.Recurrence.Pattern.DayOfMonth = r.DayOfMonth;
                                // The EWS Month enum value is cast straight to an int and used as
                                // Graph's month number.
                                DestinationEvent.Recurrence.Pattern.Month = (int)r.Month;
                            }
                            break;

                        case "RelativeYearlyPattern":
                            {
                                Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern r = (Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern)SourceEvent.Recurrence;
                                DestinationEvent.Recurrence.Pattern.Type = RecurrencePatternType.RelativeYearly;
                                DestinationEvent.Recurrence.Pattern.Interval = 1;
                                // Relative yearly reuses the monthly helpers for day and week
                                // index, and also sets the month.
                                SetMonthlyDaysOfTheWeek(r.DayOfTheWeek, DestinationEvent);
                                SetWeekIndex(r.DayOfTheWeekIndex, DestinationEvent);
                                DestinationEvent.Recurrence.Pattern.Month = (int)r.Month;
                            }
                            break;
                        default:

                            break;
                    }
                }
            }
            catch (Exception ere)
            {
                // Recurrence failures go into the shared warning list and are not rethrown, so the
                // calendar conversion goes on.
                RecuuranceError.Add(new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.GenericException, new PrinoVex.Web.Common.ProviderException("Error in Recuurance ", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.GenericException, ere))));
            }
        }
        /// <summary>
        /// Maps the EWS week index (First to Fourth, Last) onto Graph's WeekIndex by name. Any
        /// other name leaves Pattern.Index unchanged. Pattern must already exist.
        /// </summary>
        void SetWeekIndex(Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex dayOfTheWeekIndex, Microsoft.Graph.Event DestinationEvent)
        {
            switch (dayOfTheWeekIndex.ToString())
            {
                case "First":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.First;
                    break;
                case "Second":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.Second;
                    break;
                case "Third":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.Third;
                    break;
                case "Fourth":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.Fourth;
                    break;
                case "Last":
                    DestinationEvent.Recurrence.Pattern.Index = WeekIndex.Last;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Turns a single EWS day-of-the-week value into a Graph DaysOfWeek list. Day groups expand
        /// to several entries: Weekday gives the five days Monday to Friday and WeekendDay gives
        /// Saturday and Sunday. An unmatched name leaves an empty list, which is still assigned.
        /// </summary>
        void SetMonthlyDaysOfTheWeek(Microsoft.Exchange.WebServices.Data.DayOfTheWeek dayOfTheWeek, Microsoft.Graph.Event destinationEvent)
        {
            var dtw = new List<Microsoft.Graph.DayOfWeek>();
            switch (dayOfTheWeek.ToString())
            {
                case "Weekday":
                    dtw.Add(Microsoft.Graph.DayOfWeek.Monday);
                    dtw.Add(Microsoft.Graph.DayOfWeek.Friday);
                    dtw.Add(Microsoft.Graph.DayOfWeek.Thursday);
                    dtw.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                    dtw.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                    break;
                case "WeekendDay":
                    dtw.Add(Microsoft.Graph.DayOfWeek.Saturday);
                    dtw.Add(Microsoft.Graph.DayOfWeek.Sunday);
                    break;
                case "Monday":
                    dtw.Add(Microsoft.Graph.DayOfWeek.Monday);
                    break;
                case "Tuesday":
                    dtw.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                    break;
                case "Wednesday":
                    dtw.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                    break;
                case "Thursday":
                    dtw.Add(Microsoft.Graph.DayOfWeek.Thursday);
                    break;
                case "Friday":
                    dtw.Add(Microsoft.Graph.DayOfWeek.Friday);
                    break;
                case "Saturday":
                    dtw.Add(Microsoft.Graph.DayOfWeek.Saturday);
                    break;
                case "Sunday":
                    dtw.Add(Microsoft.Graph.DayOfWeek.Sunday);
                    break;
                // A day value (any day of the month) expands to all seven days.
                case "Day":
                    dtw.AddRange((Microsoft.Graph.DayOfWeek[])Enum.GetValues(typeof(Microsoft.Graph.DayOfWeek)));
                    break;
                default:
                    break;
            }

            // Always replaces DaysOfWeek. Relative patterns therefore never keep days set earlier.
            destinationEvent.Recurrence.Pattern.DaysOfWeek = dtw;
        }
        /// <summary>
        /// Maps a System.DayOfWeek onto Graph's DayOfWeek by name. All seven names are listed, so
        /// any defined value sets FirstDayOfWeek.
        /// </summary>
        void SetFirstDayOfWeek(System.DayOfWeek firstDayOfWeek, Microsoft.Graph.Event DestinationEvent)
        {
            switch (firstDayOfWeek.ToString())
            {
                case "Monday":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Monday;
                    break;
                case "Tuesday":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Tuesday;
                    break;
                case "Wednesday":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Wednesday;
                    break;
                case "Thursday":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Thursday;
                    break;
                case "Friday":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Friday;
                    break;
                case "Saturday":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Saturday;
                    break;
                case "Sunday":
                    DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Sunday;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Builds Graph DaysOfWeek from the EWS weekly collection, keeping source order. Only the
        /// seven single days are mapped. Any other value in the collection, such as a day group, is
        /// dropped without error.
        /// </summary>
        void SetDaysOfTheWeek(Microsoft.Exchange.WebServices.Data.DayOfTheWeekCollection daysOfTheWeek, Microsoft.Graph.Event DestinationEvent)
        {
            var dtw = new List<Microsoft.Graph.DayOfWeek>();
            foreach (Microsoft.Exchange.WebServices.Data.DayOfTheWeek day in daysOfTheWeek)
            {
                switch (day.ToString())
                {
                    case "Monday":
                        dtw.Add(Microsoft.Graph.DayOfWeek.Monday);
                        break;
                    case "Tuesday":
                        dtw.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                        break;
                    case "Wednesday":
                        dtw.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                        break;
                    case "Thursday":
                        dtw.Add(Microsoft.Graph.DayOfWeek.Thursday);
                        break;
                    case "Friday":
                        dtw.Add(Microsoft.Graph.DayOfWeek.Friday);
                        break;
                    case "Saturday":
                        dtw.Add(Microsoft.Graph.DayOfWeek.Saturday);
                        break;
                    case "Sunday":
                        dtw.Add(Microsoft.Graph.DayOfWeek.Sunday);
                        break;
                    default:
                        break;
                }
            }
            // Assigns the list even when it is empty, for example when the collection held only
            // unmapped values.
            DestinationEvent.Recurrence.Pattern.DaysOfWeek = dtw;
        }
    }
}
