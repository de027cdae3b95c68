/*
 * Specializes UserServices with the four provider classes imported from PrinoVex.Web.Google,
 * adding no behavior.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.Google;

namespace PrinoVex.Web.ProviderFacade
{
    public class GoogleUserService : UserServices<EmailProvider, DocumentProvider, CalendarProvider, ContactProvider>
    {
        public GoogleUserService()
        {
        }
    }
}
