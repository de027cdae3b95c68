/*
 * Turns items read from a Microsoft source (Graph folders, drive items, contacts and calendar
 * events, plus Exchange Web Services email messages) into the objects used by the Google Drive,
 * Gmail, Google Calendar and Google Contacts client libraries. Each public Convert overload
 * handles one item kind and wraps the result in a new item for converterParam.DestinationEmailID,
 * copying bookkeeping fields from the source item. Parents are resolved through
 * converterParam.Folders: the record whose SourceID equals the source parent id supplies the
 * destination DestinationID, so a child finds its parent only if that parent's record is already
 * in the list. Calendar recurrence is turned into one RRULE string by a chain of private builders.
 * Any exception inside a step is rethrown as a ConvertException carrying the conversion error
 * code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Graph;
using File = Google.Apis.Drive.v3.Data.File;
using GoogleDrive = Google.Apis.Drive.v3.Data;
using Google.Apis.Calendar.v3.Data;
using PrinoVex.Web.Common;
using Error = PrinoVex.Web.Common.Error;
using Attachment = Microsoft.Graph.Attachment;
using GoogleCalendarEvent = Google.Apis.Calendar.v3.Data.Event;
using Google.Apis.Gmail.v1.Data;
using System.Globalization;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Contact = Google.Contacts.Contact;
using EmailAddress = Microsoft.Graph.EmailAddress;
using PrinoVex.Web.DataProvider.Model.User;
using Folder = PrinoVex.Web.DataProvider.Model.User.Folder;
using Event = Microsoft.Graph.Event;
using System.Text;
using System.Net.Mime;
using GData = Google.GData.Client;
using DriveItem = Microsoft.Graph.DriveItem;
using CalendarEvent = Microsoft.Graph.Event;
using System.Xml;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    using Google = global::Google;
    /// <summary>
    /// One instance holds the mapping tables built in its constructor and the email folder counter,
    /// so the suffixes given to clashing folder names depend on how many clashes this same instance
    /// has already seen.
    /// </summary>
    public class MicrosoftToGoogle : BaseConverter
    {
        /// <summary>
        /// Keys 0 to 9 are looked up by the integer value of a Graph calendar's Color. A value
        /// outside these keys leaves the calendar with no colors. Entry 9 also serves as the
        /// foreground color for every mapped calendar.
        /// </summary>
        Dictionary<int, string> CalendarColorMapping;
        /// <summary>
        /// Keys are exact source folder display names, matched case-sensitively by the default
        /// string comparer. Most values are Gmail system label ids; Outbox instead maps to a plain
        /// user label name.
        /// </summary>
        Dictionary<string, string> EmailFolderMappings;
        /// <summary>
        /// A value here is a SourceID to look up in converterParam.Folders, and that record's
        /// DestinationID becomes an extra label. The keys are the Archive label id and the
        /// importance name "Low", which are the only keys the email converter looks up.
        /// </summary>
        Dictionary<string, string> EmailLabelMappings;
        /// <summary>
        /// Suffix counter for trimmed email folder names that clash with an existing destination
        /// name. It starts at 1, grows by one per clash and is never reset, so two different
        /// clashing names get "_1" and then "_2".
        /// </summary>
        int count = 1;

        /// <summary>
        /// Lower-case names that a top-level folder must not take as its own label name. They are
        /// compared against the lower-cased folder name, and a match gets a leading underscore.
        /// </summary>
        List<string> GsuitFolderCollection;

        public MicrosoftToGoogle()
        {
            CalendarColorMapping = new Dictionary<int, string> { { 0, "#326872" }, { 1, "#93C572" }, { 2, "#FFC324" }, { 3, "#bfbfbd" }, { 4, "#ffe135" }, { 5, "#33e8d9" }, { 6, "#fc8eac" }, { 7, "#665044" }, { 8, "#ff6347" }, { 9, "#000000" } };
            EmailFolderMappings = new Dictionary<string, string>
            {
                { "Outbox","Microsoft Outbox" },
                { "Archive","CATEGORY_PERSONAL"},
                { "Inbox","INBOX"},
                { "Sent Items","SENT"},
                { "Drafts","DRAFT"},
                {"Junk Email","SPAM" },
                {"Deleted Items","TRASH" },

                
            };
            EmailLabelMappings = new Dictionary<string, string>
            {
                { "CATEGORY_PERSONAL", "Email_ArchiveEmail" },
                { "Low", "Email_LowPriorityEmail"}
            };
            GsuitFolderCollection = new List<string> { "important", "chats", "chat", "spam", "all mail", "snoozed", "starred", "scheduled", "social", "updates", "promotions", "forums", "sent", "trash" };
        }

        /// <summary>
        /// Method to convert folder items
        /// </summary>
        /// <param name="SourceFolderItem">Folder item to convert</param>
        /// <param name="converterParam">External parameters required for conversion</param>
        /// <returns>Convert folder item in destination format</returns>
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            FolderItem DestinationFolderItem = null;
            // Only the four folder kinds below are handled. Any other FolderType falls through,
            // and the caller gets null rather than an exception.
            switch (SourceFolderItem.FolderType)
            {
                case FolderType.Email:
                    DestinationFolderItem = OperateEmailFolder(SourceFolderItem, converterParam);
                    break;

                case FolderType.Document:
                    DestinationFolderItem = OperateDriveFolder(SourceFolderItem, converterParam);
                    break;

                case FolderType.Contact:
                    DestinationFolderItem = OperateContactFolder(SourceFolderItem, converterParam);
                    break;

                case FolderType.Calendar:
                case FolderType.CalendarGroup:
                    DestinationFolderItem = OperateCalendarFolder(SourceFolderItem, converterParam);
                    break;
            }

            return DestinationFolderItem;
        }

        /// <summary>
        /// Makes a Contacts group titled with the Graph folder's DisplayName. The source
        /// bookkeeping fields are copied unchanged, including ItemID and ParentItemID, so the
        /// result still refers to source ids.
        /// </summary>
        private FolderItem OperateContactFolder(FolderItem sourceFolderItem, ConverterParam converterParam)
        {
            FolderItem destinationFolderItem = null;
            try
            {
                // The cast throws if Item is not a ContactFolder, and the catch below turns that
                // into a ConvertException.
                var sourceContactFolder = (ContactFolder)sourceFolderItem.Item;

                Google.Contacts.Group destinationContactGroup = new Google.Contacts.Group() { Title = sourceContactFolder.DisplayName };
                destinationFolderItem = new FolderItem(converterParam.DestinationEmailID, destinationContactGroup)
                {
                    FolderType = sourceFolderItem.FolderType,
                    IsPartialData = sourceFolderItem.IsPartialData,
                    IsRootFolder = sourceFolderItem.IsRootFolder,
                    ItemID = sourceFolderItem.ItemID,
                    ItemName = sourceFolderItem.ItemName,
                    ParentItemID = sourceFolderItem.ParentItemID,
                    Path = sourceFolderItem.Path,
                    ItemDateTime = sourceFolderItem.ItemDateTime
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert contact folder item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
            return destinationFolderItem;
        }

        private FolderItem OperateCalendarFolder(FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            FolderItem DestinationFolderItem = null;
            try
            {
                string summary = null;
                string color = null;
                string fGColor = null;
                // A calendar group contributes only its name and never gets colors.
                if (SourceFolderItem.Item is CalendarGroup)
                {
                    CalendarGroup sourceCalendarGroup = (CalendarGroup)SourceFolderItem.Item;
                    summary = sourceCalendarGroup.Name;
                    string id = sourceCalendarGroup.Id;
                }
                if (SourceFolderItem.Item is Microsoft.Graph.Calendar)
                {
                    Microsoft.Graph.Calendar sourceCalendar = (Microsoft.Graph.Calendar)SourceFolderItem.Item;
                    summary = sourceCalendar.Name;
                    string id = sourceCalendar.Id;
                    // When Color is null or its value is not a key in the table, both colors stay
                    // null. For example, a Color that casts to 2 gives the background from key 2
                    // and the foreground from key 9.
                    if (sourceCalendar.Color.HasValue)
                    {
                        if (CalendarColorMapping.Keys.Contains((int)sourceCalendar.Color.Value))
                        {
                            color = CalendarColorMapping[(int)sourceCalendar.Color.Value];
                            fGColor = CalendarColorMapping[9];
                        }
                    }
                }
                var entry = new CalendarListEntry
                {
                    Summary = summary,
                    BackgroundColor = color,
                    ForegroundColor = fGColor
                };
                // A calendar whose summary is exactly "Calendar" becomes the primary calendar
                // while no record with SourceName "Calendar" exists yet: its Id becomes the
                // destination mailbox address and Primary is set. If such a record is already
                // present, it is created as an ordinary calendar with no Id.
                if (converterParam.Folders.Where(f => f.SourceName == "Calendar").Count() == 0 && entry.Summary == "Calendar")
                {
                    entry.Id = converterParam.DestinationEmailID;
                    entry.Primary = true;
                }
                // The folder fields are copied as they are, so ParentItemID keeps the source
                // parent id.
                DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, entry)
                {
                    FolderType = SourceFolderItem.FolderType,
                    IsPartialData = SourceFolderItem.IsPartialData,
                    IsRootFolder = SourceFolderItem.IsRootFolder,
                    ItemDateTime = SourceFolderItem.ItemDateTime,
                    ItemID = SourceFolderItem.ItemID,
                    ParentItemID = SourceFolderItem.ParentItemID,
                    ItemName = SourceFolderItem.ItemName,
                    Path = SourceFolderItem.Path
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert calendar folder item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
            return DestinationFolderItem;
        }

        /// <summary>
        /// Builds a Gmail label whose Name is a slash-separated path: ancestor names come from
        /// converterParam.Folders, followed by this folder's own name after trimming,
        /// de-duplication and escaping. A folder with no prefix whose name is well known becomes a
        /// system label instead.
        /// </summary>
        private FolderItem OperateEmailFolder(FolderItem SourceFolderItem, ConverterParam converterParam)
        {

            FolderItem DestinationFolderItem = null;
            StringBuilder sb = new StringBuilder(1024);
            String FolderType = null;
            Folder parentFolder = null;
            String SourceFolderName = null;
            String destinationFolderName = null;
            try
            {
                SourceFolderName = SourceFolderItem.ItemName;
                // A name longer than MaxFolderNameLength is trimmed by Helper.TrimFolderName. If
                // another source folder already owns that trimmed destination name, the counter is
                // appended. Example: a long name trimmed to "Projects", already held by a folder
                // with a different SourceID, becomes "Projects_1", and count moves to 2.
                if (SourceFolderName.Length > converterParam.MigrationSettings.Email.MaxFolderNameLength)
                {
                    SourceFolderName = Helper.TrimFolderName(SourceFolderName, converterParam.MigrationSettings.Email.MaxFolderNameLength);
                    var existingFolderName = converterParam.Folders.Where(f => f.DestinationName == SourceFolderName).FirstOrDefault();

                    if (existingFolderName != null && existingFolderName.SourceID != SourceFolderItem.ItemID)
                    {

                        SourceFolderName = SourceFolderName + "_" + count;
                        count += 1;
                    }
                }
                // The slash separates path levels in the label name, so a slash inside one
                // folder's name is replaced with an underscore; "A/B" becomes "A_B".
                if (SourceFolderName.Contains("/"))
                {
                    SourceFolderName = SourceFolderName.Replace("/", "_");
                }

                if (SourceFolderItem.ParentItemID != null)
                {

                    // This walks up the ancestry. The first step matches the source parent id.
                    // Each later step matches a record whose DestinationID equals the current
                    // record's DestinationParentID. Every name is inserted at the front with a
                    // trailing "/", so the top-most ancestor ends up first; a parent "Work" under
                    // "Clients" gives "Clients/Work/".
                    parentFolder = converterParam.Folders.Where(f => f.SourceID == SourceFolderItem.ParentItemID).FirstOrDefault();
                    while (parentFolder != null)
                    {

                        // The name already used at the destination is preferred. Without it, the
                        // parent's source name is used, trimmed to the same length limit.
                        if (!string.IsNullOrEmpty(parentFolder.DestinationName))
                        {

                            sb.Insert(0, $"{parentFolder.DestinationName}{"/"}");
                        }
                        else
                        {
                            destinationFolderName = parentFolder.SourceName;
                            if (destinationFolderName.Length > converterParam.MigrationSettings.Email.MaxFolderNameLength)
                            {
                                destinationFolderName = Helper.TrimFolderName(destinationFolderName, converterParam.MigrationSettings.Email.MaxFolderNameLength);
                            }
                            sb.Insert(0, $"{destinationFolderName}{"/"}");
                        }

                        parentFolder = converterParam.Folders.Where(f => f.DestinationID == parentFolder.DestinationParentID).FirstOrDefault();
                    }


                    // When the direct parent has no record, a name that matches a reserved name
                    // case-insensitively gets a leading underscore; "Starred" becomes "_Starred".
                    // This is checked only for folders that have a ParentItemID.
                    if (converterParam.Folders.Where(f => f.SourceID == SourceFolderItem.ParentItemID).FirstOrDefault() == null && GsuitFolderCollection.Contains(SourceFolderName.ToLower()))
                    {
                        SourceFolderName = "_" + SourceFolderName;
                    }

                    // If the ancestor prefix alone is longer than MaxPathLength, the prefix is
                    // dropped and the folder is handled like a top-level one below.
                    if (sb.Length > converterParam.MigrationSettings.Email.MaxPathLength)
                    {
                        parentFolder = null;
                        sb.Length = 0;
                    }

                    // With no prefix, an ItemName that matches a key exactly becomes a system
                    // label with that id; "Sent Items" gives Name and Id "SENT". Outbox instead
                    // becomes the user label "Microsoft Outbox". The lookup uses the original
                    // ItemName, not the trimmed or escaped one.
                    if (sb.Length == 0)
                    {
                        if (EmailFolderMappings.Keys.Contains(SourceFolderItem.ItemName))
                        {
                            switch (SourceFolderItem.ItemName)
                            {
                                case "Archive":
                                    sb.Append(EmailFolderMappings["Archive"]);
                                    FolderType = "system";
                                    break;

                                case "Outbox":
                                    sb.Append(EmailFolderMappings["Outbox"]);
                                    FolderType = "user";
                                    break;
                                default:
                                    sb.Append(EmailFolderMappings[SourceFolderItem.ItemName]);
                                    FolderType = "system";
                                    break;
                            }
                        }
                        else
                        {
                            sb.Append(SourceFolderName);
                        }
                    }
                    else
                    {
                        // Under a prefix the well-known mapping is not applied, so a nested
                        // "Inbox" below "Clients/" stays the user label "Clients/Inbox".
                        sb.Append(SourceFolderName);
                    }
                }



                // Anything not mapped to a system label is a user label.
                if (FolderType == null)
                {
                    FolderType = "user";
                }
                // A folder with no ParentItemID skipped the whole block above and arrives here
                // with an empty builder. It gets a user label with its own name, without the
                // reserved-name underscore.
                if (sb.Length == 0)
                {
                    sb.Append(SourceFolderName);
                }

                // Slashes are trimmed from both ends of the path. A system label also uses that
                // string as its Id, while a user label leaves Id null.
                var DestinationFolder = new Label()
                {
                    Name = sb.ToString().Trim('/'),
                    Type = FolderType,
                    Id = FolderType == "system" ? sb.ToString().Trim('/') : null
                };

                // Path and ItemName carry the destination names, so ItemName is the trimmed and
                // escaped name rather than the source one.
                DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, DestinationFolder)
                {
                    Path = DestinationFolder.Name,
                    ItemName = SourceFolderName,
                    ParentItemID = parentFolder?.DestinationID,
                    ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime,
                    ItemDateTime = SourceFolderItem.ItemDateTime
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email folder item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }

            return DestinationFolderItem;
        }

        /// <summary>
        /// Operate drive folder
        /// </summary>
        /// <param name="SourceFolderItem">Source folder</param>
        /// <param name="converterParam">External parameters</param>
        /// <returns>Destination folder</returns>
        private FolderItem OperateDriveFolder(FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            FolderItem DestinationFolderItem = null;
            File DestinationFolder = null;
            DriveItem sourceDriveItem = null;

            try
            {
                // With no Graph item, a DriveItem holding only a name is built: the user's email
                // address for the root folder, otherwise ItemName. It has no description and no
                // permissions.
                if (SourceFolderItem.Item != null)
                {
                    sourceDriveItem = (DriveItem)SourceFolderItem.Item;
                }

                if (sourceDriveItem == null)
                {
                    sourceDriveItem = new DriveItem()
                    {
                       Name = SourceFolderItem.IsRootFolder ? SourceFolderItem.UserEmailID : SourceFolderItem.ItemName,
                    };
                }
                // This MIME type is how Google Drive marks a file as a folder.
                DestinationFolder = new File()
                {
                    Name = sourceDriveItem.Name,
                    MimeType = "application/vnd.google-apps.folder",
                    Description = sourceDriveItem.Description,
                    CreatedTime = SourceFolderItem.ItemCreatedDateTime,
                    ModifiedTime = SourceFolderItem.ItemDateTime
                };
                // Parents is set only when the parent has a record, and then that record's
                // DestinationID is the single parent. "ROOT" is rewritten to "root", the alias
                // Drive uses for the user's root folder. Without a record, Parents stays null.
                if (converterParam.Folders.Where(f => f.SourceID == SourceFolderItem.ParentItemID).FirstOrDefault() == null)
                {
                    DestinationFolder.Parents = null;
                }
                else
                {
                    DestinationFolder.Parents = new List<string> { converterParam.Folders.Where(f => f.SourceID == SourceFolderItem.ParentItemID).FirstOrDefault()?.DestinationID };

                    if (DestinationFolder.Parents[0] == "ROOT")
                        DestinationFolder.Parents[0] = "root";
                }
                // Permissions are copied only when the setting asks for them. A DriveItem built
                // above without a Graph item has null Permissions, so nothing is added for it.
                if (converterParam.MigrationSettings.Document.MigratePermissions)
                {
                    SetPermissionToDocument(ref DestinationFolder, sourceDriveItem.Permissions?.ToList(), SourceFolderItem.UserEmailID);
                }

                // ParentItemID takes the destination parent id, or null, while the contact and
                // calendar folder converters keep the source parent id.
                DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, DestinationFolder)
                {
                    FolderType = SourceFolderItem.FolderType,
                    IsPartialData = SourceFolderItem.IsPartialData,
                    IsRootFolder = SourceFolderItem.IsRootFolder,
                    ItemDateTime = SourceFolderItem.ItemDateTime,
                    ItemID = SourceFolderItem.ItemID,
                    ItemName = SourceFolderItem.ItemName,
                    ParentItemID = DestinationFolder.Parents?[0],
                    Path = SourceFolderItem.Path,
                    SizeEstimate = SourceFolderItem.SizeEstimate
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert drive folder item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }

            return DestinationFolderItem;
        }

        /// <summary>
        /// Maps source sharing entries to Drive user permissions. Only users with an email key
        /// are considered. An empty role list means read access. "owner" stays owner only for the
        /// source mailbox's own address and otherwise becomes "write". Owner entries are never
        /// copied, because ownership moves with the account itself. Read becomes "reader", and any
        /// other role becomes "writer".
        /// </summary>
        private void SetPermissionToDocument(ref GoogleDrive.File DestinationFile, List<Permission> PermissionList, string SourceEmailId)
        {
            string destinationEmailAddress = null;
            GoogleDrive.Permission permission = null;
            List<GoogleDrive.Permission> permissionsList = new List<GoogleDrive.Permission>();

            try
            {
                if (PermissionList != null)
                {
                    foreach (var item in PermissionList)
                    {
                        if (item.GrantedTo?.User?.AdditionalData?.ContainsKey("email") == true)
                        {
                            permission = new GoogleDrive.Permission();
                            string permissionRole = null;
                            // A null Roles goes to the else branch and yields a null role, which
                            // becomes "writer" below. An empty list counts as read. Otherwise the
                            // first role decides; ["write", "read"] gives "write".
                            if (item.Roles != null && item.Roles.Count() == 0)
                            {
                                permissionRole = "read";
                            }
                            else
                                permissionRole = item.Roles?.ToList()[0].ToString();
                           
                            if (permissionRole == "owner" && item.GrantedTo.User.AdditionalData["email"].ToString() != SourceEmailId)
                            {
                                permissionRole = "write";
                            }
                            // The role is set before the address lookup, so an entry whose mapped
                            // address is empty is dropped even though it already had a role.
                            if (permissionRole != "owner")
                            {
                                if (permissionRole == "read")
                                    permission.Role = "reader";
                                else
                                    permission.Role = "writer";

                            string sourceResourceEmailID = item.GrantedTo.User.AdditionalData?["email"].ToString();
                            // GetMappingResourceEmail turns the source address into its
                            // destination address. An empty result means the user is left out of
                            // the file's permissions.
                            destinationEmailAddress = GetMappingResourceEmail(sourceResourceEmailID);
                            
                            if (!string.IsNullOrEmpty(destinationEmailAddress))
                            {
                                
                                permission.EmailAddress = !string.IsNullOrEmpty(destinationEmailAddress) ? destinationEmailAddress : null;
                                permission.Type = "user";
                                if (permission.EmailAddress != null && permission.Role != null)
                                {
                                    // The Permissions list is created only when the first
                                    // permission is added, so a file with no mapped users keeps
                                    // Permissions null.
                                    if (DestinationFile.Permissions == null)
                                        DestinationFile.Permissions = new List<GoogleDrive.Permission>();
                                    DestinationFile.Permissions.Add(permission);
                                }
                            }
                            }

                        }
                    }
                }

             }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert set document permissions", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
        }

        /// <summary>
        /// Convert source email item in MIME format
        /// </summary>
        /// <param name="SourceEmailItem">Email item</param>
        /// <param name="converterParam">External parameters</param>
        /// <returns>Destination document item</returns>
        public override DocumentItem ConvertEMLMime(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            byte[] emailContent = null;
            DocumentItem DestinationEMLMimeItem = null;

            try
            {
                // The raw MIME bytes of the Exchange message become the file content. The cast
                // fails for any other item type, and the catch turns that into a ConvertException.
                emailContent = ((Microsoft.Exchange.WebServices.Data.EmailMessage)SourceEmailItem.Item).MimeContent.Content;

                // The .eml file is placed in the Drive folder recorded under SourceID
                // "Document_EmailFolder". When there is no such record, the parent list holds one
                // null entry.
                string destinationParentId = converterParam.Folders.Where(f => f.SourceID == "Document_EmailFolder").FirstOrDefault()?.DestinationID;
                var destinationFile = new File
                {
                    MimeType = "message/rfc822",
                    Name = SourceEmailItem.ItemName + ".eml",
                    Parents = new List<string> { destinationParentId }
                };

                // The "_DRIVE" suffix keeps the file's ItemID apart from the email's own ItemID;
                // "abc" becomes "abc_DRIVE". SizeEstimate is the byte count of the MIME content.
                DestinationEMLMimeItem = new DocumentItem(converterParam.DestinationEmailID, destinationFile)
                {
                    ItemID = SourceEmailItem.ItemID + "_DRIVE",
                    IsAttachment = false,
                    IsPartialData = false,
                    ItemName = destinationFile.Name,
                    SizeEstimate = emailContent.Length,
                    IsEOF = false,
                    IsNewVersion = false,
                    IsSharedDriveItem = false,
                    MimeType = "message/rfc822",
                    ParentItemID = destinationFile.Parents[0],
                    FileData = emailContent
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert EML MIME item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }

            return DestinationEMLMimeItem;
        }

        /// <summary>
        /// Convert source email item
        /// </summary>
        /// <param name="SourceEmailItem">Email item</param>
        /// <param name="converterParam">External parameters</param>
        /// <returns>Destination email item</returns>
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            EmailItem DestinationEmailItem = null;
            try
            {
                var SourceEmail = (Microsoft.Exchange.WebServices.Data.EmailMessage)SourceEmailItem.Item;

                char[] charsToTrim = { '=' };
                // LabelIds starts empty and collects the folder label, then the state labels
                // below, in order.
                var DestinationEmail = new Google.Apis.Gmail.v1.Data.Message { LabelIds = new List<string>() };


                // An email whose parent folder has no record, or whose record has no
                // DestinationID, is not converted. The method returns null instead of throwing.
                string DestinationLabelID = converterParam.Folders.Where(f => f.SourceID == SourceEmailItem.ParentItemID).FirstOrDefault()?.DestinationID;

                if (!string.IsNullOrEmpty(DestinationLabelID))
                {
                    DestinationEmail.LabelIds.Add(DestinationLabelID);
                }
                else
                {
                    return null;
                }
                if (!SourceEmail.IsRead)
                {
                    DestinationEmail.LabelIds.Add("UNREAD");
                }
                // Messages in the folder mapped to CATEGORY_PERSONAL (the Archive folder) also get
                // the label recorded under SourceID "Email_ArchiveEmail".
                if (!string.IsNullOrEmpty(DestinationLabelID) && (DestinationLabelID == "CATEGORY_PERSONAL"))
                {
                    var destinationlabelid = converterParam.Folders.Where(f => f.SourceID == EmailLabelMappings[DestinationLabelID]).FirstOrDefault()?.DestinationID;
                    DestinationEmail.LabelIds.Add(destinationlabelid);
                }
                // IMPORTANT is added for a flagged message or one of high importance. A message
                // that is both still gets it only once, since this is a single check.
                if ((null != SourceEmail.Flag && SourceEmail.Flag.FlagStatus == Microsoft.Exchange.WebServices.Data.ItemFlagStatus.Flagged) || SourceEmail.Importance == Microsoft.Exchange.WebServices.Data.Importance.High)
                {
                    DestinationEmail.LabelIds.Add("IMPORTANT");
                }
                // Importance.ToString() gives the enum name "Low", which looks up the folder
                // recorded under "Email_LowPriorityEmail" and adds its destination id as a label.
                if (SourceEmail.Importance == Microsoft.Exchange.WebServices.Data.Importance.Low)
                {
                    var destinationlabelid = converterParam.Folders.Where(f => f.SourceID == EmailLabelMappings[SourceEmail.Importance.ToString()]).FirstOrDefault()?.DestinationID;
                    DestinationEmail.LabelIds.Add(destinationlabelid);
                }

                // When Size is at most 4194304, Raw is base64url: the '=' padding is removed, '+'
                // becomes '-' and '/' becomes '_'. So "ab+/cd==" becomes "ab-_cd". Larger messages
                // keep standard base64.
                if (4194304 >= SourceEmail.Size)
                {
                    DestinationEmail.Raw = System.Convert.ToBase64String(SourceEmail.MimeContent.Content).TrimEnd(charsToTrim).Replace('+', '-').Replace('/', '_');
                }
                else
                {
                    DestinationEmail.Raw = System.Convert.ToBase64String(SourceEmail.MimeContent.Content);
                }
                // ThreadID comes from the conversation's UniqueId and is null when the message has
                // no ConversationId.
                DestinationEmailItem = new EmailItem(converterParam.DestinationEmailID, DestinationEmail)
                {
                    ItemID = SourceEmailItem.ItemID,
                    ThreadID = SourceEmail.ConversationId?.UniqueId,
                    ItemDateTime = SourceEmail.DateTimeReceived,
                    SizeEstimate = SourceEmail.Size
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }

            return DestinationEmailItem;
        }

        /// <summary>
        /// For file attachments, this fills in the item's name, bytes, type and size and marks it
        /// as partial data. It also points the item at the "Document_CalendarFolder" folder. Any
        /// other attachment type returns null, and the caller then builds the file from a null
        /// drive item. An error is thrown as a ConvertException.
        /// </summary>
        private File GetDocumentItemForAttachment(DocumentItem sourceDocumentItem)
        {
            File destinationGoogleFile = null;
            try
            {
                if (sourceDocumentItem.Item != null && sourceDocumentItem.Item is FileAttachment)
                {
                    var sourceAttachment = (FileAttachment)sourceDocumentItem.Item;

                    // These fields are written into the source item itself. Convert then copies
                    // them into the destination item, so the attachment's name, bytes, type and
                    // size show up there.
                    sourceDocumentItem.ItemName = sourceAttachment.Name;
                    sourceDocumentItem.FileData = sourceAttachment.ContentBytes;
                    sourceDocumentItem.MimeType = sourceAttachment.ContentType;
                    sourceDocumentItem.SizeEstimate = sourceAttachment.ContentBytes.Length;
                    sourceDocumentItem.IsPartialData = true;
                    sourceDocumentItem.ParentItemID = "Document_CalendarFolder";

                    destinationGoogleFile = new File
                    {

                        MimeType = sourceAttachment.ContentType,
                        Name = sourceAttachment.Name,
                        CreatedTime = sourceDocumentItem.ItemCreatedDateTime,
                        ModifiedTime = sourceDocumentItem.ItemDateTime
                    };
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert attachment item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }

            return destinationGoogleFile;
        }

        /// <summary>
        /// Convert source document/item
        /// </summary>
        /// <param name="sourceDocumentItem">Docuemnt/Item</param>
        /// <param name="converterParam">External parameters</param>
        /// <returns>Destination document/item</returns>
        public override DocumentItem Convert(DocumentItem sourceDocumentItem, ConverterParam converterParam)
        {
            DocumentItem destinationDocumentItem = null;
            DriveItem sourceDriveItem = null;
            File destinationGoogleFile = null;
            try
            {

                // There are three sources. An ordinary file has a Graph DriveItem. An attachment
                // goes through GetDocumentItemForAttachment. With no Item at all, a DriveItem is
                // built from the item's own name, MIME type and size.
                if (sourceDocumentItem.Item != null && !sourceDocumentItem.IsAttachment)
                {
                    sourceDriveItem = (DriveItem)sourceDocumentItem.Item;
                }
                else if (sourceDocumentItem.IsAttachment)
                {
                    destinationGoogleFile = GetDocumentItemForAttachment(sourceDocumentItem);
                }
                else
                {
                    sourceDriveItem = new DriveItem()
                    {
                        Name = sourceDocumentItem.ItemName,
                        File = new Microsoft.Graph.File
                        {
                            MimeType = sourceDocumentItem.MimeType,
                        },
                        Size = sourceDocumentItem.SizeEstimate
                    };
                }

                // A DriveItem without a File facet gives the file a null MIME type.
                if (destinationGoogleFile == null)
                {
                    destinationGoogleFile = new File
                    {
                        Description = sourceDriveItem.Description,
                        MimeType = sourceDriveItem.File?.MimeType,
                        Name = sourceDriveItem.Name,
                        CreatedTime = sourceDocumentItem.ItemCreatedDateTime,
                        ModifiedTime = sourceDocumentItem.ItemDateTime
                    };
                }
                // Parents follows the same rule as folders. An attachment's ParentItemID was set
                // to "Document_CalendarFolder" earlier, so it lands in that folder's recorded
                // destination.
                if (converterParam.Folders.Where(f => f.SourceID == sourceDocumentItem.ParentItemID).FirstOrDefault() == null)
                {
                    destinationGoogleFile.Parents = null;
                }
                else
                {
                    destinationGoogleFile.Parents = new List<string> { converterParam.Folders.Where(f => f.SourceID == sourceDocumentItem.ParentItemID).FirstOrDefault()?.DestinationID };
                    if (destinationGoogleFile.Parents[0] == "ROOT")
                        destinationGoogleFile.Parents[0] = "root";
                }
                // Attachments never reach this call, because sourceDriveItem stays null for them.
                if (converterParam.MigrationSettings.Document.MigratePermissions && sourceDriveItem != null)
                {

                    SetPermissionToDocument(ref destinationGoogleFile, sourceDriveItem.Permissions?.ToList(), sourceDocumentItem.UserEmailID);

                }


                // The transfer fields are copied as they are (chunk URLs, FileData, the EOF and
                // partial flags), and ParentItemID keeps the source parent id.
                destinationDocumentItem = new DocumentItem(converterParam.DestinationEmailID, destinationGoogleFile)
                {
                    ChunkDownloadURL = sourceDocumentItem.ChunkDownloadURL,
                    ChunkUploadURL = sourceDocumentItem.ChunkUploadURL,
                    FileData = sourceDocumentItem.FileData,
                    IsAttachment = sourceDocumentItem.IsAttachment,
                    IsEOF = sourceDocumentItem.IsEOF,
                    IsPartialData = sourceDocumentItem.IsPartialData,
                    ItemDateTime = sourceDocumentItem.ItemDateTime,
                    ItemID = sourceDocumentItem.ItemID,
                    ItemName = sourceDocumentItem.ItemName,
                    MimeType = sourceDocumentItem.MimeType,
                    ParentItemID = sourceDocumentItem.ParentItemID,
                    Path = sourceDocumentItem.Path,
                    SizeEstimate = sourceDocumentItem.SizeEstimate,
                    WebContentLink = sourceDocumentItem.WebContentLink,
                    IsNewVersion = sourceDocumentItem.IsNewVersion,
                    ItemCreatedDateTime = sourceDocumentItem.ItemCreatedDateTime,
                    IsSharedDriveItem = sourceDocumentItem.IsSharedDriveItem
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert document item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }

            return destinationDocumentItem;
        }

        /// <summary>
        /// Convert source contact item
        /// </summary>
        /// <param name="ContactItem">Contact item</param>
        /// <param name="converterParam">External parameters</param>
        /// <returns>Destination contact item</returns>
        public override ContactItem Convert(ContactItem ContactItem, ConverterParam converterParam)
        {
            ContactItem DestinationContactItem = null;
            try
            {
                // The cast throws for anything but a Graph contact, and the catch turns that into
                // a ConvertException.
                var SourceItem = (Microsoft.Graph.Contact)ContactItem.Item;

                // One Organization entry is added for every contact, even when all of its source
                // fields are null.
                Google.Contacts.Contact DestinationItem = new Contact();
                DestinationItem.Organizations.Add(new Google.GData.Extensions.Organization
                {
                    Department = SourceItem.Department,
                    JobDescription = SourceItem.Profession,
                    Location = SourceItem.OfficeLocation,
                    Title = SourceItem.JobTitle,
                    Name = SourceItem.CompanyName
                });
                // Each address keeps its Graph display name as the label.
                if (SourceItem.EmailAddresses != null && SourceItem.EmailAddresses.Count() > 0)
                {
                    foreach (EmailAddress email in SourceItem.EmailAddresses)
                    {
                        DestinationItem.Emails.Add(new Google.GData.Extensions.EMail
                        {
                            Label = email.Name,
                            Address = email.Address
                        });
                    }
                }
                // FullName joins given, middle and surname with single spaces, and a null part
                // becomes empty. "Ann", null and "Lee" give "Ann  Lee" with two spaces.
                DestinationItem.Name = new Google.GData.Extensions.Name
                {
                    AdditionalName = SourceItem.NickName,
                    FamilyName = SourceItem.Surname,
                    FullName = SourceItem.GivenName + " " + SourceItem.MiddleName + " " + SourceItem.Surname,
                    NamePrefix = SourceItem.Title,
                    NameSuffix = SourceItem.Generation,
                    GivenName = SourceItem.GivenName
                };
                // Each IM address is stored twice: as an IM entry and as a user-defined field
                // built from the address and the text "IM Adress".
                if (SourceItem.ImAddresses != null && SourceItem.ImAddresses.Count() > 0)
                {
                    foreach (string item in SourceItem.ImAddresses)
                    {
                        Google.GData.Extensions.IMAddress im = new Google.GData.Extensions.IMAddress(item);
                        DestinationItem.IMs.Add(im);
                        Google.GData.Contacts.UserDefinedField u = new Google.GData.Contacts.UserDefinedField(im.Address, "IM Adress");
                        DestinationItem.ContactEntry.UserDefinedFields.Add(u);
                    }
                }
                // Each optional text field from here on becomes a user-defined field only when it
                // is non-empty.
                if (!string.IsNullOrEmpty(SourceItem.Manager))
                {
                    Google.GData.Contacts.UserDefinedField u = new Google.GData.Contacts.UserDefinedField(SourceItem.Manager, "Manager");
                    DestinationItem.ContactEntry.UserDefinedFields.Add(u);
                }
                if (!string.IsNullOrEmpty(SourceItem.AssistantName))
                {
                    Google.GData.Contacts.UserDefinedField u = new Google.GData.Contacts.UserDefinedField(SourceItem.AssistantName, "Assistant");
                    DestinationItem.ContactEntry.UserDefinedFields.Add(u);
                }
                if (!string.IsNullOrEmpty(SourceItem.SpouseName))
                {
                    Google.GData.Contacts.UserDefinedField u = new Google.GData.Contacts.UserDefinedField(SourceItem.SpouseName, "Spouse");
                    DestinationItem.ContactEntry.UserDefinedFields.Add(u);
                }
                if (!string.IsNullOrEmpty(SourceItem.YomiCompanyName))
                {
                    Google.GData.Contacts.UserDefinedField u = new Google.GData.Contacts.UserDefinedField(SourceItem.YomiCompanyName, "YomiCompanyName");
                    DestinationItem.ContactEntry.UserDefinedFields.Add(u);
                }
                if (!string.IsNullOrEmpty(SourceItem.YomiGivenName))
                {
                    Google.GData.Contacts.UserDefinedField u = new Google.GData.Contacts.UserDefinedField(SourceItem.YomiGivenName, "YomiGivenName");
                    DestinationItem.ContactEntry.UserDefinedFields.Add(u);
                }
                if (!string.IsNullOrEmpty(SourceItem.YomiSurname))
                {
                    Google.GData.Contacts.UserDefinedField u = new Google.GData.Contacts.UserDefinedField(SourceItem.YomiSurname, "YomiSurname");
                    DestinationItem.ContactEntry.UserDefinedFields.Add(u);
                }
                // BusinessHomePage is checked only against null, so an empty string still creates
                // a field.
                if (SourceItem.BusinessHomePage != null)
                {
                    Google.GData.Contacts.UserDefinedField u = new Google.GData.Contacts.UserDefinedField(SourceItem.BusinessHomePage, "Business HomePage");
                    DestinationItem.ContactEntry.UserDefinedFields.Add(u);
                }
                if (!string.IsNullOrEmpty(SourceItem.ParentFolderId))
                {
                    string http = converterParam.Folders.Where(f => f.SourceID == SourceItem.ParentFolderId).FirstOrDefault()?.DestinationID;
                    if (string.IsNullOrEmpty(http))
                    {
                        http = "https://www.google.com/m8/feeds/groups/" + converterParam.DestinationEmailID.Replace("@", "%40") + "/base/6";
                    }
                    DestinationItem.GroupMembership.Add(new Google.GData.Contacts.GroupMembership
                    {
                        HRef = http
                    });
                }
                // Business, home and mobile numbers are kept apart by their Rel values for work,
                // home and mobile.
                if (SourceItem.BusinessPhones != null && SourceItem.BusinessPhones.Count() > 0)
                {
                    foreach (string k in SourceItem.BusinessPhones)
                    {
                        DestinationItem.Phonenumbers.Add(new Google.GData.Extensions.PhoneNumber
                        {
                            Value = k,
                            Rel = "http://schemas.google.com/g/2005#work"
                        });
                    }
                }
                if (SourceItem.HomePhones != null && SourceItem.HomePhones.Count() > 0)
                {
                    foreach (string k in SourceItem.HomePhones)
                    {
                        DestinationItem.Phonenumbers.Add(new Google.GData.Extensions.PhoneNumber
                        {
                            Value = k,
                            Rel = "http://schemas.google.com/g/2005#home",
                        });
                    }
                }
                if (!string.IsNullOrEmpty(SourceItem.MobilePhone))
                {
                    DestinationItem.Phonenumbers.Add(new Google.GData.Extensions.PhoneNumber
                    {
                        Rel = "http://schemas.google.com/g/2005#mobile",
                        Value = SourceItem.MobilePhone
                    });
                }
                // Up to three postal addresses are added in the order business, home, other, each
                // tagged by its Rel.
                if (SourceItem.BusinessAddress != null)
                {
                    DestinationItem.ContactEntry.PostalAddresses.Add(new StructuredPostalAddress
                    {
                        City = SourceItem.BusinessAddress.City,
                        Country = SourceItem.BusinessAddress.CountryOrRegion,
                        Postcode = SourceItem.BusinessAddress.PostalCode,
                        Street = SourceItem.BusinessAddress.Street,
                        Region = SourceItem.BusinessAddress.State,
                        Rel = "http://schemas.google.com/g/2005#work"
                    });
                }
                // A null NickName leaves the entry's nickname null.
                Nickname sourceNickname = new Nickname { Value = SourceItem.NickName };
                DestinationItem.ContactEntry.Nickname = sourceNickname.Value;
                if (SourceItem.HomeAddress != null)
                {
                    DestinationItem.ContactEntry.PostalAddresses.Add(new StructuredPostalAddress
                    {
                        City = SourceItem.HomeAddress.City,
                        Country = SourceItem.HomeAddress.CountryOrRegion,
                        Postcode = SourceItem.HomeAddress.PostalCode,
                        Street = SourceItem.HomeAddress.Street,
                        Region = SourceItem.HomeAddress.State,
                        Rel = "http://schemas.google.com/g/2005#home"
                    });
                }
                if (SourceItem.OtherAddress != null)
                {
                    DestinationItem.ContactEntry.PostalAddresses.Add(new StructuredPostalAddress
                    {
                        City = SourceItem.OtherAddress.City,
                        Country = SourceItem.OtherAddress.CountryOrRegion,
                        Postcode = SourceItem.OtherAddress.PostalCode,
                        Street = SourceItem.OtherAddress.Street,
                        Region = SourceItem.OtherAddress.State,
                        Rel = "http://schemas.google.com/g/2005#other"
                    });
                }
                if (SourceItem.Birthday.HasValue)
                {
                    // The birthday is written as year-month-day with zero padding, for example
                    // 1990-03-07.
                    DestinationItem.ContactEntry.Birthday = SourceItem.Birthday.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                DestinationItem.ContactEntry.Initials = SourceItem.Initials;
                // PersonalNotes becomes the entry's content, and Initials is copied as is.
                DestinationItem.Content = SourceItem.PersonalNotes;

                // Photobytes is passed through unchanged for the caller to upload.
                DestinationContactItem = new ContactItem(converterParam.DestinationEmailID, DestinationItem)
                {
                    IsPartialData = ContactItem.IsPartialData,
                    ItemDateTime = ContactItem.ItemDateTime,
                    ItemID = ContactItem.ItemID,
                    ItemName = ContactItem.ItemName,
                    ParentItemID = ContactItem.ParentItemID,
                    Path = ContactItem.Path,
                    Photobytes = ContactItem.Photobytes
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert contact item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }

            return DestinationContactItem;
        }

        /// <summary>
        /// Convert source calendar item
        /// </summary>
        /// <param name="soucrecalendatItem">Calendar item</param>
        /// <param name="converterParam">External parameters</param>
        /// <returns>Destination calendar item</returns>
        public override CalendarItem Convert(CalendarItem soucrecalendatItem, ConverterParam converterParam)
        {
            CalendarItem DestinationCalendarItem = null;
            try
            {
                var SourceItem = (CalendarEvent)soucrecalendatItem.Item;
                var calendarEvent = new GoogleCalendarEvent();
                // A recurring source event gets one RRULE line from GetRecurrence.
                if (SourceItem.Recurrence != null)
                {
                    if (calendarEvent.Recurrence == null)
                    {
                        calendarEvent.Recurrence = new List<string>();
                    }
                    calendarEvent.Recurrence.Add(GetRecurrence(SourceItem));
                }

                if (SourceItem.Attendees != null && SourceItem.Attendees.Count() > 0)
                {
                    if (calendarEvent.Attendees == null)
                    {
                        calendarEvent.Attendees = new List<EventAttendee>();
                    }
                    foreach (Microsoft.Graph.Attendee attendee in SourceItem.Attendees)
                    {

                        // The attendee address is replaced by its mapped destination address when
                        // a mapping exists; otherwise the source address is kept.
                        string email = attendee.EmailAddress != null ? GetMappingResourceEmail(attendee.EmailAddress?.Address) : null;

                        email = email ?? attendee.EmailAddress?.Address;
                        var eventAttendee = new EventAttendee
                        {
                            Email = email,
                            DisplayName = attendee.EmailAddress?.Name,
                            Optional = attendee.Type == AttendeeType.Optional,
                            Resource = attendee.Type == AttendeeType.Resource,
                        };
                        if (attendee.Status != null)
                        {
                            if (attendee.Status.Response != null)
                            {
                                // A response outside these cases leaves ResponseStatus unset.
                                switch (attendee.Status.Response)
                                {
                                    case ResponseType.Accepted:
                                        eventAttendee.ResponseStatus = "accepted";
                                        break;
                                    case ResponseType.Declined:
                                        eventAttendee.ResponseStatus = "declined";
                                        break;
                                    case ResponseType.NotResponded:
                                    case ResponseType.None:
                                        eventAttendee.ResponseStatus = "needsAction";
                                        break;
                                    case ResponseType.TentativelyAccepted:
                                        eventAttendee.ResponseStatus = "tentative";
                                        break;
                                }
                            }
                        }
                        calendarEvent.Attendees.Add(eventAttendee);
                    }
                }

                calendarEvent.Description = SourceItem.Body?.Content;

                // Private, confidential and personal events become private, and normal events
                // become public. A null Sensitivity leaves Visibility unset.
                if (SourceItem.Sensitivity != null)
                {
                    if (SourceItem.Sensitivity == Sensitivity.Private || SourceItem.Sensitivity == Sensitivity.Confidential ||
                         SourceItem.Sensitivity == Sensitivity.Personal)
                    {
                        calendarEvent.Visibility = "private";
                    }
                    if (SourceItem.Sensitivity == Sensitivity.Normal)
                    {
                        calendarEvent.Visibility = "public";
                    }
                }
                if (SourceItem.IsAllDay != null && SourceItem.IsAllDay == true)
                {
                    if (calendarEvent.Start != null)
                    {
                        calendarEvent.Start.DateTime = null;
                    }
                }
                if (SourceItem.IsCancelled != null && SourceItem.IsCancelled == true)
                {
                    calendarEvent.Status = "cancelled";
                }

                // A reminder is kept only when it is on and has a minute count. It becomes one
                // popup override and switches off the default reminders for this event.
                if (SourceItem.IsReminderOn != null && SourceItem.IsReminderOn == true)
                {
                    if (SourceItem.ReminderMinutesBeforeStart != null)
                    {
                        if (calendarEvent.Reminders == null)
                        {
                            calendarEvent.Reminders = new GoogleCalendarEvent.RemindersData();
                        }
                        if (calendarEvent.Reminders.Overrides == null)
                            calendarEvent.Reminders.Overrides = new List<EventReminder>();

                        var reminder = new EventReminder
                        {
                            Minutes = SourceItem.ReminderMinutesBeforeStart,
                            Method = "popup"
                        };

                        calendarEvent.Reminders.UseDefault = false;
                        calendarEvent.Reminders.Overrides.Add(reminder);
                    }
                }

                // The address parts are joined with commas and spaces. Street "1 Main St", City
                // "Springfield", State "IL", Country "US" and PostalCode "62701" give "1 Main St,
                // Springfield, IL, US 62701". Without a street the text starts with a space.
                if (SourceItem.Location != null)
                {
                    if (SourceItem.Location.Address != null)
                    {
                        if (!string.IsNullOrEmpty(SourceItem.Location.Address.Street))
                        {
                            calendarEvent.Location = SourceItem.Location.Address.Street + ",";
                        }
                        if (!string.IsNullOrEmpty(SourceItem.Location.Address.City))
                        {
                            calendarEvent.Location = calendarEvent.Location + " " + SourceItem.Location.Address.City + ",";
                        }
                        if (!string.IsNullOrEmpty(SourceItem.Location.Address.State))
                        {
                            calendarEvent.Location = calendarEvent.Location + " " + SourceItem.Location.Address.State + ",";
                        }
                        if (!string.IsNullOrEmpty(SourceItem.Location.Address.CountryOrRegion))
                        {
                            calendarEvent.Location = calendarEvent.Location + " " + SourceItem.Location.Address.CountryOrRegion;
                        }
                        if (!string.IsNullOrEmpty(SourceItem.Location.Address.PostalCode))
                        {
                            calendarEvent.Location = calendarEvent.Location + " " + SourceItem.Location.Address.PostalCode;
                        }
                    }
                    // The location email is appended last. When address text already exists, the "
                    // LocationEmailAddress : " marker comes before it.
                    if (SourceItem.Location.LocationEmailAddress != null)
                    {
                        if (!string.IsNullOrEmpty(calendarEvent.Location))
                        {
                            calendarEvent.Location += " LocationEmailAddress : ";
                        }
                        calendarEvent.Location = calendarEvent.Location + " " + SourceItem.Location.LocationEmailAddress;
                    }
                    // The display name is used only when there is no address object, and it is
                    // appended after any email text.
                    if (SourceItem.Location.Address == null && !string.IsNullOrEmpty(SourceItem.Location.DisplayName))
                    {
                        calendarEvent.Location = calendarEvent.Location + " " + SourceItem.Location.DisplayName;
                    }
                }
                // Start is parsed with the current culture and read as the wall-clock time in the
                // system zone whose id is OriginalStartTimeZone, then converted to UTC; 09:00 in a
                // zone at UTC+2 becomes 07:00 UTC. An unknown zone id throws here and becomes a
                // ConvertException.
                DateTime sourceStartEventDateTime = DateTime.Parse(SourceItem.Start.DateTime);
                TimeZoneInfo sourceEventTimeZone = TimeZoneInfo.FindSystemTimeZoneById(SourceItem.OriginalStartTimeZone);
                DateTime StartEventUTCDateTime = TimeZoneInfo.ConvertTimeToUtc(sourceStartEventDateTime, sourceEventTimeZone);
                // Start is replaced here, so the all-day check earlier ran while Start was still
                // null and had no effect. The all-day handling that takes effect is the date-only
                // Start and End further down.
                calendarEvent.Start = new EventDateTime
                {
                    DateTimeRaw = StartEventUTCDateTime.ToString(),
                    DateTime = StartEventUTCDateTime,
                    TimeZone = Helper.SystemTimeZoneToOlsonTimeZoneName(SourceItem.OriginalStartTimeZone)
                };
                // A timed event without an End gets no End here.
                if (SourceItem.End != null)
                {
                    DateTime sourceEndEventDateTime = DateTime.Parse(SourceItem.End.DateTime);
                    // End uses OriginalEndTimeZone for the UTC conversion and the TimeZone name, and
                    // both fall back to the start zone when the end zone is empty.
                    TimeZoneInfo destinationEventTimeZone = TimeZoneInfo.FindSystemTimeZoneById(string.IsNullOrEmpty(SourceItem.OriginalEndTimeZone) ? SourceItem.OriginalStartTimeZone : SourceItem.OriginalEndTimeZone);
                    DateTime EndEventUTCDateTime = TimeZoneInfo.ConvertTimeToUtc(sourceEndEventDateTime, destinationEventTimeZone);
                    calendarEvent.End = new EventDateTime()
                    {
                        DateTimeRaw = EndEventUTCDateTime.ToString(),
                        DateTime = EndEventUTCDateTime,
                        TimeZone = Helper.SystemTimeZoneToOlsonTimeZoneName(string.IsNullOrEmpty(SourceItem.OriginalEndTimeZone) ? SourceItem.OriginalStartTimeZone : SourceItem.OriginalEndTimeZone)
                    };
                }


                // All-day events keep only the source's own dates, "yyyy-MM-dd", with End the day
                // after the last one as in the source; without an End the event lasts one day.
                if (SourceItem.IsAllDay != null && SourceItem.IsAllDay == true)
                {
                    if (calendarEvent.Start != null)
                    {
                        // The dates come from the parsed source values, not the UTC ones. A start
                        // at 00:00 on day D with an End at 00:00 on day D+2 gives Start D and End
                        // D+2, a two-day event.
                        calendarEvent.End = new EventDateTime { Date = (SourceItem.End != null ? DateTime.Parse(SourceItem.End.DateTime) : sourceStartEventDateTime.AddDays(1)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) };
                        calendarEvent.Start = new EventDateTime { Date = sourceStartEventDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) };
                    }
                }
               
                // The organizer email is set to the DestinationID recorded for the event's parent
                // calendar, not to the source organizer address. The item's ParentItemID takes the
                // same value below.
                if (SourceItem.Organizer != null && SourceItem.Organizer.EmailAddress != null)
                {
                    if (calendarEvent.Organizer == null)
                    {
                        calendarEvent.Organizer = new GoogleCalendarEvent.OrganizerData();
                    }
                    calendarEvent.Organizer.Email = converterParam.Folders.Where(f => f.SourceID == soucrecalendatItem.ParentItemID).FirstOrDefault()?.DestinationID;
                }
                calendarEvent.HangoutLink = SourceItem.OnlineMeetingUrl;
                calendarEvent.Summary = SourceItem.Subject;
                // Statuses other than Free and Busy, such as tentative, leave Transparency unset.
                if (SourceItem.ShowAs != null)
                {
                    if (SourceItem.ShowAs == FreeBusyStatus.Free)
                    {
                        calendarEvent.Transparency = "transparent";
                    }
                    if (SourceItem.ShowAs == FreeBusyStatus.Busy)
                    {
                        calendarEvent.Transparency = "opaque";
                    }
                }
                // The event was created empty above, so this is true on every call. Each
                // conversion gets a new GUID-based UID, and converting the same source event twice
                // yields two different UIDs.
                if (calendarEvent.ICalUID == null)
                {
                    calendarEvent.ICalUID = Guid.NewGuid() + "@google.com";
                }
                // ParentItemID is null when the source event has no organizer. Attachments are
                // passed through unconverted for a later step.
                DestinationCalendarItem = new CalendarItem(converterParam.DestinationEmailID, calendarEvent)
                {
                    ParentItemID = calendarEvent.Organizer?.Email,
                    HasAttachments = soucrecalendatItem.HasAttachments,
                    IsPartialData = soucrecalendatItem.IsPartialData,
                    ItemDateTime = soucrecalendatItem.ItemDateTime,
                    ItemID = soucrecalendatItem.ItemID,
                    ItemName = soucrecalendatItem.ItemName,
                    Path = soucrecalendatItem.Path,
                    Attachments = soucrecalendatItem.Attachments
                };
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert calendar item", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }

            return DestinationCalendarItem;
        }

        /// <summary>
        /// Picks a builder by pattern type. The absolute and relative forms of monthly and yearly
        /// share one builder, which tells them apart by Type. Any other type returns null.
        /// </summary>
        private string GetRecurrence(Event sourceItem)
        {
            String recurrence = null;

            try
            {
                switch (sourceItem.Recurrence.Pattern.Type)
                {
                    case RecurrencePatternType.Daily:
                        recurrence = CreateDailyRecurrence(sourceItem);
                        break;
                    case RecurrencePatternType.Weekly:
                        recurrence = CreateWeaklyRecurrence(sourceItem);
                        break;
                    case RecurrencePatternType.AbsoluteMonthly:
                    case RecurrencePatternType.RelativeMonthly:
                        recurrence = CreateMonthlyRecurrence(sourceItem);
                        break;
                    case RecurrencePatternType.AbsoluteYearly:
                    case RecurrencePatternType.RelativeYearly:
                        recurrence = CreateYearlyRecurrence(sourceItem);
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Get Recurrence", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
            return recurrence;
        }

        /// <summary>
        /// Parts are appended as "KEY=value;" in the order BYMONTH, BYMONTHDAY, BYSETPOS, INTERVAL,
        /// BYDAY, with UNTIL or COUNT last. RelativeYearly with Month 3, Index First, Interval 1,
        /// DaysOfWeek [Monday] and 5 occurrences gives
        /// "RRULE:FREQ=YEARLY;BYMONTH=3;BYSETPOS=1;INTERVAL=1;BYDAY=MO;COUNT=5".
        /// </summary>
        private string CreateYearlyRecurrence(Event sourceItem)
        {
            StringBuilder Rrule_value = new StringBuilder("RRULE:FREQ=YEARLY;");
            try
            {
                // Zero is treated like null, so a zero month or day adds nothing.
                if (sourceItem.Recurrence.Pattern.Month != null && sourceItem.Recurrence.Pattern.Month != 0)
                {
                    Rrule_value.Append("BYMONTH=" + sourceItem.Recurrence.Pattern.Month + ";");
                }
                if (sourceItem.Recurrence.Pattern.DayOfMonth != null && sourceItem.Recurrence.Pattern.DayOfMonth != 0)
                {
                    Rrule_value.Append("BYMONTHDAY=" + sourceItem.Recurrence.Pattern.DayOfMonth + ";");
                }
                // Index is skipped for the absolute form, which relies on BYMONTHDAY instead.
                if (sourceItem.Recurrence.Pattern.Index != null && !(sourceItem.Recurrence.Pattern.Type is RecurrencePatternType.AbsoluteYearly))
                {
                    Rrule_value.Append(GetBySetPositionValue(sourceItem.Recurrence.Pattern.Index.Value));
                }
                if (sourceItem.Recurrence.Pattern.Interval != null && sourceItem.Recurrence.Pattern.Interval != 0)
                {
                    Rrule_value.Append("INTERVAL=" + sourceItem.Recurrence.Pattern.Interval);
                    Rrule_value.Append(";");
                }

                if (sourceItem.Recurrence.Pattern.DaysOfWeek != null && sourceItem.Recurrence.Pattern.DaysOfWeek.Count() > 0)
                {
                    Rrule_value.Append(GetBYDAYValue(sourceItem.Recurrence.Pattern.DaysOfWeek.ToList()));
                    Rrule_value.Append(";");
                }

                // The yearly rule adds UNTIL for EndDate ranges and COUNT for Numbered ranges.
                if (sourceItem.Recurrence.Range.Type is RecurrenceRangeType.EndDate)
                {
                    // UNTIL takes its date from the range's EndDate and its time of day from the
                    // event's End, which is parsed with the invariant culture.
                    var eventEndDate = DateTime.Parse(sourceItem.End.DateTime, CultureInfo.InvariantCulture);
                    var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(sourceItem.OriginalStartTimeZone);
                    Rrule_value.Append(GetUNTILDateRange(sourceItem.Recurrence.Range.EndDate, eventEndDate));
                }
                if (sourceItem.Recurrence.Range.Type is RecurrenceRangeType.Numbered)
                {
                    Rrule_value.Append("COUNT=" + sourceItem.Recurrence.Range.NumberOfOccurrences);
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Create Yearly Recurrence", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
            return Rrule_value.ToString();
        }

        /// <summary>
        /// The order here is BYMONTHDAY, BYSETPOS, BYDAY, INTERVAL, then UNTIL or COUNT.
        /// AbsoluteMonthly with DayOfMonth 15, Interval 2 and 10 occurrences gives
        /// "RRULE:FREQ=MONTHLY;BYMONTHDAY=15;INTERVAL=2;COUNT=10".
        /// </summary>
        private string CreateMonthlyRecurrence(Event sourceItem)
        {
            StringBuilder Rrule_value = new StringBuilder("RRULE:FREQ=MONTHLY;");
            try
            {
                if (sourceItem.Recurrence.Pattern.DayOfMonth != null && sourceItem.Recurrence.Pattern.DayOfMonth != 0)
                {
                    Rrule_value.Append("BYMONTHDAY=" + sourceItem.Recurrence.Pattern.DayOfMonth + ";");
                }
                // Only the relative form writes BYSETPOS, which pairs with BYDAY to pick, for
                // example, the second Tuesday.
                if (sourceItem.Recurrence.Pattern.Index != null && !(sourceItem.Recurrence.Pattern.Type is RecurrencePatternType.AbsoluteMonthly))
                {
                    Rrule_value.Append(GetBySetPositionValue(sourceItem.Recurrence.Pattern.Index.Value));
                }
                if (sourceItem.Recurrence.Pattern.DaysOfWeek != null && sourceItem.Recurrence.Pattern.DaysOfWeek.Count() > 0)
                {
                    Rrule_value.Append(GetBYDAYValue(sourceItem.Recurrence.Pattern.DaysOfWeek.ToList()));
                    Rrule_value.Append(";");
                }
                if (sourceItem.Recurrence.Pattern.Interval != null && sourceItem.Recurrence.Pattern.Interval != 0)
                {
                    Rrule_value.Append("INTERVAL=" + sourceItem.Recurrence.Pattern.Interval);
                    Rrule_value.Append(";");
                }

                if (sourceItem.Recurrence.Range.Type is RecurrenceRangeType.EndDate)
                {
                    var eventEndDate = DateTime.Parse(sourceItem.End.DateTime, CultureInfo.InvariantCulture);
                    var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(sourceItem.OriginalStartTimeZone);
                    Rrule_value.Append(GetUNTILDateRange(sourceItem.Recurrence.Range.EndDate, eventEndDate));

                }
                if (sourceItem.Recurrence.Range.Type is RecurrenceRangeType.Numbered)
                {
                    Rrule_value.Append("COUNT=" + sourceItem.Recurrence.Range.NumberOfOccurrences);
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Create Monthly Recurrence", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
            return Rrule_value.ToString();
        }

        /// <summary>
        /// INTERVAL comes first, then UNTIL or COUNT each closed by ';', and BYDAY last. Interval
        /// 1, 4 occurrences and Monday plus Wednesday give
        /// "RRULE:FREQ=WEEKLY;INTERVAL=1;COUNT=4;BYDAY=MO,WE".
        /// </summary>
        private string CreateWeaklyRecurrence(Event sourceItem)
        {

            StringBuilder Rrule_value = new StringBuilder("RRULE:FREQ=WEEKLY;" + "INTERVAL=");
            try
            {
                Rrule_value.Append(sourceItem.Recurrence.Pattern.Interval);
                Rrule_value.Append(";");
                if (sourceItem.Recurrence.Range.Type is RecurrenceRangeType.EndDate)
                {
                    var eventEndDate = DateTime.Parse(sourceItem.End.DateTime, CultureInfo.InvariantCulture);
                    var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(sourceItem.OriginalStartTimeZone);
                    Rrule_value.Append(GetUNTILDateRange(sourceItem.Recurrence.Range.EndDate, eventEndDate));
                    Rrule_value.Append(";");
                }
                if (sourceItem.Recurrence.Range.Type is RecurrenceRangeType.Numbered)
                {
                    Rrule_value.Append("COUNT=" + sourceItem.Recurrence.Range.NumberOfOccurrences + ";");
                }
                // DaysOfWeek must be non-null here. A null list throws, and the catch turns that
                // into a ConvertException.
                Rrule_value.Append(GetBYDAYValue(sourceItem.Recurrence.Pattern.DaysOfWeek.ToList()));
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Create Weakly Recurrence", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
            return Rrule_value.ToString().TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// The daily rule has no BYDAY part. Interval 2 with 7 occurrences gives
        /// "RRULE:FREQ=DAILY;INTERVAL=2;COUNT=7".
        /// </summary>
        private string CreateDailyRecurrence(Event sourceEvent)
        {
            StringBuilder Rrule_value = new StringBuilder("RRULE:FREQ=DAILY;" + "INTERVAL=");

            try
            {
                Rrule_value.Append(sourceEvent.Recurrence.Pattern.Interval);
                Rrule_value.Append(";");
                if (sourceEvent.Recurrence.Range.Type is RecurrenceRangeType.EndDate)
                {
                    var eventEndDate = DateTime.Parse(sourceEvent.End.DateTime, CultureInfo.InvariantCulture);
                    var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(sourceEvent.OriginalStartTimeZone);
                    Rrule_value.Append(GetUNTILDateRange(sourceEvent.Recurrence.Range.EndDate, eventEndDate));
                }

                if (sourceEvent.Recurrence.Range.Type is RecurrenceRangeType.Numbered)
                {
                    Rrule_value.Append("COUNT=");
                    Rrule_value.Append(sourceEvent.Recurrence.Range.NumberOfOccurrences);
                }

            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Create Weakly Recurrence", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
            return Rrule_value.ToString();
        }

        /// <summary>
        /// The first to fourth positions map to 1 through 4, and Last maps to -1, the last match in
        /// the set. Any other value returns null, which the StringBuilder appends as nothing.
        /// </summary>
        private string GetBySetPositionValue(WeekIndex weekIndex)
        {
            String Position = null;
            try
            {
                switch (weekIndex)
                {

                    case WeekIndex.First:
                        Position = "BYSETPOS=1;";
                        break;
                    case WeekIndex.Second:
                        Position = "BYSETPOS=2;";
                        break;
                    case WeekIndex.Third:
                        Position = "BYSETPOS=3;";
                        break;
                    case WeekIndex.Fourth:
                        Position = "BYSETPOS=4;";
                        break;
                    case WeekIndex.Last:
                        Position = "BYSETPOS=-1;";
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Get By Set Position Value", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
            return Position;
        }

        /// <summary>
        /// Days keep the order given, as two-letter codes joined by commas, with the trailing comma
        /// trimmed; [Monday, Friday] gives "BYDAY=MO,FR". An empty list gives "BYDAY=".
        /// </summary>
        private string GetBYDAYValue(List<Microsoft.Graph.DayOfWeek> DaysOfWeeks)
        {
            StringBuilder eventRepeat = new StringBuilder(1024);
            try
            {
                eventRepeat.Append("BYDAY=");
                foreach (Microsoft.Graph.DayOfWeek day in DaysOfWeeks)
                {
                    switch (day)
                    {
                        case Microsoft.Graph.DayOfWeek.Monday:
                            eventRepeat.Append("MO,");
                            break;
                        case Microsoft.Graph.DayOfWeek.Tuesday:
                            eventRepeat.Append("TU,");
                            break;
                        case Microsoft.Graph.DayOfWeek.Wednesday:
                            eventRepeat.Append("WE,");
                            break;
                        case Microsoft.Graph.DayOfWeek.Thursday:
                            eventRepeat.Append("TH,");
                            break;
                        case Microsoft.Graph.DayOfWeek.Friday:
                            eventRepeat.Append("FR,");
                            break;
                        case Microsoft.Graph.DayOfWeek.Saturday:
                            eventRepeat.Append("SA,");
                            break;
                        case Microsoft.Graph.DayOfWeek.Sunday:
                            eventRepeat.Append("SU,");
                            break;
                    }
                }
                return eventRepeat.ToString().TrimEnd(new char[] { ',' });
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Get BY DAY Value", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
        }

        /// <summary>
        /// Writes UNTIL as year, month and day, then "T", hour, minute and second, then "Z". The
        /// year is appended as is, and every other part is padded to two digits: month 3 becomes
        /// "03" and a time of 9:05:00 becomes "090500". The time parts are used as they were
        /// parsed.
        /// </summary>
        private string GetUNTILDateRange(Date rangeEndDate, DateTime eventEndDateTime)
        {
            StringBuilder eventRepeat = new StringBuilder(1024);
            try
            {
                eventRepeat.Append("UNTIL=");
                eventRepeat.Append(rangeEndDate.Year);
                if (rangeEndDate.Month < 10)
                {
                    eventRepeat.Append("0" + rangeEndDate.Month);
                }
                else
                {
                    eventRepeat.Append(rangeEndDate.Month);
                }
                if (rangeEndDate.Day < 10)
                {
                    eventRepeat.Append("0" + rangeEndDate.Day);
                }
                else
                {
                    eventRepeat.Append(rangeEndDate.Day);
                }
                eventRepeat.Append("T");
                if (eventEndDateTime.Hour < 10)
                {
                    eventRepeat.Append("0" + eventEndDateTime.Hour);
                }
                else
                {
                    eventRepeat.Append(eventEndDateTime.Hour);
                }
                if (eventEndDateTime.Minute < 10)
                {
                    eventRepeat.Append("0" + eventEndDateTime.Minute);
                }
                else
                {
                    eventRepeat.Append(eventEndDateTime.Minute);
                }
                if (eventEndDateTime.Second < 10)
                {
                    eventRepeat.Append("0" + eventEndDateTime.Second);
                }
                else
                {
                    eventRepeat.Append(eventEndDateTime.Second);
                }
                eventRepeat.Append("Z");
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert Get UNTIL DateRange", new Error(ErrorCode.MigrationHandlerToolException_ErrorInConvertingData, ex));
            }
            return eventRepeat.ToString();
        }
    }
}
