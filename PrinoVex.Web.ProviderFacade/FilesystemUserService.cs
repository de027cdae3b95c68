using PrinoVex.Web.Common;
using PrinoVex.Web.FileSystem;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// Filesystem User Service
    /// </summary>
    public class FilesystemUserService : UserServices<EmailProvider, DocumentProvider,
        CalendarProvider, ContactProvider>
    {
        /// <summary>
        /// public constructor
        /// </summary>
        public FilesystemUserService()
        {
        }
    }
}
