using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// What every facade shares: the authenticator, the per-user services of type TUserService
    /// and the user metadata; each service lists its own users.
    /// </summary>
    public abstract class ProviderFacade<TUserService> : IProviderFacade where TUserService : IUserServices, new()
    {
        /// <summary>
        /// The first user the authenticator names.
        /// </summary>
        public string UserEmailID => this.Authenticator?.UserEmailIDs?.FirstOrDefault();

        public IAuthenticator Authenticator { get; private set; }

        public IProviderFacade Initialize(IAuthenticator Authenticator)
        {
            this.Authenticator = Authenticator;
            return this;
        }

        public void SetUserAuthenticator(IAuthenticator Authenticator)
        {
            this.Authenticator = Authenticator;
        }

        /// <summary>
        /// A service for the user, initialised with this facade's authenticator.
        /// </summary>
        public IUserServices GetUserService(string UserEmailID)
        {
            return new TUserService().Initialize(UserEmailID, this.Authenticator);
        }

        public abstract IPageIterator<UserItem> ReadUsers(ProviderQuery ProviderQuery);

        /// <summary>
        /// Finds the user whose email is the selected ID; null when there is none.
        /// </summary>
        public UserItem ReadUser(ProviderSelect ProviderSelect)
        {
            IPageIterator<UserItem> Users = this.ReadUsers(new ProviderQuery { PageSize = 100 });
            do
            {
                UserItem User = Users.GetPageData().FirstOrDefault(U => string.Equals(U.UserEmailID, ProviderSelect.ID, StringComparison.OrdinalIgnoreCase));
                if (User != null)
                {
                    return User;
                }
            }
            while (Users.HasNextPage());
            return null;
        }

        /// <summary>
        /// Counts the user's items and their size in each category.
        /// </summary>
        public UserMetaData GetUserMetaData(UserItem UserItem)
        {
            IUserServices Service = this.GetUserService(UserItem.UserEmailID);
            ProviderQuery Query = new ProviderQuery { PageSize = 100, From = DateTime.MinValue, To = DateTime.MaxValue };
            UserMetaData MetaData = new UserMetaData();
            MetaData.EmailCount = Count(Service.ReadEmails(Query), out long EmailSize);
            MetaData.EmailSize = EmailSize;
            MetaData.DocumentCount = Count(Service.ReadDocuments(Query), out long DocumentSize);
            MetaData.DocumentSize = DocumentSize;
            MetaData.CalendarCount = Count(Service.ReadCalendars(Query), out long CalendarSize);
            MetaData.CalendarSize = CalendarSize;
            MetaData.ContactCount = Count(Service.ReadContact(Query), out long ContactSize);
            MetaData.ContactSize = ContactSize;
            return MetaData;
        }

        private static long Count<T>(IPageIterator<T> Pages, out long Size) where T : ProviderItem
        {
            long ItemCount = 0;
            Size = 0;
            do
            {
                List<T> Items = Pages.GetPageData();
                ItemCount += Items.Count;
                Size += Items.Sum(I => I.SizeEstimate);
            }
            while (Pages.HasNextPage());
            return ItemCount;
        }
    }
}
