/*
 * Converts items read from Google services (Gmail messages, Drive files and folders, Calendar
 * events and calendar lists, and contact entries) into Exchange Web Services and Microsoft Graph
 * objects, each wrapped in the same item type it arrived in. Each public Convert overload casts
 * the source item's Item to the Google type and builds the destination object. It then picks a
 * destination parent ID through GetFolder and converterParam, falling back to "ROOT" on most
 * paths. Names are cleaned with the shared InvalidCharacterSet pattern and the length limits in
 * converterParam.MigrationSettings. Failures in the main conversion steps become a
 * ConvertException with UserMailboxDataConvertFailed, while permission and recurrence failures are
 * gathered as Error lists and attached to the item through Helper.AddWarningErrortoItem.
 */
using log4net;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using PrinoVex.Web.DataProvider.Model.User;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Gmail.v1.Data;
using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Extensions;
using PrinoVex.Web.Common;
using Error = PrinoVex.Web.Common.Error;
using ErrorCode = PrinoVex.Web.Common.ErrorCode;
using Folder = PrinoVex.Web.DataProvider.Model.User.Folder;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    using Google = global::Google;
    /// <summary>
    /// Holds only the name-cleaning pattern, its replacement, the Gmail system label list and the
    /// calendar color table, all set in the constructor. No method in this class changes these
    /// fields afterwards, so each conversion depends only on its arguments and on what GetFolder
    /// and GetMappingResourceEmail return.
    /// </summary>
    public class GoogleToMicrosoft : BaseConverter
    {
        /// <summary>
        /// A regex character class: every character in it is replaced by ReplaceString in Drive
        /// file names, Drive folder names and EML file names. For example "Q1: plan?.docx" becomes
        /// "Q1_ plan_.docx", because the colon and the question mark are in the class and the space
        /// is not.
        /// </summary>
        private string InvalidCharacterSet;
        /// <summary>
        /// Used for regex hits, for backslashes (which are outside the class and are replaced
        /// separately) and, in folder names only, for dots.
        /// </summary>
        private string ReplaceString;
        /// <summary>
        /// Gmail label IDs that Convert(EmailItem) treats as built-in folders. User labels are
        /// tried first and these only afterwards. Matching is exact and case-sensitive, because
        /// List.Contains compares the strings as they stand.
        /// </summary>
        private List<string> SystemFolderList;

        /// <summary>
        /// Sets up the shared fields; the color table must exist before Convert(FolderItem) handles
        /// a calendar, because that case reads it.
        /// </summary>
        public GoogleToMicrosoft()
        {
            InvalidCharacterSet = "[*:<>\u001C\u001C?\u001C\u001C/|\"#%,\t\r]";
            ReplaceString = "_";
            SystemFolderList = new List<string>() { "CATEGORY_FORUMS", "CATEGORY_PERSONAL", "CATEGORY_PROMOTIONS", "CATEGORY_SOCIAL", "CATEGORY_UPDATES", "UNREAD", "IMPORTANT", "INBOX", "SPAM", "TRASH", "STARRED", "SENT", "DRAFT" };
            // Keys are upper-case hex colors, and the lookup upper-cases the Google
            // BackgroundColor first, so "#0078d4" also finds the first entry. Each value is cast
            // to Microsoft.Graph.CalendarColor when it is applied.
            this.CalendarColorMapping = new Dictionary<string, int>()
            {
                { "#0078D4",0 },
                { "#107C10",1 },
                { "#DB3A00",2 },
                { "#666666",3 },
                { "#FFF86C",4 },
                { "#0B857D",5 },
                { "#E3008C",6 },
                { "#A52A2A",7},
                { "#FF0000",8 },
            };
        }

        /// <summary>
        /// Turns a Gmail message fetched with its Raw MIME body into an EWS EmailMessage carrying
        /// that MIME, its read state and its timestamps. The parent folder is then chosen from the
        /// message labels: user labels first, then system labels, then "ROOT".
        /// </summary>
        public override EmailItem Convert(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            EmailItem DestinationEmailItem = null;
            try
            {
                Google.Apis.Gmail.v1.Data.Message GoogleMessage = (Google.Apis.Gmail.v1.Data.Message)SourceEmailItem.Item;
                // The ExchangeService is built with no settings and serves only as the object the
                // EmailMessage constructor takes; nothing in this method sends or saves the
                // message.
                Microsoft.Exchange.WebServices.Data.EmailMessage EwsEmailMessage = new Microsoft.Exchange.WebServices.Data.EmailMessage(new Microsoft.Exchange.WebServices.Data.ExchangeService());
                EwsEmailMessage.Flag = new Microsoft.Exchange.WebServices.Data.Flag();
                EwsEmailMessage.Flag.FlagStatus = Microsoft.Exchange.WebServices.Data.ItemFlagStatus.NotFlagged;
                // Read state follows the UNREAD label alone. A message with no labels at all
                // counts as read.
                if (GoogleMessage.LabelIds != null && GoogleMessage.LabelIds.Contains("UNREAD"))
                {
                    EwsEmailMessage.IsRead = false;
                }
                else
                {
                    EwsEmailMessage.IsRead = true;
                }
                // PR_MESSAGE_FLAGS is written with the same value for every message, whatever
                // IsRead was set to above.
                EwsEmailMessage.SetExtendedProperty(new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition((int)MapiPropertyFlag.PR_MESSAGE_FLAGS, MapiPropertyType.Integer), "1");
                // Gmail InternalDate counts milliseconds since the Unix epoch in UTC. For example,
                // 86400000 gives one day after the epoch, 00:00:00 UTC. A null InternalDate makes
                // .Value throw, and the catch below wraps that failure.
                DateTime DriveGmailItemDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DriveGmailItemDateTime = DriveGmailItemDateTime.AddMilliseconds(GoogleMessage.InternalDate.Value).ToLocalTime();
                // The local time from the previous line is turned back into UTC, so the stored
                // instant is unchanged. The "yyyy-MM-ddTHH:mm:ssZ" format drops milliseconds, and
                // submit time and delivery time receive the same value.
                EwsEmailMessage.SetExtendedProperty(new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition((int)MapiPropertyFlag.PR_CLIENT_SUBMIT_TIME, MapiPropertyType.SystemTime), DriveGmailItemDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture));
                EwsEmailMessage.SetExtendedProperty(new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition((int)MapiPropertyFlag.PR_MESSAGE_DELIVERY_TIME, MapiPropertyType.SystemTime), DriveGmailItemDateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture));
                // Raw is base64url text. Swapping '-' for '+' and '_' for '/' gives the standard
                // alphabet that Convert.FromBase64String expects. A message fetched without Raw
                // makes Replace throw here.
                byte[] MimeBytes = System.Convert.FromBase64String(GoogleMessage.Raw.Replace('-', '+').Replace('_', '/'));
                // The whole decoded message is passed as the MIME content, tagged with the
                // "unicode" character set name.
                EwsEmailMessage.MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("unicode", MimeBytes);
                // The source ItemID is carried over so the destination item can be matched to its
                // Gmail message; the size estimate comes from the source, not from MimeBytes.
                DestinationEmailItem = new EmailItem(converterParam.DestinationEmailID, EwsEmailMessage) { ItemID = SourceEmailItem.ItemID };
                DestinationEmailItem.SizeEstimate = SourceEmailItem.SizeEstimate;
                if (GoogleMessage.LabelIds != null)
                {
                    // User labels are all labels not found in SystemFolderList.
                    List<string> FolderLabelList = GoogleMessage.LabelIds.Where(LabelID => !this.SystemFolderList.Contains(LabelID)).ToList();
                    if (FolderLabelList != null && FolderLabelList.Count > 0)
                    {
                        // Labels are tried from last to first, and the first one whose mapped
                        // folder has a DestinationID wins. With labels
                        // ["INBOX","Label_1","Label_2"], the user list is ["Label_1","Label_2"],
                        // so Label_2 is tried before Label_1.
                        for (int i = FolderLabelList.Count() - 1; i >= 0; i--)
                        {
                            Folder folder = GetFolder(FolderLabelList[i], converterParam);
                            // GetFolder may return null; the null-conditional then leaves
                            // ParentItemID null, and the loop moves on to the next label.
                            DestinationEmailItem.ParentItemID = folder?.DestinationID;
                            if (DestinationEmailItem.ParentItemID != null)
                            {
                                break;
                            }
                        }
                    }
                    // Only when no user label maps to a folder are the system labels tried, again
                    // from the end of the list. For ["INBOX","IMPORTANT"], IMPORTANT is looked up
                    // before INBOX.
                    if (DestinationEmailItem.ParentItemID == null)
                    {
                        List<string> StandardFolderList = GoogleMessage.LabelIds.Where(LabelID => this.SystemFolderList.Contains(LabelID)).ToList();
                        if (StandardFolderList != null)
                        {
                            for (int i = StandardFolderList.Count() - 1; i >= 0; i--)
                            {
                                Folder folder = GetFolder(StandardFolderList[i], converterParam);
                                DestinationEmailItem.ParentItemID = folder?.DestinationID;
                                if (DestinationEmailItem.ParentItemID != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                // Reached with a null ParentItemID when LabelIds is null or when no label maps to
                // a folder with a destination ID.
                if (DestinationEmailItem.ParentItemID == null)
                {
                    DestinationEmailItem.ParentItemID = "ROOT";
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert email item", new Error(ErrorCode.UserMailboxDataConvertFailed, ex));
            }
            return DestinationEmailItem;
        }

        /// <summary>
        /// Produces a Drive document whose content is the message's raw MIME, named after the
        /// subject with a ".eml" suffix and placed in the folder mapped from the
        /// "Document_EmailFolder" source ID.
        /// </summary>
        public override DocumentItem ConvertEMLMime(EmailItem SourceEmailItem, ConverterParam converterParam)
        {
            byte[] MimeBytes = null;
            DocumentItem DestinationDocumentItem = null;
            try
            {
                Google.Apis.Gmail.v1.Data.Message GoogleMessage = (Google.Apis.Gmail.v1.Data.Message)SourceEmailItem.Item;
                // Same base64url to base64 conversion as in Convert(EmailItem).
                MimeBytes = System.Convert.FromBase64String(GoogleMessage.Raw.Replace('-', '+').Replace('_', '/'));
                // The decoded bytes are read as UTF-8 text so that Helper.GetEmailSubject can take
                // the subject from the headers.
                string MessageSubject = Helper.GetEmailSubject(Encoding.UTF8.GetString(MimeBytes, 0, MimeBytes.Length));
                // When no folder has SourceID "Document_EmailFolder", this is null and so is the
                // item's ParentItemID. A null Folders list makes Where throw, and that failure is
                // wrapped below.
                string GmailParentFolder = converterParam.Folders.Where(f => f.SourceID == "Document_EmailFolder").FirstOrDefault()?.DestinationID;
                DriveItem eMLMimeDriveItem = new DriveItem();
                eMLMimeDriveItem.File = new Microsoft.Graph.File();
                eMLMimeDriveItem.Name = MessageSubject + ".eml";
                // Only the DriveItem name is cleaned; the ItemName set on the next line keeps the
                // subject exactly as read.
                Regex regEx = new Regex(InvalidCharacterSet);
                eMLMimeDriveItem.Name = regEx.Replace(eMLMimeDriveItem.Name, ReplaceString);
                // The "_DRIVE" suffix keeps this document's ID apart from the ID of the mail item
                // made from the same message.
                DestinationDocumentItem = new DocumentItem(converterParam.DestinationEmailID, eMLMimeDriveItem) { ItemID = SourceEmailItem.ItemID + "_DRIVE", IsAttachment = false, IsPartialData = false, ItemName = MessageSubject + ".eml" };
                // The size is the exact decoded byte count, unlike Convert(EmailItem), which
                // copies the source estimate.
                DestinationDocumentItem.SizeEstimate = MimeBytes.Length;
                DestinationDocumentItem.IsEOF = false;
                DestinationDocumentItem.IsNewVersion = false;
                DestinationDocumentItem.IsSharedDriveItem = false;
                DestinationDocumentItem.MimeType = "message/rfc822";
                DestinationDocumentItem.ParentItemID = GmailParentFolder;
                DestinationDocumentItem.FileData = MimeBytes;
                // ItemDateTime keeps the message's internal date, while ItemCreatedDateTime
                // records the local time at which this conversion ran.
                DestinationDocumentItem.ItemDateTime = Helper.GetDateTimeFromEpoch(GoogleMessage.InternalDate.Value);
                DestinationDocumentItem.ItemCreatedDateTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert EML MIME item", new Error(ErrorCode.UserMailboxDataConvertFailed, ex));
            }
            return DestinationDocumentItem;
        }

        /// <summary>
        /// Maps a Drive file to a Graph DriveItem. The name is cleaned and the Drive permissions
        /// are optionally carried over. The file is placed under its mapped parent folder, or under
        /// the root when the parent is unknown or the full path would be too long, and a missing
        /// extension is added from the MIME type.
        /// </summary>
        public override DocumentItem Convert(DocumentItem SourceDocumentItem, ConverterParam converterParam)
        {
            DocumentItem DestinationDocumentItem = null;
            List<Error> PermissionError = null;

            try
            {
                Google.Apis.Drive.v3.Data.File SourceDocumentDriveItem = (Google.Apis.Drive.v3.Data.File)SourceDocumentItem.Item;
                DriveItem DestinationDriveItem = new DriveItem();
                var ItemName = SourceDocumentDriveItem.Name;
                // Cleaning order: regex characters, then backslashes, then trimming to
                // MaxFileNameLength, then trailing dots. Because the dots are removed last, a trim
                // that ends on a dot still loses it. For example, "Report: v2..." becomes "Report_
                // v2...", and then "Report_ v2".
                if (ItemName != null)
                {
                    Regex regEx = new Regex(InvalidCharacterSet);
                    ItemName = regEx.Replace(ItemName, ReplaceString);
                    ItemName = ItemName.Replace("\\", ReplaceString);
                    ItemName = Helper.TrimFileName(ItemName, converterParam.MigrationSettings.Document.MaxFileNameLength);
                    ItemName = ItemName.TrimEnd('.');
                }
                DestinationDriveItem.Size = SourceDocumentDriveItem.Size;
                DestinationDriveItem.File = new Microsoft.Graph.File();
                // With permission migration off, PermissionError stays null, and
                // Helper.AddWarningErrortoItem is handed null below.
                if (converterParam.MigrationSettings.Document.MigratePermissions)
                {
                    SetPermissionToDocument(SourceDocumentDriveItem, DestinationDriveItem, out PermissionError);
                }

                // Dates and ID come from the wrapper item, not from the Drive file object.
                DestinationDocumentItem = new DocumentItem(converterParam.DestinationEmailID, DestinationDriveItem) { ItemDateTime = SourceDocumentItem.ItemDateTime, ItemCreatedDateTime = SourceDocumentItem.ItemCreatedDateTime, ItemID = SourceDocumentItem.ItemID };
                DestinationDocumentItem.SizeEstimate = SourceDocumentItem.SizeEstimate;
                DestinationDocumentItem.Path = SourceDocumentItem.Path;
                DestinationDocumentItem.FileData = SourceDocumentItem.FileData;
                DestinationDocumentItem.MimeType = SourceDocumentItem.MimeType;
                DestinationDocumentItem.IsPartialData = SourceDocumentItem.IsPartialData;

                Helper.AddWarningErrortoItem(DestinationDocumentItem, PermissionError);
                // An unmapped parent falls back to the folder mapped for "ROOT". If that is
                // missing too, or has no destination ID, the literal "ROOT" is used.
                Folder folder = GetFolder(SourceDocumentItem.ParentItemID, converterParam);

                if (folder == null)
                {
                    folder = GetFolder("ROOT", converterParam);
                }
                DestinationDocumentItem.ParentItemID = folder?.DestinationID == null ? "ROOT" : folder.DestinationID;
                if (folder != null)
                {
                    // The full destination path is the folder's path plus a backslash plus the
                    // name. With MaxPathLength 400, a 395-character folder path and the name
                    // "a.txt", the total is 395 + 1 + 5 = 401, so the file moves to the root. The
                    // length is measured before any extension is added below.
                    if ((HandlerHelper.GetFolderDestinationPath(folder) + "\\" + ItemName).Length > converterParam.MigrationSettings.Document.MaxPathLength)
                    {
                        folder = GetFolder("ROOT", converterParam);
                        DestinationDocumentItem.ParentItemID = folder?.DestinationID == null ? "ROOT" : folder.DestinationID;
                    }
                }
                DestinationDocumentItem.MimeType = SourceDocumentItem.MimeType;
                // An extension is added only when the cleaned name has none, and only for the MIME
                // types GetFileExtension knows.
                if (!Path.HasExtension(ItemName))
                {
                    GetFileExtension(SourceDocumentItem, ref ItemName);
                }
                // The DriveItem and the wrapper receive the same final name, with any added
                // extension.
                DestinationDocumentItem.ItemName = DestinationDriveItem.Name = ItemName;
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert document item", new Error(ErrorCode.UserMailboxDataConvertFailed, ex));
            }


            return DestinationDocumentItem;
        }

        /// <summary>
        /// Adds an extension for four MIME types, compared in lower case; any other type leaves the
        /// name unchanged. For example, "Budget" with the spreadsheetml type becomes "Budget.xlsx".
        /// </summary>
        private void GetFileExtension(DocumentItem SourceDocumentDriveItem, ref string SourceDocumentName)
        {
            switch (SourceDocumentDriveItem.MimeType.ToLower())
            {
                case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
                    {
                        SourceDocumentName = SourceDocumentName + ".docx";
                        break;
                    }
                case "application/vnd.openxmlformats-officedocument.presentationml.presentation":
                    {
                        SourceDocumentName = SourceDocumentName + ".pptx";
                        break;
                    }
                case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
                    {
                        SourceDocumentName = SourceDocumentName + ".xlsx";
                        break;
                    }
                case "image/jpeg":
                    {
                        SourceDocumentName = SourceDocumentName + ".jpeg";
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the destination container for a folder, by FolderType: a DriveItem for a document
        /// library, a ContactFolder for contacts, a MailFolder for email labels, or a Graph
        /// Calendar for a calendar list entry. Any other FolderType matches no case, and the method
        /// returns null.
        /// </summary>
        public override FolderItem Convert(FolderItem SourceFolderItem, ConverterParam converterParam)
        {
            FolderItem DestinationFolderItem = null;
            Folder parentfolder = null;
            List<Error> PermissionError = null;
            string FolderName = null;
            try
            {
                switch (SourceFolderItem.FolderType)
                {
                    case FolderType.DocumentLibrary:
                        DriveItem driveItem = new DriveItem();
                        // Folder names also have dots replaced, unlike file names, and surrounding
                        // whitespace is trimmed after the length trim. For example,
                        // "Team.Docs/Old" becomes "Team.Docs_Old" and then "Team_Docs_Old".
                        FolderName = SourceFolderItem.ItemName;
                        if (FolderName != null)
                        {
                            Regex regEx = new Regex(InvalidCharacterSet);
                            FolderName = regEx.Replace(FolderName, ReplaceString);
                            FolderName = FolderName.Replace("\\", ReplaceString);
                            FolderName = FolderName.Replace(".", ReplaceString);
                            FolderName = Helper.TrimFolderName(FolderName, converterParam.MigrationSettings.Document.MaxFolderNameLength);
                            driveItem.Name = FolderName.Trim();
                        }
                        // The root folder is named after the user's email ID, replacing any
                        // cleaned name.
                        if (SourceFolderItem.IsRootFolder)
                        {
                            driveItem.Name = SourceFolderItem.UserEmailID;

                        }
                        // Permissions are read only when a Drive file object is present and
                        // permission migration is on.
                        if (SourceFolderItem.Item != null && converterParam.MigrationSettings.Document.MigratePermissions)
                        {
                            SetPermissionToDocument((Google.Apis.Drive.v3.Data.File)SourceFolderItem.Item, driveItem, out PermissionError);
                        }
                        // Same parent fallback as for documents: the mapped parent, then the
                        // "ROOT" mapping, then the literal "ROOT".
                        parentfolder = GetFolder(SourceFolderItem.ParentItemID, converterParam);
                        if (parentfolder == null)
                        {
                            parentfolder = GetFolder("ROOT", converterParam);
                        }

                        // ItemName takes driveItem.Name, so it is either the cleaned name or the
                        // user's email ID.
                        DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, driveItem) { FolderType = SourceFolderItem.FolderType, ItemName = driveItem.Name, Path = SourceFolderItem.Path, ParentItemID = parentfolder?.DestinationID == null ? "ROOT" : parentfolder.DestinationID, ItemDateTime = SourceFolderItem.ItemDateTime, ItemCreatedDateTime = SourceFolderItem.ItemCreatedDateTime };
                        if (parentfolder != null)
                        {
                            // Same path-length rule as Convert(DocumentItem): when parent path +
                            // "\" + name is longer than MaxPathLength, the folder is re-parented
                            // to the root.
                            if ((HandlerHelper.GetFolderDestinationPath(parentfolder) + "\\" + DestinationFolderItem.ItemName).Length > converterParam.MigrationSettings?.Document.MaxPathLength)
                            {
                                parentfolder = GetFolder("ROOT", converterParam);
                                DestinationFolderItem.ParentItemID = parentfolder?.DestinationID == null ? "ROOT" : parentfolder.DestinationID;
                            }
                        }
                        Helper.AddWarningErrortoItem(DestinationFolderItem, PermissionError);
                        break;
                    case FolderType.Contacts:
                        // Contact groups always go directly under "ROOT".
                        Microsoft.Graph.ContactFolder contactfolder = new Microsoft.Graph.ContactFolder();
                        FolderName = SourceFolderItem.ItemName;
                        // System group names lose everything up to the colon and the following
                        // character. "System Group: My Contacts" becomes "My Contacts", which is
                        // then renamed "Contacts". Names without the prefix pass unchanged. A null
                        // name makes Contains throw, and that failure is wrapped.
                        if (FolderName.Contains("System Group:"))
                        {
                            FolderName = FolderName.Substring(FolderName.IndexOf(":") + 2);
                            if (FolderName.Equals("My Contacts"))
                            {
                                FolderName = "Contacts";
                            }
                        }

                        FolderName = Helper.TrimFolderName(FolderName, converterParam.MigrationSettings.Contact.MaxFolderNameLength);
                        contactfolder.DisplayName = FolderName;
                        DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, contactfolder) { FolderType = SourceFolderItem.FolderType, ItemName = contactfolder.DisplayName, ParentItemID = "ROOT" };
                        break;
                    case FolderType.Email:
                        // Email folders come from Gmail label paths that use "/" between levels.
                        var mailfolder = new MailFolder();
                        DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, mailfolder);
                        // One trailing slash is removed. This changes SourceFolderItem.Path
                        // itself, so the caller sees the shortened path afterwards.
                        if (SourceFolderItem.Path.EndsWith("/"))
                        {
                            SourceFolderItem.Path = SourceFolderItem.Path.Remove(SourceFolderItem.Path.Length - 1);
                        }

                        // For a nested label, the display name is the part after the parent's
                        // source path and its separator. For "Work/Projects/Alpha" with a parent
                        // whose SourcePath is "Work/Projects", the name is "Alpha". Without a
                        // mapped parent, the whole path, slashes included, becomes the name under
                        // "ROOT".
                        if (SourceFolderItem.Path.Contains("/"))
                        {
                            parentfolder = HandlerHelper.GetEmailDestinationParentFolder(SourceFolderItem, converterParam);
                            if (parentfolder != null)
                                DestinationFolderItem.ItemName = mailfolder.DisplayName = SourceFolderItem.Path.Substring(parentfolder.SourcePath.Length + 1);
                            else
                                DestinationFolderItem.ItemName = mailfolder.DisplayName = SourceFolderItem.Path;
                            DestinationFolderItem.ParentItemID = parentfolder?.DestinationID == null ? "ROOT" : parentfolder.DestinationID;

                        }
                        else
                        {
                            // Top-level labels get standard display names through
                            // GetStandardFolderName.
                            DestinationFolderItem.ItemName = mailfolder.DisplayName = GetStandardFolderName(SourceFolderItem.Path);
                            DestinationFolderItem.ParentItemID = "ROOT";
                        }
                        break;
                    case FolderType.Calendar:
                        // The calendar keeps its source name, and the color is set only when
                        // BackgroundColor is among the mapped hex codes; otherwise Color stays
                        // unset.
                        Microsoft.Graph.Calendar calendar = new Microsoft.Graph.Calendar();
                        calendar.Name = SourceFolderItem.ItemName;
                        Google.Apis.Calendar.v3.Data.CalendarListEntry CalendarList = (Google.Apis.Calendar.v3.Data.CalendarListEntry)SourceFolderItem.Item;

                        if (CalendarList.BackgroundColor != null && this.CalendarColorMapping.Keys.Contains(CalendarList.BackgroundColor.ToUpper()))
                        {
                            calendar.Color = (Microsoft.Graph.CalendarColor)this.CalendarColorMapping[CalendarList.BackgroundColor.ToUpper()];
                        }

                        // The destination type becomes FolderType.CalendarFolder, not the source's
                        // FolderType.Calendar, and calendars always go under "ROOT".
                        DestinationFolderItem = new FolderItem(converterParam.DestinationEmailID, calendar) { FolderType = FolderType.CalendarFolder, ItemName = SourceFolderItem.ItemName, Path = SourceFolderItem.Path, ParentItemID ="ROOT" };

                        // The calendar whose ID equals the user's email is named "Calendar" on the
                        // item, while calendar.Name keeps the source name.
                        if (CalendarList.Id == SourceFolderItem.UserEmailID)
                        {
                            DestinationFolderItem.ItemName = "Calendar";
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert folder item", new Error(ErrorCode.UserMailboxDataConvertFailed, ex));
            }
            return DestinationFolderItem;
        }

        /// <summary>
        /// Maps a top-level Gmail label path, compared in lower case, to a display name. Some names
        /// get a leading underscore. Unknown paths are returned unchanged with their original
        /// casing. For example, "SENT" gives "Sent Items" and "Receipts" gives "Receipts".
        /// </summary>
        private string GetStandardFolderName(string path)
        {
            string NodeName = null;
            switch (path.ToLower())
            {
                case "sent":
                    {
                        NodeName = "Sent Items";
                        break;
                    }
                case "important":
                    {
                        NodeName = "Important";
                        break;
                    }
                case "inbox":
                    {
                        NodeName = "Inbox";
                        break;
                    }
                case "spam ":
                    {
                        NodeName = "Spam";
                        break;
                    }
                case "trash":
                    {
                        NodeName = "Trash";
                        break;
                    }
                case "spam":
                    {
                        NodeName = "Spam";
                        break;
                    }
                case "starred":
                    {
                        NodeName = "Starred";
                        break;
                    }
                case "draft":
                    {
                        NodeName = "Drafts";
                        break;
                    }
                case "chat":
                    {
                        NodeName = "Chats";
                        break;
                    }
                case "tasks":
                    {
                        NodeName = "_Tasks";
                        break;
                    }
                case "calendar":
                    {
                        NodeName = "_Calendar";
                        break;
                    }
                case "contacts":
                    {
                        NodeName = "_Contacts";
                        break;
                    }
                default:
                    NodeName = path;
                    break;
            }

            return NodeName;
        }

        /// <summary>
        /// Returns the first folder whose SourcePath equals the given path exactly, or null when
        /// there are no folders or no match.
        /// </summary>
        private Folder GetParentFolder(string Path, ConverterParam converterParam)
        {
            if (converterParam.Folders != null)
            {
                return converterParam.Folders.Where(folder => folder.SourcePath == Path).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Copies Drive permissions onto the DriveItem as Graph permissions. Only permissions with
        /// an email that GetMappingResourceEmail turns into a non-empty address are kept.
        /// PermissionError is always a new list on return. Any exception is recorded in it instead
        /// of being thrown, and permissions added before the failure stay on the item.
        /// </summary>
        private void SetPermissionToDocument(Google.Apis.Drive.v3.Data.File SourceDocumentItem, DriveItem DestinationDriveItem, out List<Error> PermissionError)
        {
            string email = null;
            List<Microsoft.Graph.Permission> Permissions = new List<Microsoft.Graph.Permission>();
            PermissionError = new List<Error>();
            try
            {
                if (SourceDocumentItem.Permissions != null)
                {
                    // The permission collection is created only when the Drive file lists
                    // permissions; otherwise DestinationDriveItem.Permissions is left as it was.
                    DestinationDriveItem.Permissions = new DriveItemPermissionsCollectionPage();
                    foreach (Google.Apis.Drive.v3.Data.Permission SourcePermission in SourceDocumentItem.Permissions)
                    {
                        if (SourcePermission.EmailAddress != null)
                        {
                            email = GetMappingResourceEmail(SourcePermission.EmailAddress);
                            if (!(string.IsNullOrEmpty(email)))
                            {
                                Microsoft.Graph.Permission Perm = new Microsoft.Graph.Permission();
                                Perm.GrantedTo = new IdentitySet();
                                Perm.GrantedTo.User = new Identity();
                                // The mapped address is stored under the "email" key of the
                                // identity's AdditionalData, not in a typed Identity property.
                                Perm.GrantedTo.User.AdditionalData = new Dictionary<string, object>()
                                {
                                    { "email", email}
                                };
                                // Drive roles are mapped as follows: reader and commenter become
                                // read, owner stays owner, and writer becomes write. A permission
                                // with a null role is added without Roles.
                                if (SourcePermission.Role != null)
                                {
                                    string roleType = null;
                                    switch (SourcePermission.Role)
                                    {
                                        case "reader":
                                        case "commenter":
                                            roleType = "read";
                                            break;
                                        case "owner":
                                            roleType = "owner";
                                            break;
                                        case "writer":
                                            roleType = "write";
                                            break;
                                    }

                                    Perm.Roles = new List<string>() { roleType };
                                }
                                DestinationDriveItem.Permissions.Add(Perm);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PermissionError.Add(new Error(ErrorCode.UnknownError, new ProviderException("Error writing Permissions", new Error(ErrorCode.UnknownError, ex))));
            }
        }

        /// <summary>
        /// Hex color to Graph calendar color values; filled in the constructor and read in
        /// Convert(FolderItem) for calendars.
        /// </summary>
        private Dictionary<string, int> CalendarColorMapping;

        /// <summary>
        /// Maps a Google Calendar event to a Graph Event. It copies subject, location, organizer,
        /// free/busy, body, sensitivity, attendees, start, end and reminders, and it translates
        /// each RRULE string into a Graph recurrence pattern and range. Source attachments are
        /// carried over as file attachments, and the event is placed in the folder mapped from the
        /// organizer's email. Recurrence helper errors become warnings; every other failure becomes
        /// a ConvertException.
        /// </summary>
        public override CalendarItem Convert(CalendarItem SourceCalendarItem, ConverterParam converterParam)
        {
            CalendarItem DestinationCalendarItem = null;
            List<Error> circueranceError = null;
            try
            {
                Google.Apis.Calendar.v3.Data.Event GoogleEvent = (Google.Apis.Calendar.v3.Data.Event)SourceCalendarItem.Item;
                Microsoft.Graph.Event DestinationEvent = new Microsoft.Graph.Event();
                DateTime eventStartDateTime = DateTime.MinValue;

                DestinationEvent.Subject = GoogleEvent.Summary;
                if (GoogleEvent.Location != null)
                {
                    DestinationEvent.Location = new Microsoft.Graph.Location();
                    DestinationEvent.Location.DisplayName = GoogleEvent.Location;
                }
                // The organizer's email is preferred. When there is none, the display name is
                // stored in the address field instead.
                if (GoogleEvent.Organizer != null)
                {
                    if (GoogleEvent.Organizer.Email != null)
                    {
                        DestinationEvent.Organizer = new Microsoft.Graph.Recipient();
                        DestinationEvent.Organizer.EmailAddress = new Microsoft.Graph.EmailAddress();
                        DestinationEvent.Organizer.EmailAddress.Address = GoogleEvent.Organizer.Email;
                    }
                    else if (GoogleEvent.Organizer.DisplayName != null)
                    {
                        DestinationEvent.Organizer = new Microsoft.Graph.Recipient();
                        DestinationEvent.Organizer.EmailAddress = new Microsoft.Graph.EmailAddress();
                        DestinationEvent.Organizer.EmailAddress.Address = GoogleEvent.Organizer.DisplayName;
                    }
                }
                // "transparent" maps to Free, any other non-null value to Busy, and a null
                // Transparency leaves ShowAs unset.
                if (GoogleEvent.Transparency != null)
                {
                    if (GoogleEvent.Transparency.ToString().Equals("transparent"))//free
                    {
                        DestinationEvent.ShowAs = Microsoft.Graph.FreeBusyStatus.Free;
                    }
                    else
                    {
                        DestinationEvent.ShowAs = Microsoft.Graph.FreeBusyStatus.Busy;//opaque
                    }
                }
                // The description is passed on as HTML content; an empty description leaves the
                // body unset.
                if (!string.IsNullOrEmpty(GoogleEvent.Description))
                {
                    DestinationEvent.Body = new Microsoft.Graph.ItemBody();
                    DestinationEvent.Body.ContentType = Microsoft.Graph.BodyType.Html;
                    DestinationEvent.Body.Content = GoogleEvent.Description;
                }

                // Only "private" becomes Private; "public", null and any other value all become
                // Normal.
                if (GoogleEvent.Visibility == "private")
                {
                    DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Private;
                }
                else if (GoogleEvent.Visibility == "public")
                {
                    DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Normal;
                }
                else
                {
                    DestinationEvent.Sensitivity = Microsoft.Graph.Sensitivity.Normal;
                }

                if (GoogleEvent.Attendees != null)
                {
                    List<Microsoft.Graph.Attendee> AttendeesList = new List<Microsoft.Graph.Attendee>();
                    // Each attendee's address goes through GetMappingResourceEmail, with the
                    // original address kept when no mapping comes back. Optional attendees become
                    // Optional, the organizer (when not optional) is left out, and everyone else
                    // becomes Required. The Optional check runs first, so an optional organizer
                    // stays in the list.
                    foreach (var attendee in GoogleEvent.Attendees)
                    {
                        if (attendee != null)
                        {
                            Microsoft.Graph.Attendee DestinationAttendee = new Microsoft.Graph.Attendee();
                            DestinationAttendee.EmailAddress = new Microsoft.Graph.EmailAddress();
                            DestinationAttendee.EmailAddress.Name = attendee.DisplayName;
                            if (attendee.Email != null)
                            {
                                DestinationAttendee.EmailAddress.Address = GetMappingResourceEmail(attendee.Email);
                                if (string.IsNullOrEmpty(DestinationAttendee.EmailAddress.Address))
                                {
                                    DestinationAttendee.EmailAddress.Address = attendee.Email;
                                }
                            }
                            if (attendee.Optional == true)
                            {
                                DestinationAttendee.Type = Microsoft.Graph.AttendeeType.Optional;
                            }
                            else if (attendee.Organizer == true)
                            {
                                continue;
                            }
                            else
                            {
                                DestinationAttendee.Type = Microsoft.Graph.AttendeeType.Required;
                            }
                            AttendeesList.Add(DestinationAttendee);
                        }
                    }
                    DestinationEvent.Attendees = AttendeesList;
                }

                DestinationEvent.Start = new Microsoft.Graph.DateTimeTimeZone();
                // DateTimeRaw is used first. Taking everything up to 'T' plus eight more
                // characters keeps "yyyy-MM-ddTHH:mm:ss" and drops any offset: 'T' sits at index
                // 10, so 19 characters remain.
                if (GoogleEvent.Start.DateTimeRaw != null)
                {
                    string time = GoogleEvent.Start.DateTimeRaw;
                    DestinationEvent.Start.DateTime = time.Substring(0, time.IndexOf('T') + 9);
                    // eventStartDateTime takes only the date part, so its time of day is midnight.
                    // It feeds the recurrence start date, the all-day end and the default day or
                    // month of yearly and monthly patterns.
                    eventStartDateTime = System.Convert.ToDateTime(time.Substring(0, time.IndexOf('T')));
                }
                else if (GoogleEvent.Start.DateTime != null)
                {
                    // This fallback formats the DateTime with the current culture's ToString.
                    DestinationEvent.Start.DateTime = GoogleEvent.Start.DateTime.ToString();
                    eventStartDateTime = GoogleEvent.Start.DateTime.Value;
                }
                else if (GoogleEvent.Start.Date != null)
                {
                    // All-day events carry only a "yyyy-MM-dd" date, which is passed through as
                    // the start string.
                    DestinationEvent.Start.DateTime = GoogleEvent.Start.Date;
                    eventStartDateTime = System.Convert.ToDateTime(GoogleEvent.Start.Date);
                }
                // The event's own time zone is used first, then the source item's TimeZone, then
                // the Windows standard name of the local machine.
                if (GoogleEvent.Start.TimeZone != null)
                {
                    DestinationEvent.OriginalStartTimeZone = GoogleEvent.Start.TimeZone;
                    DestinationEvent.Start.TimeZone = GoogleEvent.Start.TimeZone;
                }
                else
                {
                    DestinationEvent.OriginalStartTimeZone = SourceCalendarItem != null && SourceCalendarItem.TimeZone != null ? SourceCalendarItem?.TimeZone : TimeZoneInfo.Local.StandardName;
                    DestinationEvent.Start.TimeZone = SourceCalendarItem != null && SourceCalendarItem.TimeZone != null ? SourceCalendarItem?.TimeZone : TimeZoneInfo.Local.StandardName;
                }

                DestinationEvent.End = new Microsoft.Graph.DateTimeTimeZone();
                // The end is read the same way as the start, but no separate end DateTime is kept.
                if (GoogleEvent.End.DateTimeRaw != null)
                {
                    string time = GoogleEvent.End.DateTimeRaw;
                    DestinationEvent.End.DateTime = time.Substring(0, time.IndexOf('T') + 9);
                }
                else if (GoogleEvent.End.DateTime != null)
                {
                    DestinationEvent.End.DateTime = GoogleEvent.End.DateTime.ToString();
                }
                else if (GoogleEvent.End.Date != null)
                {
                    DestinationEvent.End.DateTime = GoogleEvent.End.Date;
                }
                if (GoogleEvent.End.TimeZone != null)
                {
                    DestinationEvent.OriginalEndTimeZone = GoogleEvent.End.TimeZone;
                    DestinationEvent.End.TimeZone = GoogleEvent.End.TimeZone;
                }
                else
                {
                    DestinationEvent.OriginalEndTimeZone = SourceCalendarItem != null && SourceCalendarItem.TimeZone != null ? SourceCalendarItem?.TimeZone : TimeZoneInfo.Local.StandardName;
                    DestinationEvent.End.TimeZone = SourceCalendarItem != null && SourceCalendarItem.TimeZone != null ? SourceCalendarItem?.TimeZone : TimeZoneInfo.Local.StandardName;
                }

                var reminder = GoogleEvent.Reminders;
                // Each override with minutes overwrites the previous one, so the last such
                // override sets ReminderMinutesBeforeStart. Without overrides the reminder is
                // turned off. Overrides that all lack minutes leave IsReminderOn unset.
                if (reminder != null && reminder.Overrides != null)
                {
                    foreach (EventReminder Reminders in reminder.Overrides)
                    {
                        if (Reminders.Minutes != null)
                        {
                            DestinationEvent.ReminderMinutesBeforeStart = System.Convert.ToInt32(Reminders.Minutes);
                            DestinationEvent.IsReminderOn = true;
                        }
                    }
                }
                else
                {
                    DestinationEvent.IsReminderOn = false;
                }
                // An event counts as all-day whenever the start has no DateTime.
                DestinationEvent.IsAllDay = GoogleEvent.Start.DateTime == null;
                // An all-day event whose start and end dates are equal gets an end one day after
                // the start, written with the current culture's short date format.
                if (GoogleEvent.Start.DateTime == null && GoogleEvent.Start.Date == GoogleEvent.End.Date)
                {
                    DestinationEvent.End.DateTime = eventStartDateTime.AddHours(24).ToShortDateString();
                }
                // A single PatternedRecurrence is built and every RRULE string in the list writes
                // into it in turn, so later strings overwrite fields set by earlier ones.
                if (GoogleEvent.Recurrence != null)
                {
                    DestinationEvent.Recurrence = new Microsoft.Graph.PatternedRecurrence();
                    DestinationEvent.Recurrence.Pattern = new Microsoft.Graph.RecurrencePattern();
                    DestinationEvent.Recurrence.Range = new Microsoft.Graph.RecurrenceRange();

                    foreach (string recPattern in GoogleEvent.Recurrence)
                    {
                        // The range starts on the date of eventStartDateTime, in the start time
                        // zone.
                        DestinationEvent.Recurrence.Range.StartDate = new Microsoft.Graph.Date(eventStartDateTime.Year, eventStartDateTime.Month, eventStartDateTime.Day);
                        DestinationEvent.Recurrence.Range.RecurrenceTimeZone = DestinationEvent.OriginalStartTimeZone;


                        // The first eight characters after "UNTIL=" are read as a four-digit year,
                        // a two-digit month and a two-digit day; any time part after them is
                        // ignored.
                        if (recPattern.Contains("UNTIL"))
                        {
                            string date = recPattern.Substring(recPattern.IndexOf("UNTIL=") + "UNTIL=".Length);
                            if (date.Contains(";"))
                            {
                                date = date.Substring(0, date.IndexOf(';'));
                            }
                            string year = date.Substring(0, 4);
                            string month = date.Substring(4, 2);
                            string day = date.Substring(6, 2);

                            DestinationEvent.Recurrence.Range.Type = Microsoft.Graph.RecurrenceRangeType.EndDate;

                            DestinationEvent.Recurrence.Range.EndDate = new Microsoft.Graph.Date(int.Parse(year), int.Parse(month), int.Parse(day));

                            DateTime untilDate = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
                            // When the series would end before the event starts, the end date is
                            // taken from the event's own end instead.
                            if (eventStartDateTime > untilDate)
                            {
                                DateTime endTime = System.Convert.ToDateTime(DestinationEvent.End.DateTime);
                                DestinationEvent.Recurrence.Range.EndDate = new Microsoft.Graph.Date(endTime.Year, endTime.Month, endTime.Day);
                            }

                        }
                        else
                        {
                            // NoEnd may still be replaced by Numbered when a frequency helper
                            // below finds COUNT, because those helpers run after this.
                            DestinationEvent.Recurrence.Range.Type = Microsoft.Graph.RecurrenceRangeType.NoEnd;
                        }

                        // The frequency is chosen by substring checks in the order weekly, daily,
                        // monthly, yearly. Each helper that has an out parameter replaces
                        // circueranceError with its own list. The daily helper catches nothing, so
                        // its parse errors reach the outer catch and fail the whole event.
                        if (recPattern.Contains("FREQ="))
                        {
                            if (recPattern.Contains("WEEKLY"))
                            {
                                Recuurance_WEEKLY(recPattern, DestinationEvent, out circueranceError);
                            }
                            else if (recPattern.Contains("DAILY"))
                            {
                                Recuurance_DAILY(recPattern, DestinationEvent);
                            }
                            else if (recPattern.Contains("MONTHLY"))
                            {
                                Recuurance_MONTHLY(recPattern, DestinationEvent, eventStartDateTime, out circueranceError);
                            }
                            else if (recPattern.Contains("YEARLY"))
                            {
                                Recuurance_YEARLY(recPattern, DestinationEvent, eventStartDateTime, out circueranceError);
                            }
                        }
                    }
                }
                // The wrapper keeps the source name and the HasAttachments flag.
                DestinationCalendarItem = new CalendarItem(converterParam.DestinationEmailID, DestinationEvent);
                DestinationCalendarItem.HasAttachments = SourceCalendarItem.HasAttachments;
                DestinationCalendarItem.ItemName = SourceCalendarItem.ItemName;
                if (DestinationCalendarItem.Attachments != null && SourceCalendarItem.Attachments.Count > 0)
                {
                    DestinationCalendarItem.Attachments = new List<DocumentItem>();
                    DestinationEvent.HasAttachments = true;
                    // Each source attachment becomes a non-inline FileAttachment with the same
                    // name and bytes, wrapped in a DocumentItem created with a null email ID.
                    for (int itemCount = 0; itemCount < SourceCalendarItem.Attachments.Count; itemCount++)
                    {
                        Microsoft.Graph.FileAttachment attachment = new Microsoft.Graph.FileAttachment();
                        attachment.Name = SourceCalendarItem.Attachments[itemCount].ItemName;
                        attachment.ContentBytes = SourceCalendarItem.Attachments[itemCount].FileData;
                        attachment.IsInline = false;
                        DocumentItem DestinationItem = new DocumentItem(null, attachment);
                        DestinationCalendarItem.Attachments.Add(DestinationItem);
                    }
                }

                // Set the event parent folder to the organizer.
                if (GoogleEvent.Organizer != null && GoogleEvent.Organizer.Email != null)
                {
                    // With no folder mapped for the organizer, ParentItemID becomes null; without
                    // an organizer email, ParentItemID is not assigned here.
                    Folder folder = GetFolder(GoogleEvent.Organizer.Email, converterParam);
                    DestinationCalendarItem.ParentItemID = folder?.DestinationID;
                }

                // Only the warnings from the last recurrence helper call are attached.
                Helper.AddWarningErrortoItem(DestinationCalendarItem, circueranceError);
            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert calendar item", new Error(ErrorCode.UserMailboxDataConvertFailed, ex));
            }
            return DestinationCalendarItem;
        }

        /// <summary>
        /// Translates a yearly RRULE. It starts as AbsoluteYearly and turns RelativeYearly when
        /// BYDAY or BYSETPOS is present. Day of month and month default to the event start date. An
        /// EndDate range forces AbsoluteYearly again at the end. Parse errors are recorded in
        /// RecurrenceError, and fields already set stay set.
        /// </summary>
        private void Recuurance_YEARLY(string recPattern, Microsoft.Graph.Event DestinationEvent, DateTime EventStartDateTime, out List<Error> RecurrenceError)
        {
            RecurrenceError = new List<Error>();
            try
            {
                DestinationEvent.Recurrence.Pattern.Type = Microsoft.Graph.RecurrencePatternType.AbsoluteYearly;

                if (recPattern.Contains("COUNT"))
                {
                    // The value runs from "COUNT=" to the next ';' or to the end.
                    // "FREQ=YEARLY;COUNT=5;INTERVAL=2" gives "5;INTERVAL=2" and then "5". Counts
                    // above 999 are capped, so 1500 becomes 999.
                    string count = recPattern.Substring(recPattern.IndexOf("COUNT=") + "COUNT=".Length);
                    if (count.Contains(";"))
                    {
                        count = count.Substring(0, count.IndexOf(';'));
                    }
                    DestinationEvent.Recurrence.Range.NumberOfOccurrences = int.Parse(count);
                    if (DestinationEvent.Recurrence.Range.NumberOfOccurrences > 999)
                    {
                        DestinationEvent.Recurrence.Range.NumberOfOccurrences = 999;
                    }
                    DestinationEvent.Recurrence.Range.Type = Microsoft.Graph.RecurrenceRangeType.Numbered;
                }
                // Without INTERVAL, the pattern repeats every year.
                if (recPattern.Contains("INTERVAL"))
                {
                    string interval = recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                    if (interval.Contains(";"))
                    {
                        interval = interval.Substring(0, interval.IndexOf(';'));
                    }
                    DestinationEvent.Recurrence.Pattern.Interval = int.Parse(interval);
                }
                else
                {
                    DestinationEvent.Recurrence.Pattern.Interval = 1;
                }
                if (recPattern.Contains("BYDAY"))
                {
                    string weekday = recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);
                    if (weekday.Contains(";"))
                    {
                        weekday = weekday.Substring(0, weekday.IndexOf(';'));
                    }
                    // The index candidate is the first one or two characters, two when the value
                    // starts with a minus sign. It is used only when it holds a digit, so a plain
                    // "SU" keeps its full text as the weekday.
                    string weekindex = weekday.Substring(0, weekday.StartsWith("-") ? 2 : 1);
                    // A leading ordinal is removed from BYDAY and becomes the week index. For
                    // example, "1SU" gives "1" and "SU", and "-1FR" gives "-1" and "FR".
                    if (weekindex.Any(char.IsDigit))
                    {
                        weekday = weekday.Substring(weekindex.Length);
                        getWeekIndex(weekindex, DestinationEvent);
                    }
                    DestinationEvent.Recurrence.Pattern.DaysOfWeek = getWeekDays(weekday);
                    DestinationEvent.Recurrence.Pattern.Type = Microsoft.Graph.RecurrencePatternType.RelativeYearly;
                }
                if (recPattern.Contains("BYSETPOS"))
                {
                    // The rest of the string after "BYSETPOS=" is handed to getWeekIndex, which
                    // sets the index only for "1" to "4" and "-1".
                    string weekindex = recPattern.Substring(recPattern.IndexOf("BYSETPOS=") + "BYSETPOS=".Length);
                    getWeekIndex(weekindex, DestinationEvent);
                    DestinationEvent.Recurrence.Pattern.Type = Microsoft.Graph.RecurrencePatternType.RelativeYearly;
                }
                if (recPattern.Contains("BYMONTHDAY"))
                {
                    string monthdate = recPattern.Substring(recPattern.IndexOf("BYMONTHDAY=") + "BYMONTHDAY=".Length);
                    if (monthdate.Contains(";"))
                    {
                        monthdate = monthdate.Substring(0, monthdate.IndexOf(';'));
                    }
                    int monthy = int.Parse(monthdate);
                    // Only positive days are used. A negative value such as -1 leaves DayOfMonth
                    // to the default from the start date below.
                    if (monthy > 0)
                    {
                        DestinationEvent.Recurrence.Pattern.DayOfMonth = monthy;
                    }
                }
                // The check looks for "BYMONTH=", so "BYMONTHDAY" alone does not match it.
                if (recPattern.Contains("BYMONTH="))
                {
                    string monthyearly = recPattern.Substring(recPattern.IndexOf("BYMONTH=") + "BYMONTH=".Length);
                    if (monthyearly.Contains(";"))
                    {
                        monthyearly = monthyearly.Substring(0, monthyearly.IndexOf(';'));
                    }
                    DestinationEvent.Recurrence.Pattern.Month = int.Parse(monthyearly);
                }

                // Defaults are filled from the event start date, so "FREQ=YEARLY" on its own
                // repeats on the start's day and month.
                if (!DestinationEvent.Recurrence.Pattern.DayOfMonth.HasValue)
                {
                    DestinationEvent.Recurrence.Pattern.DayOfMonth = EventStartDateTime.Day;
                }
                if (!DestinationEvent.Recurrence.Pattern.Month.HasValue)
                {
                    DestinationEvent.Recurrence.Pattern.Month = EventStartDateTime.Month;
                }
                // This runs last, so an end-dated series stays AbsoluteYearly even when BYDAY or
                // BYSETPOS set RelativeYearly above.
                if (DestinationEvent.Recurrence.Range.Type == Microsoft.Graph.RecurrenceRangeType.EndDate)
                {
                    DestinationEvent.Recurrence.Pattern.Type = Microsoft.Graph.RecurrencePatternType.AbsoluteYearly;
                }
            }
            catch (Exception ex)
            {
                RecurrenceError.Add(new Error(ErrorCode.UnknownError, new ProviderException("Error in Recurrence", new Error(ErrorCode.UnknownError, ex))));
            }
        }

        /// <summary>
        /// Translates a daily RRULE: COUNT gives a Numbered range capped at 999, and INTERVAL
        /// defaults to 1. With no try/catch, a bad number makes int.Parse throw, and the calendar
        /// Convert then wraps the failure.
        /// </summary>
        private void Recuurance_DAILY(string recPattern, Microsoft.Graph.Event DestinationEvent)
        {

            DestinationEvent.Recurrence.Pattern.Type = Microsoft.Graph.RecurrencePatternType.Daily;

            if (recPattern.Contains("COUNT"))
            {
                string count = recPattern.Substring(recPattern.IndexOf("COUNT=") + "COUNT=".Length);
                if (count.Contains(";"))
                {
                    count = count.Substring(0, count.IndexOf(';'));
                }
                DestinationEvent.Recurrence.Range.NumberOfOccurrences = int.Parse(count);
                if (DestinationEvent.Recurrence.Range.NumberOfOccurrences > 999)
                {
                    DestinationEvent.Recurrence.Range.NumberOfOccurrences = 999;
                }
                DestinationEvent.Recurrence.Range.Type = Microsoft.Graph.RecurrenceRangeType.Numbered;
            }
            if (recPattern.Contains("INTERVAL"))
            {
                string interval = recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                if (interval.Contains(";"))
                {
                    interval = interval.Substring(0, interval.IndexOf(';'));
                }
                DestinationEvent.Recurrence.Pattern.Interval = int.Parse(interval);
            }
            else
            {
                DestinationEvent.Recurrence.Pattern.Interval = 1;
            }
        }

        /// <summary>
        /// Translates a monthly RRULE. BYDAY gives a RelativeMonthly pattern with a week index and
        /// weekdays; no BYDAY gives AbsoluteMonthly. BYSETPOS switches back to RelativeMonthly and
        /// sets the index. DayOfMonth defaults to the event start day. Parse errors are recorded in
        /// RecurrenceError instead of thrown.
        /// </summary>
        private void Recuurance_MONTHLY(string recPattern, Microsoft.Graph.Event DestinationEvent, DateTime EventStartDateTime, out List<Error> RecurrenceError)
        {
            RecurrenceError = new List<Error>();
            try
            {
                DestinationEvent.Recurrence.Pattern.Type = Microsoft.Graph.RecurrencePatternType.RelativeMonthly;

                if (recPattern.Contains("COUNT"))
                {
                    string count = recPattern.Substring(recPattern.IndexOf("COUNT=") + "COUNT=".Length);
                    if (count.Contains(";"))
                    {
                        count = count.Substring(0, count.IndexOf(';'));
                    }
                    DestinationEvent.Recurrence.Range.NumberOfOccurrences = int.Parse(count);
                    if (DestinationEvent.Recurrence.Range.NumberOfOccurrences > 999)
                    {
                        DestinationEvent.Recurrence.Range.NumberOfOccurrences = 999;
                    }
                    DestinationEvent.Recurrence.Range.Type = Microsoft.Graph.RecurrenceRangeType.Numbered;
                }

                if (recPattern.Contains("INTERVAL"))
                {
                    string interval = recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                    if (interval.Contains(";"))
                    {
                        interval = interval.Substring(0, interval.IndexOf(';'));
                    }
                    DestinationEvent.Recurrence.Pattern.Interval = int.Parse(interval);
                }
                else
                {
                    DestinationEvent.Recurrence.Pattern.Interval = 1;
                }

                if (recPattern.Contains("BYDAY"))
                {
                    string weekindex = null;

                    string weekday = recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);
                    if (weekday.Contains(";"))
                    {
                        weekday = weekday.Substring(0, weekday.IndexOf(';'));
                    }
                    // A leading ordinal is split off: "2TU" gives index "2" and day "TU", and
                    // "-1FR" gives "-1" and "FR". Replace removes every copy of the index text, so
                    // "1MO,1WE" becomes "MO,WE".
                    if (weekday.Any(char.IsDigit))
                    {
                        if (weekday.Contains('-'))
                        {
                            weekindex = weekday.Substring(0, 2);
                            weekday = weekday.Replace(weekindex, string.Empty);
                        }
                        else
                        {
                            weekindex = weekday.Substring(0, 1);
                            weekday = weekday.Replace(weekindex, string.Empty);
                        }
                    }

                    // When BYDAY has no digits, weekindex is null; getWeekIndex matches no case,
                    // and Index keeps any earlier value.
                    getWeekIndex(weekindex, DestinationEvent);

                    DestinationEvent.Recurrence.Pattern.DaysOfWeek = getWeekDays(weekday);
                }
                else
                {
                    DestinationEvent.Recurrence.Pattern.Type = Microsoft.Graph.RecurrencePatternType.AbsoluteMonthly;
                }
                if (recPattern.Contains("BYSETPOS"))
                {
                    DestinationEvent.Recurrence.Pattern.Type = Microsoft.Graph.RecurrencePatternType.RelativeMonthly;
                    string weekindex = recPattern.Substring(recPattern.IndexOf("BYSETPOS=") + "BYSETPOS=".Length);
                    getWeekIndex(weekindex, DestinationEvent);
                }

                if (recPattern.Contains("BYMONTHDAY"))
                {
                    string monthdate = recPattern.Substring(recPattern.IndexOf("BYMONTHDAY=") + "BYMONTHDAY=".Length);
                    if (monthdate.Contains(";"))
                    {
                        monthdate = monthdate.Substring(0, monthdate.IndexOf(';'));
                    }
                    int monthy = int.Parse(monthdate);
                    if (monthy > 0)
                    {
                        DestinationEvent.Recurrence.Pattern.DayOfMonth = monthy;
                    }
                }
                // WKST sets the first day of the week; an unknown code leaves it unchanged.
                if (recPattern.Contains("WKST"))
                {
                    string firstdayofweek = recPattern.Substring(recPattern.IndexOf("WKST=") + "WKST=".Length);
                    if (firstdayofweek.Contains(";"))
                    {
                        firstdayofweek = firstdayofweek.Substring(0, firstdayofweek.IndexOf(';'));
                    }
                    SetFirstDayOfWeek(firstdayofweek, DestinationEvent);
                }

                // Filled from the start day even for relative patterns, where Graph uses Index and
                // DaysOfWeek instead.
                if (!DestinationEvent.Recurrence.Pattern.DayOfMonth.HasValue)
                {
                    DestinationEvent.Recurrence.Pattern.DayOfMonth = EventStartDateTime.Day;
                }
            }
            catch (Exception ex)
            {
                RecurrenceError.Add(new Error(ErrorCode.UnknownError, new ProviderException("Error in Recurrence", new Error(ErrorCode.UnknownError, ex))));
            }
        }

        /// <summary>
        /// Maps a two-letter RRULE day code to Graph's FirstDayOfWeek; any other text leaves the
        /// value untouched.
        /// </summary>
        private void SetFirstDayOfWeek(string f_day, Microsoft.Graph.Event DestinationEvent)
        {
            switch (f_day)
            {
                case "MO":
                    {
                        DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Monday;
                        break;
                    }
                case "TU":
                    {
                        DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Tuesday;
                        break;
                    }
                case "WE":
                    {
                        DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Wednesday;
                        break;
                    }
                case "TH":
                    {
                        DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Thursday;
                        break;
                    }
                case "FR":
                    {
                        DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Friday;
                        break;
                    }
                case "SA":
                    {
                        DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Saturday;
                        break;
                    }
                case "SU":
                    {
                        DestinationEvent.Recurrence.Pattern.FirstDayOfWeek = Microsoft.Graph.DayOfWeek.Sunday;
                        break;
                    }

            }
        }

        /// <summary>
        /// Translates a weekly RRULE: a Weekly pattern, COUNT as a Numbered range capped at 999,
        /// INTERVAL defaulting to 1, BYDAY as the list of weekdays and WKST as the first day of the
        /// week. Parse errors go into RecurrenceError.
        /// </summary>
        private void Recuurance_WEEKLY(string recPattern, Microsoft.Graph.Event DestinationEvent, out List<Error> RecurrenceError)
        {
            RecurrenceError = new List<Error>();
            try
            {
                DestinationEvent.Recurrence.Pattern.Type = Microsoft.Graph.RecurrencePatternType.Weekly;

                if (recPattern.Contains("COUNT"))
                {
                    string count = recPattern.Substring(recPattern.IndexOf("COUNT=") + "COUNT=".Length);
                    if (count.Contains(";"))
                    {
                        count = count.Substring(0, count.IndexOf(';'));
                    }
                    DestinationEvent.Recurrence.Range.NumberOfOccurrences = int.Parse(count);
                    if (DestinationEvent.Recurrence.Range.NumberOfOccurrences > 999)
                    {
                        DestinationEvent.Recurrence.Range.NumberOfOccurrences = 999;
                    }
                    DestinationEvent.Recurrence.Range.Type = Microsoft.Graph.RecurrenceRangeType.Numbered;
                }
                if (recPattern.Contains("INTERVAL"))
                {
                    string interval = recPattern.Substring(recPattern.IndexOf("INTERVAL=") + "INTERVAL=".Length);
                    if (interval.Contains(";"))
                    {
                        interval = interval.Substring(0, interval.IndexOf(';'));
                    }
                    DestinationEvent.Recurrence.Pattern.Interval = int.Parse(interval);
                }
                else
                {
                    DestinationEvent.Recurrence.Pattern.Interval = 1;
                }
                if (recPattern.Contains("BYDAY"))
                {
                    string weekday = recPattern.Substring(recPattern.IndexOf("BYDAY=") + "BYDAY=".Length);
                    if (weekday.Contains(";"))
                    {
                        weekday = weekday.Substring(0, weekday.IndexOf(';'));
                    }
                    // Weekday codes are used as they stand; an ordinal-prefixed code such as "1MO"
                    // matches nothing in getWeekDays and is dropped.
                    DestinationEvent.Recurrence.Pattern.DaysOfWeek = getWeekDays(weekday);
                }
                if (recPattern.Contains("WKST"))
                {
                    string firstdayofweek = recPattern.Substring(recPattern.IndexOf("WKST=") + "WKST=".Length);
                    if (firstdayofweek.Contains(";"))
                    {
                        firstdayofweek = firstdayofweek.Substring(0, firstdayofweek.IndexOf(';'));
                    }
                    SetFirstDayOfWeek(firstdayofweek, DestinationEvent);
                }
            }
            catch (Exception ex)
            {
                RecurrenceError.Add(new Error(ErrorCode.UnknownError, new ProviderException("Error in Recurrence", new Error(ErrorCode.UnknownError, ex))));
            }
        }

        /// <summary>
        /// Only "1" to "4" and "-1" set Pattern.Index. Any other value, including null or "5",
        /// leaves it as it was.
        /// </summary>
        private void getWeekIndex(string p_index, Microsoft.Graph.Event DestinationEvent)
        {
            switch (p_index)
            {
                case "1":
                    {
                        DestinationEvent.Recurrence.Pattern.Index = Microsoft.Graph.WeekIndex.First;
                        break;
                    }
                case "2":
                    {
                        DestinationEvent.Recurrence.Pattern.Index = Microsoft.Graph.WeekIndex.Second;
                        break;
                    }
                case "3":
                    {
                        DestinationEvent.Recurrence.Pattern.Index = Microsoft.Graph.WeekIndex.Third;
                        break;
                    }
                case "4":
                    {
                        DestinationEvent.Recurrence.Pattern.Index = Microsoft.Graph.WeekIndex.Fourth;
                        break;
                    }
                case "-1":
                    {
                        DestinationEvent.Recurrence.Pattern.Index = Microsoft.Graph.WeekIndex.Last;
                        break;
                    }
            }
        }

        /// <summary>
        /// Splits a comma-separated BYDAY list and maps each two-letter code to a Graph DayOfWeek,
        /// skipping empty entries and unknown tokens. "MO,WE,FR" gives Monday, Wednesday and
        /// Friday, in that order.
        /// </summary>
        private List<Microsoft.Graph.DayOfWeek> getWeekDays(string p_day)
        {
            List<Microsoft.Graph.DayOfWeek> daysofweek = new List<Microsoft.Graph.DayOfWeek>();

            string[] weekdays = p_day.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string day in weekdays)
            {
                switch (day.ToString())
                {
                    case "MO":
                        {
                            daysofweek.Add(Microsoft.Graph.DayOfWeek.Monday);
                            break;
                        }
                    case "TU":
                        {
                            daysofweek.Add(Microsoft.Graph.DayOfWeek.Tuesday);
                            break;
                        }
                    case "WE":
                        {
                            daysofweek.Add(Microsoft.Graph.DayOfWeek.Wednesday);
                            break;
                        }
                    case "TH":
                        {
                            daysofweek.Add(Microsoft.Graph.DayOfWeek.Thursday);
                            break;
                        }
                    case "FR":
                        {
                            daysofweek.Add(Microsoft.Graph.DayOfWeek.Friday);
                            break;
                        }
                    case "SA":
                        {
                            daysofweek.Add(Microsoft.Graph.DayOfWeek.Saturday);
                            break;
                        }
                    case "SU":
                        {
                            daysofweek.Add(Microsoft.Graph.DayOfWeek.Sunday);
                            break;
                        }
                }
            }

            return daysofweek;
        }

        /// <summary>
        /// Maps a Google contact to a Graph Contact. Fields with a Graph counterpart are copied,
        /// and everything else, such as extra phones, extra emails, faxes, web pages and relations,
        /// is collected as text lines appended to PersonalNotes. The parent folder comes from the
        /// last group membership. The cast below sits outside the try, so a wrong item type is not
        /// wrapped in ConvertException.
        /// </summary>
        public override ContactItem Convert(ContactItem SourceContactItem, ConverterParam converterParam)
        {
            Google.Contacts.Contact GoogleContact = (Google.Contacts.Contact)SourceContactItem.Item;
            Microsoft.Graph.Contact DestinationContact = new Microsoft.Graph.Contact();
            ContactItem DestinationContactItem = null;
            // Collects "label = value" lines for data with no Graph field; they are added to the
            // notes only when at least one line was written.
            StringBuilder OtherProperties = new StringBuilder(1024);
            try
            {
                DestinationContact.PersonalNotes = GoogleContact.Content;
                if (GoogleContact.Name != null)
                {
                    Google.GData.Extensions.Name GoogleName = GoogleContact.Name;
                    if (!string.IsNullOrEmpty(GoogleName.GivenName))
                    {
                        // Given names longer than 100 characters are cut to 100 on the source Name
                        // object itself. An empty given name becomes a single space.
                        if (GoogleName.GivenName.Length > 100)
                        {
                            GoogleName.GivenName = GoogleName.GivenName.Substring(0, 100);
                        }
                        DestinationContact.GivenName = GoogleName.GivenName;
                    }
                    else
                    {
                        DestinationContact.GivenName = " ";
                    }
                    if (!string.IsNullOrEmpty(GoogleName.AdditionalName))
                    {
                        DestinationContact.MiddleName = GoogleName.AdditionalName;
                    }
                    if (!string.IsNullOrEmpty(GoogleName.NamePrefix))
                    {
                        DestinationContact.Title = GoogleName.NamePrefix;
                    }
                    if (!string.IsNullOrEmpty(GoogleName.FamilyName))
                    {
                        DestinationContact.Surname = GoogleName.FamilyName;
                    }
                    if (!string.IsNullOrEmpty(GoogleName.NameSuffix))
                    {
                        OtherProperties.AppendLine(" Suffix Name =" + GoogleName.NameSuffix);
                    }
                    if (!string.IsNullOrEmpty(GoogleName.GivenNamePhonetics))
                    {
                        OtherProperties.AppendLine(" Phonetic first =" + GoogleName.GivenNamePhonetics);
                    }
                    if (!string.IsNullOrEmpty(GoogleName.AdditionalNamePhonetics))
                    {
                        OtherProperties.AppendLine(" Phonetic Middle =" + GoogleName.AdditionalNamePhonetics);
                    }
                    if (!string.IsNullOrEmpty(GoogleName.FamilyNamePhonetics))
                    {
                        OtherProperties.AppendLine(" Phonetic Last =" + GoogleName.FamilyNamePhonetics);
                    }
                }
                // Only the first organization supplies company, job title and department.
                if (GoogleContact.Organizations?.Count > 0)
                {
                    DestinationContact.CompanyName = GoogleContact.Organizations[0].Name;
                    DestinationContact.JobTitle = GoogleContact.Organizations[0].Title;
                    DestinationContact.Department = GoogleContact.Organizations[0].Department;

                }
                // Each phone number is checked against every type URI. Home and work numbers
                // replace the whole list each time and mobile is overwritten, so the last number
                // of each of these types wins. All other types are written to the notes.
                foreach (Google.GData.Extensions.PhoneNumber no in GoogleContact.Phonenumbers)
                {
                    if (no.IsType("http://schemas.google.com/g/2005#home"))
                    {
                        DestinationContact.HomePhones = new List<String>() { no.Value };

                    }
                    if (no.IsType("http://schemas.google.com/g/2005#work"))
                    {
                        DestinationContact.BusinessPhones = new List<String>() { no.Value };

                    }
                    if (no.IsType("http://schemas.google.com/g/2005#mobile"))
                    {
                        DestinationContact.MobilePhone = no.Value;

                    }
                    if (no.IsType("http://schemas.google.com/g/2005#home_fax"))
                    {
                        OtherProperties.AppendLine(" Home Fax =" + no.Value);
                    }

                    if (no.IsType("http://schemas.google.com/g/2005#work_fax"))
                    {
                        OtherProperties.AppendLine(" Business Fax =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#pager"))
                    {
                        OtherProperties.AppendLine(" Pager =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#other"))
                    {
                        OtherProperties.AppendLine(" Other Phone =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#other_fax"))
                    {
                        OtherProperties.AppendLine(" Other Fax =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#assistant"))
                    {
                        OtherProperties.AppendLine(" Assistant Phone =" + no.Value);
                    }

                    if (no.IsType("http://schemas.google.com/g/2005#callback"))
                    {
                        OtherProperties.AppendLine(" Callback Phone =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#car"))
                    {
                        OtherProperties.AppendLine(" Car Phone =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#company_main"))
                    {
                        OtherProperties.AppendLine(" Company Phone =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#isdn"))
                    {
                        OtherProperties.AppendLine(" ISDN Phone =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#main"))
                    {
                        OtherProperties.AppendLine(" Main Phone =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#radio"))
                    {
                        OtherProperties.AppendLine(" Radio Phone =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#tty_tdd"))
                    {
                        OtherProperties.AppendLine(" TTY_TDD Phone =" + no.Value);
                    }
                    if (no.IsType("http://schemas.google.com/g/2005#telex"))
                    {
                        OtherProperties.AppendLine("Telex Phone =" + no.Value);
                    }
                    // A number with no Rel is written to the notes under the "Google Voice" label.
                    if (no.Rel == null)
                    {
                        OtherProperties.AppendLine("Google Voice =" + no.Value);
                    }
                }
                // The primary email becomes the only entry of EmailAddresses.
                Microsoft.Graph.EmailAddress email = new Microsoft.Graph.EmailAddress();
                if (GoogleContact.PrimaryEmail != null)
                {
                    email.Address = GoogleContact.PrimaryEmail.Address;
                    DestinationContact.EmailAddresses = new List<Microsoft.Graph.EmailAddress>() { email };
                }

                // Without a primary email, the first entry of Emails becomes the address and the
                // rest go to the notes. For three emails and no primary, one becomes the address
                // and two are noted. When a primary exists, every entry of Emails is noted.
                if (GoogleContact.Emails.Count > 0)
                {
                    for (int emailCount = 0; emailCount < GoogleContact.Emails.Count; emailCount++)
                    {
                        if (DestinationContact.EmailAddresses == null)
                        {
                            email.Address = GoogleContact.Emails[emailCount].Address;
                            DestinationContact.EmailAddresses = new List<Microsoft.Graph.EmailAddress>() { email };
                        }
                        else
                        {
                            OtherProperties.AppendLine(" Email Address= " + GoogleContact.Emails[emailCount].Address);
                        }
                    }
                }
                if (GoogleContact.ContactEntry?.Nickname != null)
                {
                    DestinationContact.NickName = GoogleContact.ContactEntry.Nickname;
                }
                if (GoogleContact.ContactEntry.Birthday != null)
                {
                    // The birthday string is parsed in the invariant culture and stored as
                    // midnight UTC. A birthday without a year ("--MM-dd") takes the year 1604,
                    // which Microsoft contacts use for a birthday with no year.
                    DateTime birthday = (DateTime)System.Convert.ChangeType(GoogleContact.ContactEntry.Birthday.Replace("--", "1604-"), typeof(DateTime), CultureInfo.InvariantCulture);
                    DestinationContact.Birthday = new DateTimeOffset(birthday, TimeSpan.Zero);
                }
                // Anniversary and other events go to the notes as short dates formatted with the
                // current culture.
                if (GoogleContact.ContactEntry.Events.Count > 0)
                {
                    foreach (Google.GData.Contacts.Event EventDate in GoogleContact.ContactEntry.Events)
                    {
                        if (EventDate.Relation != null)
                        {
                            if (EventDate.Relation.Contains("anniversary"))
                            {
                                OtherProperties.AppendLine("Anniversary =" + EventDate.When.StartTime.ToShortDateString());
                            }
                            if (EventDate.Relation.Contains("other"))
                            {
                                OtherProperties.AppendLine(" other =" + EventDate.When.StartTime.ToShortDateString());
                            }
                        }
                    }
                }
                // Addresses whose Rel contains "work" or "home" fill the business or home address,
                // and any other Rel fills the other address; a later address of the same kind
                // replaces an earlier one. A PO box line is written for every address with a Rel,
                // even an empty one. Addresses with no Rel are skipped.
                foreach (StructuredPostalAddress Address in GoogleContact.PostalAddresses)
                {
                    if (Address.Rel != null)
                    {
                        if (Address.Rel.Contains("work"))
                        {
                            DestinationContact.BusinessAddress = new Microsoft.Graph.PhysicalAddress();
                            DestinationContact.BusinessAddress.Street = Address.Street;
                            DestinationContact.BusinessAddress.State = Address.Region;
                            DestinationContact.BusinessAddress.City = Address.City;
                            DestinationContact.BusinessAddress.CountryOrRegion = Address.Country;
                            DestinationContact.BusinessAddress.PostalCode = Address.Postcode;
                            OtherProperties.AppendLine(" Pobox= " + Address.Pobox);
                        }
                        else if (Address.Rel.Contains("home"))
                        {
                            DestinationContact.HomeAddress = new Microsoft.Graph.PhysicalAddress();
                            DestinationContact.HomeAddress.Street = Address.Street;
                            DestinationContact.HomeAddress.State = Address.Region;
                            DestinationContact.HomeAddress.City = Address.City;
                            DestinationContact.HomeAddress.CountryOrRegion = Address.Country;
                            DestinationContact.HomeAddress.PostalCode = Address.Postcode;
                            OtherProperties.AppendLine(" Pobox= " + Address.Pobox);
                        }
                        else
                        {
                            DestinationContact.OtherAddress = new Microsoft.Graph.PhysicalAddress();
                            DestinationContact.OtherAddress.Street = Address.Street;
                            DestinationContact.OtherAddress.State = Address.Region;
                            DestinationContact.OtherAddress.City = Address.City;
                            DestinationContact.OtherAddress.CountryOrRegion = Address.Country;
                            DestinationContact.OtherAddress.PostalCode = Address.Postcode;
                            OtherProperties.AppendLine(" Pobox= " + Address.Pobox);
                        }
                    }
                }
                // The first IM address becomes ImAddresses; the rest go to the notes.
                if (GoogleContact.IMs.Count > 0)
                {
                    for (int chatCount = 0; chatCount < GoogleContact.IMs.Count; chatCount++)
                    {
                        if (chatCount == 0)
                        {
                            DestinationContact.ImAddresses = new List<string>() { GoogleContact.IMs[0].Address };
                        }
                        else
                        {
                            OtherProperties.AppendLine(" Chat =" + GoogleContact.IMs[chatCount].Address);
                        }
                    }
                }
                foreach (Google.GData.Contacts.Website WebPage in GoogleContact.ContactEntry.Websites)
                {
                    if (WebPage.Rel != null)
                    {
                        // The "home" check already covers "home-page". A work page becomes
                        // BusinessHomePage, with the last one winning. Home, profile and blog
                        // pages go to the notes, and other Rel values are dropped.
                        if (WebPage.Rel.Contains("home") || WebPage.Rel.Contains("home-page"))
                        {
                            OtherProperties.AppendLine(" Home page = " + WebPage.Href);
                        }
                        if (WebPage.Rel.Contains("work"))
                        {
                            DestinationContact.BusinessHomePage = WebPage.Href;
                        }
                        if (WebPage.Rel.Contains("profile"))
                        {
                            OtherProperties.AppendLine(" profile= " + WebPage.Href);
                        }
                        if (WebPage.Rel.Contains("blog"))
                        {
                            OtherProperties.AppendLine(" blog= " + WebPage.Href);
                        }
                    }
                }
                // Relations are matched by substring, so one Rel can match several checks:
                // "domestic-partner" writes both a partner line and a domestic-partner line. A
                // child value replaces Children and is also noted.
                if (GoogleContact.ContactEntry.Relations.Count > 0)
                {
                    foreach (Google.GData.Contacts.Relation relation in GoogleContact.ContactEntry.Relations)
                    {
                        if (relation.Rel != null)
                        {
                            if (relation.Rel.Contains("spouse"))
                            {
                                DestinationContact.SpouseName = relation.Value;
                            }
                            if (relation.Rel.Contains("child"))
                            {
                                DestinationContact.Children = new List<string>() { relation.Value };
                                OtherProperties.AppendLine(" Children= " + relation.Value);
                            }
                            if (relation.Rel.Contains("assistant"))
                            {
                                DestinationContact.AssistantName = relation.Value;
                            }
                            if (relation.Rel.Contains("manager"))
                            {
                                DestinationContact.Manager = relation.Value;
                            }
                            if (relation.Rel.Contains("sister"))
                            {
                                OtherProperties.AppendLine(" sister= " + relation.Value);
                            }
                            if (relation.Rel.Contains("Hobby"))
                            {
                                OtherProperties.AppendLine(" Hobby=" + relation.Value);
                            }
                            if (relation.Rel.Contains("Messaging Id"))
                            {
                                OtherProperties.AppendLine(" Messaging Id= " + relation.Value);
                            }
                            if (relation.Rel.Contains("relative"))
                            {
                                OtherProperties.AppendLine(" relative= " + relation.Value);
                            }
                            if (relation.Rel.Contains("referred-by"))
                            {
                                OtherProperties.AppendLine(" referred-by =" + relation.Value);
                            }
                            if (relation.Rel.Contains("partner"))
                            {
                                OtherProperties.AppendLine(" partner =" + relation.Value);
                            }
                            if (relation.Rel.Contains("mother"))
                            {
                                OtherProperties.AppendLine("mother=" + relation.Value);
                            }
                            if (relation.Rel.Contains("friend"))
                            {
                                OtherProperties.AppendLine(" friend =" + relation.Value);
                            }
                            if (relation.Rel.Contains("father"))
                            {
                                OtherProperties.AppendLine(" father =" + relation.Value);
                            }
                            if (relation.Rel.Contains("domestic-partner"))
                            {
                                OtherProperties.AppendLine(" domestic-partner =" + relation.Value);
                            }
                            if (relation.Rel.Contains("brother"))
                            {
                                OtherProperties.AppendLine(" brother =" + relation.Value);
                            }
                            if (relation.Rel.Contains("parent"))
                            {
                                OtherProperties.AppendLine(" parent =" + relation.Value);
                            }

                        }
                        else
                        {
                            // A relation with no Rel is noted under "Referred-by".
                            OtherProperties.AppendLine("Referred-by =" + relation.Value);
                        }
                    }
                }

                if (OtherProperties?.Length > 0)
                {
                    // The collected lines follow a separator and a " Missing Properties " heading.
                    // A null PersonalNotes acts as empty in the concatenation, so the notes then
                    // start with the separator.
                    DestinationContact.PersonalNotes += System.Environment.NewLine + "--------------------------------" + System.Environment.NewLine + " Missing Properties " + System.Environment.NewLine + System.Environment.NewLine + OtherProperties;
                }

                // Item date, ID, photo bytes and name come from the source wrapper.
                DestinationContactItem = new ContactItem(converterParam.DestinationEmailID, DestinationContact) { ItemDateTime = SourceContactItem.ItemDateTime, ItemID = SourceContactItem.ItemID, Photobytes = SourceContactItem.Photobytes, ItemName = SourceContactItem.ItemName };
                if (GoogleContact.GroupMembership != null && GoogleContact.GroupMembership.Count > 0)
                {
                    // Only the last group membership is looked up. Without a mapped folder, or
                    // without any membership, the contact goes to "ROOT".
                    Folder folder = GetFolder(GoogleContact.GroupMembership[GoogleContact.GroupMembership.Count - 1].HRef, converterParam);
                    DestinationContactItem.ParentItemID = folder == null ? "ROOT" : folder.DestinationID;
                }
                else
                {
                    DestinationContactItem.ParentItemID = "ROOT";
                }

            }
            catch (Exception ex)
            {
                throw new ConvertException("Error convert contact item", new Error(ErrorCode.UserMailboxDataConvertFailed, ex));
            }


            return DestinationContactItem;
        }
    }
}
