/*
 * Converts items read from one Google account (Gmail messages and labels, Drive files and folders,
 * Calendar events and calendars, Contacts and groups) into items for the account named by
 * converterParam.DestinationEmailID. Each Convert overload casts the item's native Google object
 * and clears server-assigned fields such as Id and ETag. It then remaps IDs through
 * converterParam.Folders (SourceID to DestinationID) and email addresses through
 * GetMappingResourceEmail, and wraps the object in a new item that carries over the source's
 * tracking fields. The native object is the same reference the source item holds, so the source
 * item sees every change. Folder and document conversions resolve a destination parent with
 * GetFolder, falling back to the root. Permission failures come back as warnings, while other
 * failures are rethrown as ConvertException with a per-type error code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.User;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    using Google = global::Google;
    public class GoogleToGoogle : BaseConverter
    {
        #region Private Methods
        private ProviderItem Common(ProviderItem Source,  ProviderItem Destination)
        {
            Destination.ItemDateTime = Source.ItemDateTime;
            Destination.ItemID = Source.ItemID;
            Destination.SizeEstimate = Source.SizeEstimate;
            return Destination;
        }
        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// Users need no change, so the same instance comes back as is.
        /// </summary>
        public override UserItem Convert(UserItem UserItem, ConverterParam converterParam)
        {
            return UserItem;
        }

        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            EmailItem DestinationEmailItem = null;
            try
            {
                //////////////////////////////Change Message Labels////////////////////////////////////////
                string threadId = null;
                // A non-Message Item throws InvalidCastException here, which the catch below turns
                // into a ConvertException.
                Google.Apis.Gmail.v1.Data.Message msg = (Google.Apis.Gmail.v1.Data.Message)SourceEmailItem.Item;
                IList<string> checkLabels = new List<string>();
                if (msg.LabelIds != null)
                {
                    // The inner join keeps only labels that have a folder whose SourceID matches,
                    // and yields that folder's DestinationID. Labels with no mapping are dropped,
                    // and a label matching two folders appears twice. Example: labels
                    // ["INBOX","Label_7"] with only INBOX→INBOX mapped give ["INBOX"].
                    checkLabels = msg.LabelIds.Join(converterParam.Folders, id => id, userFolder => userFolder.SourceID, (id, userFolder) => userFolder.DestinationID).ToList();
                }

                // A message with null LabelIds ends up with an empty list rather than null.
                msg.LabelIds = checkLabels;
                /////////////////////////////End Change Message Labels///////////////////////////////////
                threadId = msg.ThreadId;
                // The thread id is saved before clearing, so it survives on the wrapper's ThreadID
                // even though the message body no longer carries it.
                msg.Id = null;
                msg.ETag = null;
                msg.ThreadId = null;

                DestinationEmailItem = new EmailItem(converterParam.DestinationEmailID, msg)
                {
                    ItemDateTime = SourceEmailItem.ItemDateTime,
                    ItemID = SourceEmailItem.ItemID,
                    SizeEstimate = SourceEmailItem.SizeEstimate,
                    ThreadID = threadId
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a null argument, surfaces as ConvertException with the
                // email error code.
                throw new ConvertException("Error convert email item", new Common.Error(ErrorCode.GMCRIEMailItem, ex));
            }
            return DestinationEmailItem;
        }

        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            Folder ParentFolder = null;
            FolderItem MappedFolderItem = null;
            List<Google.Apis.Drive.v3.Data.Permission> PermissionList = null;
            Google.Apis.Drive.v3.Data.File DocFile = null;
            Google.Apis.Gmail.v1.Data.Label MessageContainer = null;
            Error Error = null;
            try
            {
                // Ensures the source's warning list exists before anything can add to it.
                if (SourceFolderItem.WarningErrors == null) { SourceFolderItem.WarningErrors = new List<Error>(); }
                // Email labels are flat, so only the other folder types resolve a destination
                // parent from ParentItemID.
                if (SourceFolderItem.FolderType != FolderType.Email) { ParentFolder = GetFolder(SourceFolderItem.ParentItemID, converterParam); }

                switch (SourceFolderItem.FolderType)
                {
                    case FolderType.Email:
                        MessageContainer = (Google.Apis.Gmail.v1.Data.Label)SourceFolderItem.Item;
                        // System labels keep their Id, while every other label has it cleared.
                        if (MessageContainer.Type != "system") { MessageContainer.Id = null; }
                        MessageContainer.ETag = null;
                        MappedFolderItem = new FolderItem(converterParam.DestinationEmailID, MessageContainer)
                        {
                            ItemName = MessageContainer.Name
                        };
                        break;
                    case FolderType.Document:
                        // Parent fallback order: the mapped parent, then the mapped well-known
                        // root folder, then a synthetic Folder whose DestinationID is "root".
                        if (ParentFolder == null) { ParentFolder = GetFolder(WellKnownFolder.ROOT_FOLDERID, converterParam); }
                        if (ParentFolder == null)
                        {
                            ParentFolder = new Folder() { CategoryType = CategoryType.Document, DestinationID = "root" };
                        }
                        // The root folder is named after the user's email address, while any other
                        // folder keeps its own name.
                        string DocumentName = SourceFolderItem.IsRootFolder == true ? SourceFolderItem.UserEmailID : SourceFolderItem.ItemName;

                        // With no native Drive object, a new folder is built with the Drive folder
                        // MIME type. ItemName is updated so the copy at the end of this method
                        // carries the chosen name.
                        if (SourceFolderItem.Item == null)
                        {
                            DocFile = new Google.Apis.Drive.v3.Data.File() { Name = DocumentName, MimeType = "application/vnd.google-apps.folder" };
                            SourceFolderItem.ItemName = DocumentName;
                        }
                        else { DocFile = (Google.Apis.Drive.v3.Data.File)SourceFolderItem?.Item; }

                        // These fields are cleared because the destination assigns its own
                        // identity, ownership and links.
                        DocFile.Id = null;
                        DocFile.ETag = null;
                        DocFile.Owners = null;
                        DocFile.LastModifyingUser = null;
                        DocFile.WebViewLink = null;
                        DocFile.WebContentLink = null;
                        DocFile.DriveId = null;
                        DocFile.Md5Checksum = null;

                        // The fallback above leaves ParentFolder set here, so Parents is replaced
                        // by the single destination parent id.
                        if (ParentFolder != null)
                        {
                            DocFile.Parents = new List<string>();
                            DocFile.Parents.Add(ParentFolder.DestinationID);
                        }

                        // Permissions are rewritten only for non-root folders that have
                        // permissions, and only when the settings ask for them.
                        if (SourceFolderItem.IsRootFolder == false && DocFile != null && DocFile.Permissions != null && converterParam.MigrationSettings.Document.MigratePermissions == true)
                        {
                            Error = null;
                            // If Permissions is not a List, the cast yields null, and
                            // SetPermissionToDocument then sets an empty permission list.
                            PermissionList = DocFile.Permissions as List<Google.Apis.Drive.v3.Data.Permission>;
                            DocFile = this.SetPermissionToDocument(DocFile, PermissionList, out Error);
                        }

                        MappedFolderItem = new FolderItem(converterParam.DestinationEmailID, DocFile);
                        // Error is still null when permissions were not processed, and otherwise
                        // holds the warning from SetPermissionToDocument.
                        MappedFolderItem.AddWarningErrortoItem(Error);
                        break;
                    case FolderType.Contact:
                        // Only Title, Summary and Content are copied into a fresh group. If Item
                        // is not a Group, MappedFolderItem stays null, the property copy below
                        // throws, and the call ends in ConvertException.
                        if (SourceFolderItem.Item is Google.Contacts.Group)
                        {
                            Google.Contacts.Group NativeGroup = (Google.Contacts.Group)SourceFolderItem.Item;
                            Google.Contacts.Group contactGroup = new Google.Contacts.Group()
                            {
                                Title = NativeGroup.Title,
                                Summary = NativeGroup.Summary,
                                Content = NativeGroup.Content
                            };
                            MappedFolderItem = new FolderItem(converterParam.DestinationEmailID, contactGroup);
                        }
                        break;
                    case FolderType.Calendar:
                    case FolderType.PublicCalendar:
                        // The calendar list entry is reused with Id and ETag cleared. A different
                        // object type leaves MappedFolderItem null, with the same outcome as
                        // above.
                        if (SourceFolderItem.Item is Google.Apis.Calendar.v3.Data.CalendarListEntry)
                        {
                            Google.Apis.Calendar.v3.Data.CalendarListEntry SourceCalender = (Google.Apis.Calendar.v3.Data.CalendarListEntry)SourceFolderItem.Item;
                            SourceCalender.Id = null;
                            SourceCalender.ETag = null;
                            MappedFolderItem = new FolderItem(converterParam.DestinationEmailID, SourceCalender);
                        }
                        break;
                    default:
                        break;
                }

                // A null MappedFolderItem, whether from an unmatched case or the default branch,
                // throws here and is wrapped below.
                MappedFolderItem.IsRootFolder = SourceFolderItem.IsRootFolder;
                MappedFolderItem.FolderType = SourceFolderItem.FolderType;
                MappedFolderItem.Path = SourceFolderItem.Path;
                // This is the parent's destination id, or null for email labels.
                MappedFolderItem.ParentItemID = ParentFolder?.DestinationID;
                MappedFolderItem.ItemDateTime = SourceFolderItem.ItemDateTime;
                MappedFolderItem.ItemID = SourceFolderItem.ItemID;
                // For email labels this replaces the label Name set earlier with the source item's
                // ItemName.
                MappedFolderItem.ItemName = SourceFolderItem.ItemName;
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new Common.Error(ErrorCode.GMCRIFolderItem, ex));
            }
            return MappedFolderItem;
        }

        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam converterParam)
        {
            List<Google.Apis.Drive.v3.Data.Permission> PermissionList = null;

            DocumentItem MappedDocumentItem = null;
            Error Error = null;
            try
            {
                // The Drive file object is edited in place and becomes the destination body.
                Google.Apis.Drive.v3.Data.File DestinationFile = (Google.Apis.Drive.v3.Data.File)SourceDocumentItem.Item;
                if (DestinationFile.Permissions != null)
                {
                    PermissionList = DestinationFile.Permissions as List<Google.Apis.Drive.v3.Data.Permission>;
                }

                // Without permission migration, the file keeps its source Permissions unchanged.
                if (converterParam.MigrationSettings.Document.MigratePermissions == true)
                {
                    DestinationFile = this.SetPermissionToDocument(DestinationFile, PermissionList, out Error);
                }

                // Only the first parent is used, and any others are discarded. A file with no
                // Parents keeps null, and its parent is not resolved.
                if (DestinationFile.Parents != null)
                {
                    string ParentID = DestinationFile.Parents[0];
                    Folder ParentFolder = GetFolder(ParentID, converterParam);
                    // Attachments are placed in the calendar folder whose SourceID is the category
                    // plus "_CalendarFolder". Example: a CategoryType printing as Document looks
                    // up "Document_CalendarFolder", and if that is not found the root fallbacks
                    // apply.
                    if (SourceDocumentItem.IsAttachment)
                    {
                        string CalendarFolderID = converterParam.CategoryType + "_" + WellKnownFolderSupported.CalendarFolder.ToString();
                        ParentFolder = converterParam.Folders.Where(f => f.SourceID == CalendarFolderID).FirstOrDefault();
                    }
                    if (ParentFolder == null) { ParentFolder = GetFolder(WellKnownFolder.ROOT_FOLDERID, converterParam); }
                    if (ParentFolder == null)
                    {
                        ParentFolder = new Folder() { CategoryType = CategoryType.Document, DestinationID = "root" };
                    }
                    DestinationFile.Parents = new List<string>();
                    DestinationFile.Parents.Add(ParentFolder.DestinationID);
                }
                // These server-assigned or read-only Drive fields are cleared so that only the
                // descriptive metadata remains. MimeType is cleared too, but the wrapper keeps the
                // source MimeType.
                DestinationFile.Id = null;
                DestinationFile.Owners = null;
                DestinationFile.Md5Checksum = null;
                DestinationFile.ETag = null;
                DestinationFile.FileExtension = null;
                DestinationFile.FullFileExtension = null;
                DestinationFile.WebViewLink = null;
                DestinationFile.WebContentLink = null;
                DestinationFile.OriginalFilename = null;
                DestinationFile.AppProperties = null;
                DestinationFile.Capabilities = null;
                DestinationFile.DriveId = null;
                DestinationFile.ExplicitlyTrashed = null;
                DestinationFile.ExportLinks = null;
                DestinationFile.HasAugmentedPermissions = null;
                DestinationFile.HasThumbnail = null;
                DestinationFile.HeadRevisionId = null;
                DestinationFile.IconLink = null;
                DestinationFile.IsAppAuthorized = null;
                DestinationFile.Kind = null;
                DestinationFile.LastModifyingUser = null;
                DestinationFile.ModifiedByMe = null;
                DestinationFile.ModifiedByMeTime = null;
                DestinationFile.OwnedByMe = null;
                DestinationFile.PermissionIds = null;
                DestinationFile.QuotaBytesUsed = null;
                DestinationFile.Shared = null;
                DestinationFile.SharedWithMeTime = null;
                DestinationFile.SharedWithMeTimeRaw = null;
                DestinationFile.SharingUser = null;
                DestinationFile.Size = null;
                DestinationFile.Spaces = null;
                DestinationFile.TeamDriveId = null;
                DestinationFile.ThumbnailLink = null;
                DestinationFile.ThumbnailVersion = null;
                DestinationFile.Trashed = null;
                DestinationFile.TrashedTime = null;
                DestinationFile.TrashingUser = null;
                DestinationFile.Version = null;
                DestinationFile.VideoMediaMetadata = null;
                DestinationFile.ViewedByMe = null;
                DestinationFile.ViewersCanCopyContent = null;
                DestinationFile.WebContentLink = null;
                DestinationFile.WebViewLink = null;
                DestinationFile.MimeType = null;
                // Content and chunk state (FileData, ChunkDownloadURL, IsEOF, IsPartialData) pass
                // through unchanged next to the cleaned metadata.
                MappedDocumentItem = new DocumentItem(converterParam.DestinationEmailID, DestinationFile)
                {
                    ItemDateTime = SourceDocumentItem.ItemDateTime,
                    ItemID = SourceDocumentItem.ItemID,
                    SizeEstimate = SourceDocumentItem.SizeEstimate,
                    Path = SourceDocumentItem.Path,
                    ItemName = SourceDocumentItem.ItemName,
                    FileData = SourceDocumentItem.FileData,
                    MimeType = SourceDocumentItem.MimeType,
                    ChunkDownloadURL = SourceDocumentItem.ChunkDownloadURL,
                    IsAttachment = SourceDocumentItem.IsAttachment,
                    IsEOF = SourceDocumentItem.IsEOF,
                    IsPartialData = SourceDocumentItem.IsPartialData
                };
                // Any permission failure is attached to the result as a warning instead of failing
                // the conversion.
                MappedDocumentItem.AddWarningErrortoItem(Error);
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert document item", new Common.Error(ErrorCode.GMCRIDocumentItem, ex));
            }
            return MappedDocumentItem;
        }

        /// <summary>
        /// The permission list is rebuilt against the destination domain. An entry with an email
        /// address is kept only when GetMappingResourceEmail returns a non-empty address, which
        /// replaces the original. Entries without an email are kept as they are. Example:
        /// [a@src→a@dst, b@src unmapped, link permission] becomes [a@dst, link permission].
        /// </summary>
        private Google.Apis.Drive.v3.Data.File SetPermissionToDocument(Google.Apis.Drive.v3.Data.File DestinationFile, List<Google.Apis.Drive.v3.Data.Permission> PermissionList, out Error Error)
        {
            string TargetPermissionEmailAddress = null;
            Error = null;
            try
            {
                List<Google.Apis.Drive.v3.Data.Permission> NewPermissionList = new List<Google.Apis.Drive.v3.Data.Permission>();
                if (PermissionList != null)
                {
                    foreach (Google.Apis.Drive.v3.Data.Permission Permission in PermissionList)
                    {
                        if (Permission.EmailAddress != null)
                        {
                            TargetPermissionEmailAddress = GetMappingResourceEmail(Permission.EmailAddress);
                            if (!string.IsNullOrEmpty(TargetPermissionEmailAddress))
                            {
                                // The Permission object is changed in place, so if a later step
                                // fails, emails already rewritten stay rewritten.
                                Permission.EmailAddress = TargetPermissionEmailAddress;
                                NewPermissionList.Add(Permission);
                            }
                        }
                        else
                        {
                            NewPermissionList.Add(Permission);
                        }
                    }
                }
                // A null input list leaves the file with an empty permission list.
                DestinationFile.Permissions = NewPermissionList;
                return DestinationFile;
            }
            catch (Exception ex)
            {
                // The error is handed back through the out parameter and not thrown, and the file
                // returns with whatever Permissions it had before this call.
                Error = new Common.Error(ErrorCode.GMCRIDUMTemppth, ex);
            }
            return DestinationFile;
        }

        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            CalendarItem CalendarItem = null;
            string ParentEmailID = null;
            try
            {
                Google.Apis.Calendar.v3.Data.Event SourceCalendar = (Google.Apis.Calendar.v3.Data.Event)SourceCalendarItem.Item;
                // Clearing Id and ETag lets the destination create the event as a new one.
                SourceCalendar.ETag = null;
                SourceCalendar.Id = null;
                if (SourceCalendar.Organizer?.Email != null)
                {
                    // The organizer's email is looked up as a folder SourceID, and the match's
                    // DestinationID becomes the event's parent.
                    ParentEmailID = converterParam.Folders.Where(folder => folder.SourceID == SourceCalendar.Organizer.Email).FirstOrDefault()?.DestinationID;
                }
                string OrganizerEmail = GetMappingResourceEmail(SourceCalendar.Organizer?.Email);
                // Organizer email precedence: the mapped resource email, then the folder
                // destination id, then the original email. Example: an unmapped organizer with no
                // matching folder keeps its source address.
                SourceCalendar.Organizer = new Google.Apis.Calendar.v3.Data.Event.OrganizerData()
                {
                    Email = OrganizerEmail ?? ParentEmailID ?? SourceCalendar.Organizer?.Email,
                    DisplayName = SourceCalendar.Organizer?.DisplayName,
                    Self = SourceCalendar.Organizer?.Self
                };

                if (SourceCalendar.Attendees != null)
                {
                    List<Google.Apis.Calendar.v3.Data.EventAttendee> attendeeslist = new List<Google.Apis.Calendar.v3.Data.EventAttendee>();
                    foreach (var attendee in SourceCalendar.Attendees)
                    {
                        // At most 200 attendees are kept, and the rest are dropped.
                        if (attendeeslist.Count >= 200)
                        {
                            break;
                        }
                        // Attendee emails go first through the resource mapping. Failing that,
                        // group calendar addresses are translated through the folders. Any other
                        // address stays unchanged, and the attendee is still kept.
                        string TargetPermissionEmailAddress = GetMappingResourceEmail(attendee?.Email);
                        if (!string.IsNullOrEmpty(TargetPermissionEmailAddress))
                        {
                            attendee.Email = TargetPermissionEmailAddress;
                        }
                        else if (attendee.Email != null && attendee.Email.Contains("group.calendar.google.com"))
                        {
                            string calenderEmailID = converterParam.Folders.Where(folder => folder.SourceID == attendee.Email).FirstOrDefault()?.DestinationID;
                            if (!string.IsNullOrEmpty(calenderEmailID))
                            {
                                attendee.Email = calenderEmailID;
                            }
                        }
                        attendeeslist.Add(attendee);
                    }
                    SourceCalendar.Attendees = attendeeslist;
                }

                // ParentItemID is the organizer's destination calendar when one was found, and
                // null otherwise.
                CalendarItem = new CalendarItem(converterParam.DestinationEmailID, SourceCalendar)
                {
                    ItemDateTime = SourceCalendarItem.ItemDateTime,
                    ItemID = SourceCalendarItem.ItemID,
                    HasAttachments = SourceCalendarItem.HasAttachments,
                    Attachments = SourceCalendarItem.Attachments,
                    ItemName = SourceCalendarItem.ItemName,
                    ParentItemID = ParentEmailID,
                    Path = SourceCalendarItem.Path
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert calendar item", new Common.Error(ErrorCode.GMCRICalendarItem, ex));
            }

            return CalendarItem;
        }

        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam converterParam)
        {
            ContactItem MappedContactItem = null;
            try
            {
                Google.Contacts.Contact Contact = (Google.Contacts.Contact)SourceContactItem.Item;
                // A null GroupMembership throws here and ends in ConvertException.
                for (int i = 0; i < Contact.GroupMembership.Count; i++)
                {
                    Google.GData.Contacts.GroupMembership groupMembership = Contact.GroupMembership[i];
                    // Each membership's HRef is swapped for the matching folder's DestinationID.
                    // Memberships with no match get a null HRef.
                    string DestinationGroupID = converterParam.Folders.Where(folder => folder.SourceID == groupMembership.HRef).FirstOrDefault()?.DestinationID;
                    groupMembership.HRef = DestinationGroupID;
                }
                // Photo bytes and name are carried over from the source item beside the rewritten
                // contact.
                MappedContactItem = new ContactItem(converterParam.DestinationEmailID, Contact)
                {
                    ItemDateTime = SourceContactItem.ItemDateTime,
                    ItemID = SourceContactItem.ItemID,
                    Photobytes = SourceContactItem.Photobytes,
                    ItemName = SourceContactItem.ItemName
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert contact item", new Common.Error(ErrorCode.GMCRIContactItem, ex));
            }
            return MappedContactItem;
        }
        #endregion Public Methods
    }
}
