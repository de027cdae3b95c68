/*
 * Converts items read from a Microsoft source account into items for a Microsoft destination, with
 * one Convert overload each for mail, documents, calendar events, contacts and folders. Mail gets
 * a new message built from the source MIME, while documents, events and contacts reuse the source
 * Graph object and change it in place. Each overload resolves the destination parent through
 * GetFolder, falling back to the "ROOT" folder or the literal "ROOT". It wraps the result in a new
 * item for ConverterParam.DestinationEmailID. Failures are rethrown as ConvertException, but
 * permission-mapping problems become warnings on the item.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.User;
using System;
using System.Collections.Generic;
using Attendee = Microsoft.Graph.Attendee;
using Contact = Microsoft.Graph.Contact;
using Error = PrinoVex.Web.Common.Error;
using Folder = PrinoVex.Web.DataProvider.Model.User.Folder;


namespace PrinoVex.Web.MigrationHandler.Converter
{
    /// <summary>
    /// Converter for the Microsoft-to-Microsoft path; per-kind shared state comes only through
    /// ConverterParam and the BaseConverter helpers GetFolder and GetMappingResourceEmail.
    /// </summary>
    public class MicrosoftToMicrosoft : BaseConverter
    {
        /// <summary>
        /// Builds a new EWS EmailMessage from the source message's MIME and read state, then
        /// restores dates and flags through extended properties so the copy carries the source
        /// values rather than defaults.
        /// </summary>
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            EmailItem DestinationEmailItem = null;
            EmailMessage Em = null;
            EmailMessage source = null;
            try
            {
                // A wrapper with no payload yields null rather than an exception, so callers must
                // handle a null result.
                if (SourceEmailItem.Item == null) { return null; }
                source = (EmailMessage)SourceEmailItem.Item;
                // The ExchangeService here only satisfies the constructor; the message content
                // comes entirely from the copied MimeContent.
                Em = new EmailMessage(new ExchangeService()) { MimeContent = source.MimeContent, IsRead = source.IsRead };

                // Categories and Flag are copied only when present, so a null source value never
                // overwrites the new message's defaults.
                if (source.Categories != null) { Em.Categories = source.Categories; }
                if (source.Flag != null) { Em.Flag = source.Flag; }

                // Below code is used to import with read status

                if (!source.IsDraft)
                {

                    // Only non-draft messages get the message-flags property set to 1; drafts keep
                    // whatever flags the MIME import produces.
                    Em.SetExtendedProperty(new ExtendedPropertyDefinition((int)MapiPropertyFlag.PR_MESSAGE_FLAGS, MapiPropertyType.Integer), "1");
                }
                // Received and sent times are written in UTC to the delivery and submit-time
                // properties, so the imported copy shows the source message's dates.
                Em.SetExtendedProperty(new ExtendedPropertyDefinition((int)MapiPropertyFlag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyType.SystemTime), source.DateTimeReceived.ToUniversalTime());
                Em.SetExtendedProperty(new ExtendedPropertyDefinition((int)MapiPropertyFlag.PR_CLIENT_SUBMIT_TIME, MapiPropertyType.SystemTime), source.DateTimeSent.ToUniversalTime());

                // When the source parent has no mapped folder, the destination parent becomes the
                // literal "ROOT" below.
                Folder destFolder = GetFolder(SourceEmailItem.ParentItemID, ConverterParam);

                // Identity, thread, size and date fields pass through unchanged from the source
                // wrapper; only the owner and parent change.
                DestinationEmailItem = new EmailItem(ConverterParam.DestinationEmailID, Em)
                {
                    ItemID = SourceEmailItem.ItemID,
                    ParentItemID = destFolder == null ? "ROOT" : destFolder.DestinationID,
                    ThreadID = SourceEmailItem.ThreadID,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ItemDateTime = SourceEmailItem.ItemDateTime
                };

            }
            catch (Exception ex)
            {
                // Any failure, including a payload that is not an EmailMessage failing the cast,
                // surfaces as a single ConvertException with MigrationHandlerError.
                throw new ConvertException("Error convert email item", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.MigrationHandlerError, ex));
            }
            return DestinationEmailItem;
        }

        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam ConverterParam)
        {
            DocumentItem destinationDocItem = null;
            try
            {
                if (SourceDocumentItem.Item == null) { return null; }

                // File names are trimmed with the file rule but against the folder-name length
                // limit, and trailing periods are then removed.
                string sDriveTargetName = MicrosoftToMicrosoft.TrimName(SourceDocumentItem.ItemName, ConverterParam.MigrationSettings.Document.MaxFolderNameLength);
                // destItem and driveItem are the same object as the source payload, so clearing
                // AdditionalData also clears it on the source item.
                DriveItem destItem = (DriveItem)SourceDocumentItem.Item;
                DriveItem driveItem = destItem;
                driveItem.AdditionalData = null;
                List<Error> Error = null;
                // Permissions are remapped only when present and MigratePermissions is on;
                // otherwise Error stays null and no warnings are added.
                if (destItem.Permissions != null && ConverterParam.MigrationSettings.Document.MigratePermissions)
                {
                    driveItem.Permissions = this.MapPermissions(destItem.Permissions, out Error);
                }

                destinationDocItem = new DocumentItem(ConverterParam.DestinationEmailID, driveItem)
                {
                    ChunkDownloadURL = SourceDocumentItem.ChunkDownloadURL,
                    SizeEstimate = SourceDocumentItem.SizeEstimate,
                    IsPartialData = SourceDocumentItem.IsPartialData,
                    ItemDateTime = SourceDocumentItem.ItemDateTime,
                    ItemCreatedDateTime = SourceDocumentItem.ItemCreatedDateTime,
                    ItemName = sDriveTargetName != null ? sDriveTargetName.ToString() : null
                };

                // Warnings collected by MapPermissions are attached to the destination item and do
                // not stop the conversion.
                PrinoVex.Web.Common.Helper.AddWarningErrortoItem(destinationDocItem, Error);
                Folder dest = GetFolder(SourceDocumentItem.ParentItemID, ConverterParam);
                // Unlike the other kinds, an unmapped parent leaves ParentItemID null here rather
                // than "ROOT".
                destinationDocItem.ParentItemID = dest?.DestinationID;

                // Example: if GetFolderDestinationPath returned "Docs\Reports" (12 characters),
                // adding "\" and "summary.docx" gives 25; with MaxPathLength 20 the file is moved
                // under the root folder.
                string destPath = (dest == null ? null : HandlerHelper.GetFolderDestinationPath(dest)) + "\\" + destinationDocItem.ItemName;
                int DestinationPathLength = destPath.Length;
                if (DestinationPathLength > ConverterParam.MigrationSettings.Document.MaxPathLength)
                {
                    // The root fallback can itself be unmapped, in which case ParentItemID is
                    // null.
                    dest = GetFolder("ROOT", ConverterParam);
                    destinationDocItem.ParentItemID = dest?.DestinationID;
                }

                // File content is carried over only when the source already holds it; otherwise
                // the destination keeps whatever the constructor set.
                if (SourceDocumentItem.FileData != null)
                {
                    destinationDocItem.FileData = SourceDocumentItem.FileData;
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert document item", new PrinoVex.Web.Common.Error(PrinoVex.Web.Common.ErrorCode.MigrationHandlerError, ex));
            }
            return destinationDocItem;
        }

        public override CalendarItem Convert(CalendarItem CalendarItem, ConverterParam ConverterParam)
        {
            CalendarItem DestinationCalendarItem = null;

            // The cast and the clearing of AdditionalData run before the try, so a wrong payload
            // type surfaces as InvalidCastException rather than ConvertException.
            Event SourceEvent = (Microsoft.Graph.Event)CalendarItem.Item;
            Microsoft.Graph.Event Event = SourceEvent;  // Not a deep copy, just shallow.
            Event.AdditionalData = null;

            try
            {
                if (Event.Recurrence != null && string.IsNullOrEmpty(Event.Recurrence.Range.RecurrenceTimeZone))
                {
                    //Recurring Event without timezone causes exception while importing to Online,
                    //So we are making it default to OriginalStartTimeZone.
                    Event.Recurrence.Range.RecurrenceTimeZone = Event.OriginalStartTimeZone;
                }
                // Attendee addresses are remapped in place only when at least one attendee exists.
                if (Event.Attendees != null && (Event.Attendees as List<Attendee>).Count > 0)
                {
                    Event.Attendees = MapEventAttendees(Event.Attendees as List<Attendee>);
                }
                Folder Folder = null;
                // Lookup order is the mapped parent, then the mapped root folder, then the literal
                // "ROOT".
                Folder = GetFolder(CalendarItem.ParentItemID, ConverterParam);
                if (Folder == null)
                {
                    Folder = GetFolder("ROOT", ConverterParam);
                }
                // Attachments travel on the wrapper rather than inside the Event object, so they
                // are copied across explicitly.
                DestinationCalendarItem = new CalendarItem(ConverterParam.DestinationEmailID, Event)
                {
                    ParentItemID = Folder == null ? "ROOT" : Folder.DestinationID,
                    HasAttachments = CalendarItem.HasAttachments,
                    Attachments = CalendarItem.Attachments,
                    ItemName = CalendarItem.ItemName
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert calendar item", new Error(PrinoVex.Web.Common.ErrorCode.MigrationHandlerError, ex));
            }
            return DestinationCalendarItem;
        }

        public override ContactItem Convert(ContactItem ContactItem, ConverterParam ConverterParam)
        {
            ContactItem DestinationContactItem = null;

            // As with events, the cast sits outside the try, and the same Contact object is
            // changed and sent to the destination.
            Contact SourceContact = (Microsoft.Graph.Contact)ContactItem.Item;
            Microsoft.Graph.Contact SourceContactClone = SourceContact;  // Not a deep copy, just shallow.
            try
            {
                SourceContactClone.AdditionalData = null;
                // A null or empty given name is normalised to an empty string so the property is
                // never null on the destination contact.
                if (string.IsNullOrEmpty(SourceContactClone.GivenName))
                {
                    SourceContactClone.GivenName = string.Empty;
                }

                Folder Folder = null;
                // The parent comes from the contact's own ParentFolderId, not from the wrapper's
                // ParentItemID used by the other kinds.
                Folder = GetFolder(SourceContactClone.ParentFolderId, ConverterParam);
                if (Folder == null)
                {
                    Folder = GetFolder("ROOT", ConverterParam);
                }
                // Photo bytes are carried on the wrapper because the Graph Contact object holds no
                // photo data here.
                DestinationContactItem = new ContactItem(ConverterParam.DestinationEmailID, SourceContactClone)
                {
                    ParentItemID = Folder == null ? "ROOT" : Folder.DestinationID,
                    Photobytes = ContactItem.Photobytes,
                    ItemDateTime = ContactItem.ItemDateTime
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert contact item", new Error(PrinoVex.Web.Common.ErrorCode.MigrationHandlerError, ex));
            }
            return DestinationContactItem;
        }

        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            FolderItem destinationFolderItem = null;
            Folder Dest = null;
            try
            {
                // Only Document folders have their name trimmed; mail and contact folders use the
                // source name as is.
                string dName = SourceFolderItem.ItemName;
                if (SourceFolderItem.FolderType == FolderType.Document)
                {
                    // Root document folders take the user's email ID as name, trimmed with the
                    // folder rule so trailing periods are dropped.
                    dName = TrimName(SourceFolderItem.IsRootFolder ? SourceFolderItem.UserEmailID : dName, ConverterParam.MigrationSettings.Document.MaxFolderNameLength, true);
                    // The root folder is named after the user's address, on the source item and
                    // on the destination folder alike.
                    if (SourceFolderItem.IsRootFolder) { SourceFolderItem.ItemName = SourceFolderItem.UserEmailID; }
                    DriveItem destFolder = new DriveItem()
                    {
                        Name = dName
                    };
                    List<Error> Error = null;
                    if (SourceFolderItem.Item != null)
                    {
                        // A Drive payload stands for the drive itself rather than a DriveItem, so
                        // its permissions are not mapped.
                        if (ConverterParam.MigrationSettings.Document.MigratePermissions && !(SourceFolderItem.Item is Drive) && (SourceFolderItem.Item as DriveItem).Permissions != null)
                        {
                            destFolder.Permissions = this.MapPermissions((SourceFolderItem.Item as DriveItem).Permissions, out Error);
                        }
                    }
                    destinationFolderItem = new FolderItem(ConverterParam.DestinationEmailID, destFolder)
                    {
                        ItemName = dName,
                        ItemDateTime = SourceFolderItem.ItemDateTime,
                        ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime
                    };
                    Helper.AddWarningErrortoItem(destinationFolderItem, Error);
                }
                else if (SourceFolderItem.FolderType == FolderType.Email)
                {
                    // Mail and contact folders are created fresh and carry only the display name.
                    MailFolder newFolder = new MailFolder
                    {
                        DisplayName = dName
                    };
                    destinationFolderItem = new FolderItem(ConverterParam.DestinationEmailID, newFolder);
                }
                else if (SourceFolderItem.FolderType == FolderType.Contacts)
                {
                    ContactFolder contactfolder = new ContactFolder
                    {
                        DisplayName = dName
                    };
                    destinationFolderItem = new FolderItem(ConverterParam.DestinationEmailID, contactfolder);
                }
                else if (SourceFolderItem.FolderType == FolderType.Calendar)
                {
                    // Calendar groups and sub-calendars reuse the source object; any other payload
                    // leaves destinationFolderItem null and the method returns null.
                    if (SourceFolderItem.Item is CalendarGroup)
                    {
                        CalendarGroup CalendarGroup = (Microsoft.Graph.CalendarGroup)SourceFolderItem.Item;
                        CalendarGroup.AdditionalData = null;
                        destinationFolderItem = new FolderItem(ConverterParam.DestinationEmailID, CalendarGroup)
                        {
                            FolderType = FolderType.Calendar
                        };
                    }
                }
                else if (SourceFolderItem.FolderType == FolderType.SubCalendarFolder)
                {
                    if (SourceFolderItem.Item is Calendar)
                    {
                        Calendar calendar = (Microsoft.Graph.Calendar)SourceFolderItem.Item;
                        calendar.AdditionalData = null;
                        destinationFolderItem = new FolderItem(ConverterParam.DestinationEmailID, calendar)
                        {
                            FolderType = FolderType.SubCalendarFolder
                        };
                    }
                }
                // No parent lookup happens for unsupported folder kinds, since there is no item to
                // attach it to.
                if (destinationFolderItem != null)
                {
                    Dest = GetFolder(SourceFolderItem.ParentItemID, ConverterParam);
                    // The path-length fallback applies only when a parent was found and only to
                    // Document folders.
                    if (Dest == null)
                    {
                        Dest = GetFolder("ROOT", ConverterParam);
                    }
                    else
                    {
                        string destPath = HandlerHelper.GetFolderDestinationPath(Dest) + "\\" + destinationFolderItem.ItemName;
                        int DestinationPathLength = destPath.Length;
                        // If MigrationSettings is null the lifted int? comparison is false and the
                        // found parent is kept.
                        if (DestinationPathLength > ConverterParam.MigrationSettings?.Document.MaxPathLength && SourceFolderItem.FolderType == FolderType.Document)
                        {
                            Dest = GetFolder("ROOT", ConverterParam);
                        }
                    }
                    // These assignments override the FolderType and ItemName set in the branches
                    // above, so every kind ends with dName as its name.
                    destinationFolderItem.FolderType = SourceFolderItem.FolderType;
                    destinationFolderItem.ItemName = dName;
                    destinationFolderItem.ParentItemID = Dest == null ? "ROOT" : Dest.DestinationID;
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new Error(PrinoVex.Web.Common.ErrorCode.MigrationHandlerError, ex));
            }
            return destinationFolderItem;
        }

        /// <summary>
        /// Rewrites each grantee's email in place through the resource mapping. Permissions with no
        /// mapped address, or whose handling throws, are removed from the same collection, which is
        /// returned. Error is always a non-null list, empty when nothing failed.
        /// </summary>
        private IDriveItemPermissionsCollectionPage MapPermissions(IDriveItemPermissionsCollectionPage ListPermissions, out List<Error> Error)
        {
            // Failed permissions are gathered and removed after the loop, because removing from a
            // collection while enumerating it is not allowed.
            List<Permission> ErrorPermission = new List<Permission>();
            Error = new List<Error>();
            try
            {
                if (ListPermissions == null) { return null; }
                foreach (Permission i in ListPermissions)
                {
                    try
                    {
                        if (i.GrantedTo != null)
                        {
                            // Permissions without user data or without roles are kept unchanged
                            // rather than removed.
                            if (i.GrantedTo.User?.AdditionalData == null)
                            {
                                continue;
                            }
                            if ((i.Roles as List<string>).Count == 0)
                            {
                                continue;
                            }
                            // A missing "email" key throws, and the catch below then removes that
                            // permission with a warning.
                            string email = GetMappingResourceEmail(i.GrantedTo.User.AdditionalData["email"].ToString());
                            if (!string.IsNullOrEmpty(email))
                            {
                                i.GrantedTo.User.AdditionalData["email"] = email;
                            }
                            else
                            {
                                ErrorPermission.Add(i);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A per-permission failure is recorded as a warning and the loop moves on
                        // to the next permission.
                        ErrorPermission.Add(i);
                        Error.Add(new Error(PrinoVex.Web.Common.ErrorCode.UnknownError, new ProviderException("Error writing Permissions", new Error(PrinoVex.Web.Common.ErrorCode.UnknownError, ex))));
                    }
                }
                foreach (Permission item in ErrorPermission)
                {
                    if (ListPermissions != null && ListPermissions.Contains(item))
                    {
                        ListPermissions.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-permission handling is also only a warning; the
                // collection is returned in whatever state it reached.
                Error.Add(new Error(PrinoVex.Web.Common.ErrorCode.UnknownError, new ProviderException("Error writing Permissions", new Error(PrinoVex.Web.Common.ErrorCode.UnknownError, ex))));
            }
            return ListPermissions;
        }

        /// <summary>
        /// Remaps attendee addresses in place and returns the same list; attendees with no
        /// EmailAddress or no mapping keep their original address.
        /// </summary>
        private List<Attendee> MapEventAttendees(List<Attendee> SourceAttendees)
        {
            try
            {
                foreach (Attendee sourceAttendee in SourceAttendees)
                {
                    if (sourceAttendee.EmailAddress != null)
                    {
                        string email = GetMappingResourceEmail(sourceAttendee.EmailAddress.Address);
                        if (!string.IsNullOrEmpty(email))
                        {
                            sourceAttendee.EmailAddress.Address = email;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This ConvertException is wrapped again by the calendar overload's own catch.
                throw new ConvertException("Error convert Map Event Attendees", new Error(PrinoVex.Web.Common.ErrorCode.MigrationHandlerError, ex));
            }
            return SourceAttendees;
        }

        /// <summary>
        /// Chooses the folder or file trimming rule, then strips trailing periods, so "Report..."
        /// becomes "Report"; a null result stays null.
        /// </summary>
        public static string TrimName(string Name, int Length, bool IsFolderName = false)
        {
            if (IsFolderName)
            {
                return PrinoVex.Web.Common.Helper.TrimFolderName(Name, Length)?.TrimEnd('.');
            }
            return PrinoVex.Web.Common.Helper.TrimFileName(Name, Length)?.TrimEnd('.');
        }
    }
}
