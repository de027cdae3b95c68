using PrinoVex.Web.Common;
using PrinoVex.Web.LotusNotes;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// Lotus Notes User Service provider
    /// </summary>
    public class LotusNotesUserService : UserServices<EmailProvider, DocumentProvider, CalendarProvider, ContactProvider>
    {
        /// <summary>
        /// public constructor
        /// </summary>
        public LotusNotesUserService()
        {
        }
    }
}
