using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// Reads one kind of Exchange item and its folders from the tenant stand-in (an Exchange
    /// server can't be had here): items in one collection under their folder's ID, folders in
    /// another as an EWS Folder's name ({"DisplayName": ...}), top folders under "ROOT". Exchange
    /// is a source only, so writes stay unsupported.
    /// </summary>
    public abstract class ExchangeProvider<T> : ProviderBase<T> where T : ProviderItem
    {
        private const string Root = "ROOT";

        private readonly string Collection;
        private readonly string FolderCollection;
        private readonly FolderType FolderType;

        protected ExchangeProvider(string Collection, string FolderCollection, FolderType FolderType)
        {
            this.Collection = Collection;
            this.FolderCollection = FolderCollection;
            this.FolderType = FolderType;
        }

        /// <summary>
        /// The item for a stored EWS object, with ItemID, ParentItemID and ItemDateTime set.
        /// </summary>
        protected abstract T ToItem(TenantItem Stored);

        /// <summary>
        /// One item by its ID; ProviderReadItemFailed when there is none.
        /// </summary>
        public override T Read(ProviderSelect ProviderSelect)
        {
            return Call(() =>
            {
                TenantItem Stored = this.Store().Read(this.UserEmailID, this.Collection, ProviderSelect.ID);
                if (Stored == null)
                {
                    throw new ProviderException("Exchange item not found: " + ProviderSelect.ID, new Error(ErrorCode.ProviderReadItemFailed));
                }
                return this.Item(Stored);
            });
        }

        /// <summary>
        /// The items dated From to To (inclusive), under ParentID when given, in pages of PageSize.
        /// </summary>
        public override IPageIterator<T> Read(ProviderQuery ProviderQuery)
        {
            return PageIterator<T>.Of(() => Call(() => this.Store().List(this.UserEmailID, this.Collection, ProviderQuery.ParentID,
                ProviderQuery.From, ProviderQuery.To).Select(this.Item).ToList()), ProviderQuery.PageSize);
        }

        /// <summary>
        /// All folders, parents before children, in pages of PageSize.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return PageIterator<FolderItem>.Of(() => Helper.ParentsFirst(Call(() => this.Store().List(this.UserEmailID, this.FolderCollection, null, null, null).Select(this.Folder).ToList()), Root), ProviderQuery.PageSize);
        }

        private TenantStore Store()
        {
            return new TenantStore(this.Authenticator.Folder);
        }

        private FolderItem Folder(TenantItem Stored)
        {
            return new FolderItem(this.UserEmailID)
            {
                ItemID = Stored.Id,
                ParentItemID = Stored.ParentId ?? Root,
                ItemName = (string)Stored.Item?["DisplayName"],
                ItemDateTime = Stored.Date,
                FolderType = this.FolderType,
                IsMakedForMigration = true
            };
        }

        private T Item(TenantItem Stored)
        {
            T Item = this.ToItem(Stored);
            Item.ItemID = Stored.Id;
            Item.ParentItemID = Stored.ParentId;
            Item.ItemDateTime = Stored.Date;
            return Item;
        }

        /// <summary>
        /// Runs a tenant call; any other failure becomes a ProviderException.
        /// </summary>
        private static TResult Call<TResult>(Func<TResult> Action)
        {
            return ProviderException.Wrap(Action, ErrorCode.ProviderReadItemFailed, "Exchange read failed: ");
        }
    }
}
