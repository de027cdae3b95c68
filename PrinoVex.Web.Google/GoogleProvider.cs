using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// What the four Google providers share: the user's collections in the tenant named by the
    /// authenticator's folder, and listings given in pages of ProviderQuery.PageSize.
    /// </summary>
    public abstract class GoogleProvider<T> : ProviderBase<T>
    {
        /// <summary>
        /// Serialises the look-up and creation of folders, so two writers cannot create the same one.
        /// </summary>
        protected static readonly object FolderLock = new object();

        protected TenantStore Store { get; private set; }

        public override void Initialize(string UserEmailID, IAuthenticator Authenticator)
        {
            base.Initialize(UserEmailID, Authenticator);
            this.Store = new TenantStore(Authenticator.Folder);
        }

        /// <summary>
        /// Every item of the collection dated From to To (inclusive), oldest first.
        /// </summary>
        protected List<TenantItem> List(string Collection, DateTime? From, DateTime? To)
        {
            return this.Store.List(this.UserEmailID, Collection, null, From, To);
        }

        /// <summary>
        /// The item with the ID; a ProviderException with the code when there is none.
        /// </summary>
        protected TenantItem ReadStored(string Collection, string ID, ErrorCode ErrorCode)
        {
            TenantItem Item = ID == null ? null : this.Store.Read(this.UserEmailID, Collection, ID);
            if (Item == null)
            {
                throw new ProviderException(Collection + " has no item " + ID, new Error(ErrorCode));
            }
            return Item;
        }

        /// <summary>
        /// Stores the object under the ID, its parent and its date, and gives back what was
        /// stored; a failure of the tenant is a ProviderException.
        /// </summary>
        protected TenantItem Save(string Collection, string ID, string ParentID, DateTime Date, object Item)
        {
            TenantItem Stored = TenantItem.Of(ParentID, Date, Item);
            Stored.Id = ID;
            try
            {
                this.Store.Write(this.UserEmailID, Collection, Stored);
            }
            catch (IOException ex)
            {
                throw new ProviderException("Writing to " + Collection + " failed", new Error(ErrorCode.DestinationWriteFailed, ex));
            }
            return Stored;
        }

        protected static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
