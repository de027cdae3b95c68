using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// A facade whose users are listed by the service's directory (the tenant named by the
    /// authenticator's folder).
    /// </summary>
    public abstract class TenantFacade<TUserService> : ProviderFacade<TUserService> where TUserService : IUserServices, new()
    {
        public override IPageIterator<UserItem> ReadUsers(ProviderQuery ProviderQuery)
        {
            TenantStore Store = new TenantStore(this.Authenticator.Folder);
            return PageIterator<UserItem>.Of(() => Store.ReadUsers().Select(U => new UserItem(U.Email, U) { FirstName = U.FirstName, LastName = U.LastName }), ProviderQuery.PageSize);
        }
    }

    public class GoogleFacade : TenantFacade<GoogleUserService>
    {
    }

    public class MicrosoftFacade : TenantFacade<MicrosoftUserService>
    {
    }

    public class MicrosoftExchangeFacade : TenantFacade<MicrosoftExchangeUserService>
    {
    }

    public class LotusNotesFacade : TenantFacade<LotusNotesUserService>
    {
    }

    /// <summary>
    /// The users of a file system destination are the folders under its folder.
    /// </summary>
    public class FileSystemFacade : ProviderFacade<FilesystemUserService>
    {
        public override IPageIterator<UserItem> ReadUsers(ProviderQuery ProviderQuery)
        {
            DirectoryInfo Folder = new DirectoryInfo(this.Authenticator.Folder);
            List<UserItem> Users = !Folder.Exists ? new List<UserItem>()
                : Folder.GetDirectories().OrderBy(D => D.Name).Select(D => new UserItem(D.Name, D)).ToList();
            return PageIterator<UserItem>.Of(() => Users, ProviderQuery.PageSize);
        }
    }

    /// <summary>
    /// The users of an IMAP server are those its authenticator names.
    /// </summary>
    public class ImapFacade : ProviderFacade<ImapUserService>
    {
        public override IPageIterator<UserItem> ReadUsers(ProviderQuery ProviderQuery)
        {
            return PageIterator<UserItem>.Of(() => (this.Authenticator.UserEmailIDs ?? new string[0]).Select(U => new UserItem(U, U)), ProviderQuery.PageSize);
        }
    }
}
