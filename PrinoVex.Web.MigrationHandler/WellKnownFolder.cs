using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.User;

namespace PrinoVex.Web.MigrationHandler
{
    /// <summary>
    /// Create object for Well Known Folders
    /// </summary>
    public class WellKnownFolder
    {
        public const string ROOT_FOLDERID = "ROOT";
        public const string DRIVE_FOLDER = "Drive";

        public readonly FolderItem Folder;
        public readonly CategoryType CategoryType;

        /// <summary>
        /// Create Object for Well Known Folders used in migration
        /// </summary>
        /// <param name="UserEmailID"></param>
        /// <param name="CategoryType"></param>
        /// <param name="WellKnownFolder"></param>
        public WellKnownFolder(String UserEmailID, CategoryType CategoryType, WellKnownFolderSupported WellKnownFolder)
        {
            this.CategoryType = CategoryType;
            // The ID joins the category and the folder kind, so CategoryType.Mail with
            // ArchiveEmail gives "Mail_ArchiveEmail"; the user email is not part of it.
            String ItemID = CategoryType.ToString() + "_" + WellKnownFolder.ToString();
            String ItemName = WellKnownFolder.ToString();

            Folder = new FolderItem(UserEmailID)
            {
                ItemName = ItemName,
                ItemID = ItemID,
                ParentItemID = ROOT_FOLDERID,
                IsMakedForMigration = false, ItemCreatedDateTime = DateTime.Now.ToUniversalTime() ,ItemDateTime = DateTime.Now.ToUniversalTime()
            };
            // Categories that are not listed here leave FolderType at whatever value FolderItem
            // sets by default.
            switch (CategoryType)
            {
                case CategoryType.Contact:
                    Folder.FolderType = FolderType.Contact;
                    break;
                case CategoryType.Mail:
                    Folder.FolderType = FolderType.Mailbox;
                    // Only for mail, the archive and low-priority folders get a null parent
                    // instead of ROOT.
                    if(WellKnownFolder == WellKnownFolderSupported.ArchiveEmail || WellKnownFolder == WellKnownFolderSupported.LowPriorityEmail)
                    Folder.ParentItemID = null;
                    break;
                case CategoryType.Calendar:
                    Folder.FolderType = FolderType.Calendar;
                    break;
                case CategoryType.Document:
                    Folder.FolderType = FolderType.Document;
                    break;
                default:
                    break;
            }

        }

        public Folder GetWellKnownFolderReference(List<Folder> FolderList)
        {
            // Returns null when no record matches; a null FolderList throws ArgumentNullException
            // from Where.
            return FolderList.Where(f => f.SourceID == Folder.ItemID && f.CategoryType == this.CategoryType).FirstOrDefault();
        }

        public static WellKnownFolder GetWellKnownFolder(string UserEmailID, CategoryType CategoryType, WellKnownFolderSupported WellKnownFolder)
        {
            return new WellKnownFolder(UserEmailID, CategoryType, WellKnownFolder);
        }
    }
}
