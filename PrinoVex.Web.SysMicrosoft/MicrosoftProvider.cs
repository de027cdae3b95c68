using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using Tenant;
using Error = PrinoVex.Web.Common.Error;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// What the Microsoft 365 providers share over the tenant stand-in (Microsoft 365 can't be had
    /// here): items and folders are stored per collection under their parent's ID, "ROOT" standing
    /// for the top (the mailbox root, the drive root, ...); failures become ProviderExceptions.
    /// </summary>
    public abstract class MicrosoftProvider<T> : ProviderBase<T> where T : ProviderItem
    {
        protected const string Root = "ROOT";

        /// <summary>
        /// Makes folder writes that reuse a folder of the same name one at a time.
        /// </summary>
        private static readonly object FolderLock = new object();

        protected TenantStore Store
        {
            get { return new TenantStore(this.Authenticator.Folder); }
        }

        protected static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The date an item is stored with: its own date, or now when it has none.
        /// </summary>
        protected static DateTime Stamp(DateTime ItemDateTime)
        {
            return ItemDateTime == default(DateTime) ? DateTime.UtcNow : ItemDateTime;
        }

        /// <summary>
        /// The items of the collection dated From to To (inclusive), under ParentID when given, in
        /// pages of PageSize.
        /// </summary>
        protected IPageIterator<T> Page(string Collection, ProviderQuery ProviderQuery, Func<TenantItem, T> ToItem)
        {
            return PageIterator<T>.Of(() => Call(() => this.Store.List(this.UserEmailID, Collection, ProviderQuery.ParentID,
                ProviderQuery.From, ProviderQuery.To).Select(ToItem).ToList()), ProviderQuery.PageSize);
        }

        /// <summary>
        /// The folders ReadAll gives, parents before children, in pages of PageSize.
        /// </summary>
        protected IPageIterator<FolderItem> PageFolders(ProviderQuery ProviderQuery, Func<List<FolderItem>> ReadAll)
        {
            return PageIterator<FolderItem>.Of(() => Helper.ParentsFirst(Call(ReadAll), Root), ProviderQuery.PageSize);
        }

        /// <summary>
        /// All folders of the collection as FolderItems of the given type.
        /// </summary>
        protected List<FolderItem> ListFolders<TFolder>(string Collection, FolderType FolderType) where TFolder : Microsoft.Graph.Entity
        {
            return this.Store.List(this.UserEmailID, Collection, null, null, null)
                .Select(Stored => this.ToFolder(Stored, Stored.Get<TFolder>(), FolderType)).ToList();
        }

        /// <summary>
        /// The stored item with the ID; a ProviderException with NotFound when there is none.
        /// </summary>
        protected TenantItem ReadStored(string Collection, string ID, ErrorCode NotFound)
        {
            TenantItem Stored = this.Store.Read(this.UserEmailID, Collection, ID);
            if (Stored == null)
            {
                throw new ProviderException("Microsoft 365 item not found: " + ID, new Error(NotFound));
            }
            return Stored;
        }

        /// <summary>
        /// Stores a new item under ParentID ("ROOT" when null) and returns its ID.
        /// </summary>
        protected string WriteStored(string Collection, string ParentID, DateTime Date, object Item, string ID)
        {
            TenantItem Stored = TenantItem.Of(ParentID ?? Root, Date, Item);
            Stored.Id = ID;
            return this.Store.Write(this.UserEmailID, Collection, Stored);
        }

        /// <summary>
        /// Stores the folder named Name under ParentID ("ROOT" when null), or reuses the folder of
        /// that name already there; the Graph folder object must carry Name already.
        /// </summary>
        protected FolderItem WriteFolder(string Collection, string ParentID, string Name, Microsoft.Graph.Entity Folder, FolderType FolderType)
        {
            return Call(() =>
            {
                lock (FolderLock)
                {
                    TenantItem Stored = this.Store.List(this.UserEmailID, Collection, ParentID ?? Root, null, null)
                        .FirstOrDefault(F => string.Equals(FolderName(F), Name, StringComparison.OrdinalIgnoreCase));
                    if (Stored == null)
                    {
                        Folder.Id = NewID();
                        Stored = TenantItem.Of(ParentID ?? Root, DateTime.UtcNow, Folder);
                        Stored.Id = Folder.Id;
                        this.Store.Write(this.UserEmailID, Collection, Stored);
                    }
                    Folder.Id = Stored.Id;
                    return this.ToFolder(Stored, Folder, FolderType);
                }
            }, ErrorCode.DestinationWriteFailed);
        }

        private FolderItem ToFolder(TenantItem Stored, Microsoft.Graph.Entity Folder, FolderType FolderType)
        {
            Folder.Id = Stored.Id;
            return new FolderItem(this.UserEmailID, Folder)
            {
                ItemID = Stored.Id,
                ParentItemID = Stored.ParentId ?? Root,
                ItemName = FolderName(Stored),
                ItemDateTime = Stored.Date,
                ItemCreatedDateTime = Stored.Date,
                FolderType = FolderType,
                IsMakedForMigration = true
            };
        }

        /// <summary>
        /// A Graph folder's name: DisplayName (mail and contact folders) or Name (drive items,
        /// calendars, calendar groups).
        /// </summary>
        private static string FolderName(TenantItem Stored)
        {
            return (string)(Stored.Item?["DisplayName"] ?? Stored.Item?["Name"]);
        }

        /// <summary>
        /// Runs a tenant call; any failure other than a ProviderException becomes one with Code.
        /// </summary>
        protected static TResult Call<TResult>(Func<TResult> Action, ErrorCode Code = ErrorCode.ProviderReadItemFailed)
        {
            return ProviderException.Wrap(Action, Code, "");
        }
    }
}
