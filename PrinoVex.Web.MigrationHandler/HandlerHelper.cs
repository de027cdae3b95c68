/*
 * Picks migration options for a content category from module settings or a profile, resolves
 * destination names and paths, and finds the destination parent folder for an email folder item.
 * The parent lookup first matches converter folders by the item's parent ID and category. If that
 * fails, it walks the item's slash-separated path upward until some folder's source path matches.
 * The remaining classes only carry data for progress and user-fetch events, handler start
 * parameters and license quota figures.
 */
using Newtonsoft.Json;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.MigrationHandler.Converter;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using PrinoVex.Web.Common;
using PrinoVex.Web.ProviderFacade;

namespace PrinoVex.Web.MigrationHandler
{
    public class HandlerHelper
    {
        /// <summary>
        /// Only Contact, Calendar, Document and Email map to a settings entry; any other category
        /// returns null, so callers must check before using the result.
        /// </summary>
        public static ModuleMigrationOptions GetModuleMigrationOptions(CategoryType CategoryType, ModuleMigrationSettings MigrationSettings)
        {
            switch (CategoryType)
            {
                case CategoryType.Contact:
                    return MigrationSettings.Contact;
                case CategoryType.Calendar:
                    return MigrationSettings.Calendar;
                case CategoryType.Document:
                    return MigrationSettings.Document;
                case CategoryType.Email:
                    return MigrationSettings.Email;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Same mapping as above, read from the profile's MigrationOptions, so that object must be
        /// non-null for the four mapped categories.
        /// </summary>
        public static MigrationCategoryOption GetProfileModuleMigrationOptions(CategoryType CategoryType, Profile Profile)
        {
            switch (CategoryType)
            {
                case CategoryType.Contact:
                    return Profile.MigrationOptions.Contact;
                case CategoryType.Calendar:
                    return Profile.MigrationOptions.Calendar;
                case CategoryType.Document:
                    return Profile.MigrationOptions.Document;
                case CategoryType.Email:
                    return Profile.MigrationOptions.Email;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only a null destination falls back to the source path, so a folder that keeps its
        /// location needs no destination set.
        /// </summary>
        public static string GetFolderDestinationPath(Folder Folder)
        {
            if (Folder.DestinationPath != null)
                return Folder.DestinationPath;
            return Folder.SourcePath;
        }
        /// <summary>
        /// Like the folder path rule, the source name is used only when no destination name was
        /// assigned.
        /// </summary>
        public static string GetItemDestinationName(ProcessedItem ProcessedItem)
        {
            if (ProcessedItem.DestinationName != null)
                return ProcessedItem.DestinationName;
            return ProcessedItem.SourceName;
        }
        /// <summary>
        /// Recursive climb: for "A/B/C" it looks for a folder with source path "A/B", then "A", and
        /// returns the first match. A path without a slash, or a null path, yields null. Unlike the
        /// ID lookup, this match does not filter by category.
        /// </summary>
        public static Folder GetEmailDestinationParentFolder(string FolderPath, ConverterParam ConverterParam)
        {
            Folder Destination = null;
            if (FolderPath != null && FolderPath.Contains("/"))
            {
                // Drops the last segment so each call tests the next ancestor; recursion ends
                // because every call shortens the string.
                FolderPath = FolderPath.Substring(0, FolderPath.LastIndexOf('/'));
                Destination = ConverterParam.Folders.Where(folder => folder.SourcePath == FolderPath).FirstOrDefault();
                if (Destination == null)
                {
                    return GetEmailDestinationParentFolder(FolderPath, ConverterParam);
                }
                else
                {
                    return Destination;
                }
            }
            return null;
        }
        public static Folder GetEmailDestinationParentFolder(FolderItem SourceFolderItem, ConverterParam ConverterParam)
        {
            // The ID match is tried first and is restricted to folders of the converter's current
            // category.
            Folder Destination = ConverterParam.Folders.Where(folder => folder.SourceID == SourceFolderItem.ParentItemID && folder.CategoryType == ConverterParam.CategoryType).FirstOrDefault();
            if (Destination == null)
            {
                // Falls back to the path-based ancestor search when no folder carries the parent's
                // source ID.
                Destination = GetEmailDestinationParentFolder(SourceFolderItem.Path, ConverterParam);
            }
            return Destination;
        }
    }
    public class ProgressEventData
    {
        public ProgressEventName EventName;
        public string ProfileID;
        public PrinoVex.Web.DataProvider.Model.Migration.User User;
        public PrinoVex.Web.Common.Error Error;
    }
    public class UserFetchEventData
    {
        public UserFetchEventName EventName;
        public List<PrinoVex.Web.DataProvider.Model.Migration.User> UserList;
        public PrinoVex.Web.Common.Error Error;
    }
    public class HandlerStartParams
    {
        public long ProfileID { get; set; }
        public long ProfileJobID { get; set; }
        public long[] UserIDList { get; set; }
        public string ActivationCode { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public bool FailedItemsRetry { get; set; } = false;
        public bool IgnoreStartDateOffSet { get; set; } = false;
        /// <summary>
        /// Default order in which failed items are retried by category when the caller supplies
        /// none.
        /// </summary>
        public string[] FailedItemsCategoryOrder { get; set; } = { "Document", "Email", "Contact", "Calendar" };
    }
    public class LicenseValidity
    {
        public long ActivationID { get; set; }
        /// <summary>
        /// A new instance starts inactive with all quota counters at zero until filled from a
        /// license check.
        /// </summary>
        public bool ActivationStatus { get; set; } = false;
        public int Quota { get; set; } = 0;
        public int Remaining { get; set; } = 0;
        public int Consumed { get; set; } = 0;
        public string Message { get; set; }
    }
}
