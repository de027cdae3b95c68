using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model.Migration;

namespace PrinoVex.Web.MigrationHandler.Converter
{
    /// <summary>
    /// Common converter
    /// </summary>
    public abstract class BaseConverter : IProviderItemConveter
    {
        /// <summary>
        /// User map for mapping
        /// </summary>
        public List<User> UserCollection { get; set; }
        /// <summary>
        /// Group map for mapping
        /// </summary>
        public List<Group> GroupCollection { get; set; }

        /// <summary>
        /// Convert user Item 
        /// </summary>
        /// <param name="UserItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        public virtual UserItem Convert(UserItem UserItem, ConverterParam ConverterParam)
        {
            // Every base Convert returns null, so a converter that does not override one of them
            // yields null for that item type.
            return null;
        }

        /// <summary>
        /// Convert mail Item
        /// </summary>
        /// <param name="EmailItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        public virtual EmailItem Convert(EmailItem EmailItem, ConverterParam ConverterParam)
        {
            return null;
        }

        /// <summary>
        /// Convert folder Item
        /// </summary>
        /// <param name="FolderItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        public virtual FolderItem Convert(FolderItem FolderItem, ConverterParam ConverterParam)
        {
            return null;
        }

        /// <summary>
        /// Convert document item
        /// </summary>
        /// <param name="DocumentItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        public virtual DocumentItem Convert(DocumentItem DocumentItem, ConverterParam ConverterParam)
        {
            return null;
        }

        /// <summary>
        /// Convert calendar item
        /// </summary>
        /// <param name="CalendarItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        public virtual CalendarItem Convert(CalendarItem CalendarItem, ConverterParam ConverterParam)
        {
            return null;
        }

        /// <summary>
        /// Convert contact item
        /// </summary>
        /// <param name="ContactItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        public virtual ContactItem Convert(ContactItem ContactItem, ConverterParam ConverterParam)
        {
            return null;
        }

        /// <summary>
        /// Convert EmailItem to EML mime
        /// </summary>
        /// <param name="SourceEmailItem"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        public virtual DocumentItem ConvertEMLMime(EmailItem SourceEmailItem, ConverterParam ConverterParam)
        {
            return null;
        }

        /// <summary>
        /// Get processed folder based on Source ID
        /// </summary>
        /// <param name="SourceID"></param>
        /// <param name="ConverterParam"></param>
        /// <returns></returns>
        public DataProvider.Model.User.Folder GetFolder(string SourceID, ConverterParam ConverterParam)
        {
            // No folders gives null, the same result as no match, so callers cannot tell the two
            // cases apart.
            if (ConverterParam.Folders != null)
            {
                // The category filter comes from ConverterParam, so a folder saved under another
                // category is never returned even when its SourceID is equal.
                return ConverterParam.Folders.Where(folder => folder.SourceID == SourceID && folder.CategoryType == ConverterParam.CategoryType).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Get Group mapping based on SourceGroupEmail
        /// </summary>
        /// <param name="SourceGroupEmail"></param>
        /// <returns></returns>
        public Group GetGroup(string SourceGroupEmail)
        {
            if (this.GroupCollection != null)
            {
                // Plain string equality, so matching is case sensitive. When several groups share
                // a source ID, the first one wins.
                return GroupCollection.Where(group => group.SourceGroupID == SourceGroupEmail).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Get User mapping based on SourceUserEmail
        /// </summary>
        /// <param name="SourceUserEmail"></param>
        /// <returns></returns>
        public User GetUser(string SourceUserEmail)
        {
            if (this.UserCollection != null)
            {
                // Case sensitive exact match on the source email. When entries repeat, the first
                // one in the list wins.
                return this.UserCollection.Where(user => user.SourceEmailID == SourceUserEmail).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Get Destination User DestinationEmailID based on Source Email ID
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public string GetMappingResourceEmail(string Source)
        {
            String DestinationEmailID = null;
            // A user mapping takes precedence over a group mapping. If a user entry is found but
            // its DestinationEmailID is null, the lookup still falls through to groups.
            DestinationEmailID = GetUser(Source)?.DestinationEmailID;
            if(DestinationEmailID == null)
            {
                // The result is null when neither map has the source, or when both collections are
                // unset, so callers must handle the case of no mapping.
                DestinationEmailID = GetGroup(Source)?.DestinationGroupID;
            }
            return DestinationEmailID;
        }
    }
}
