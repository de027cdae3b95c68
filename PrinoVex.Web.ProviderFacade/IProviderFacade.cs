using PrinoVex.Web.Common;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// Interface to all the cloud services implemented in this project
    /// </summary>
    public interface IProviderFacade
    {
        /// <summary>
        /// User Email
        /// </summary>
        string UserEmailID { get; }
        /// <summary>
        /// Autheticator for the current user
        /// </summary>
        IAuthenticator Authenticator { get; }
        /// <summary>
        /// Initializes the service with the Authenticator
        /// </summary>
        /// <param name="Authenticator"></param>
        /// <returns></returns>
        IProviderFacade Initialize(IAuthenticator Authenticator);
        /// <summary>
        /// Returns a Service for the user
        /// </summary>
        /// <param name="UserEmailID"></param>
        /// <returns></returns>
        IUserServices GetUserService(string UserEmailID);

        /// <summary>
        /// Set the authenticator for the user
        /// </summary>
        /// <param name="Authenticator"></param>
        void SetUserAuthenticator(IAuthenticator Authenticator);
        /// <summary>
        /// Reads a user
        /// </summary>
        /// <param name="ProviderSelect"></param>
        /// <returns></returns>
        UserItem ReadUser(ProviderSelect ProviderSelect);
        /// <summary>
        /// Reads Users
        /// </summary>
        /// <param name="ProviderQuery"></param>
        /// <returns></returns>
        IPageIterator<UserItem> ReadUsers(ProviderQuery ProviderQuery);
        /// <summary>
        /// Get User MetaData
        /// </summary>
        /// <param name="UserItem"></param>
        /// <returns></returns>
        UserMetaData GetUserMetaData(UserItem UserItem);
    }
}
