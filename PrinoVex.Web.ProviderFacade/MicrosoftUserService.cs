/*
 * Specializes UserServices with the four provider classes imported from PrinoVex.Web.SysMicrosoft,
 * adding no behavior.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.SysMicrosoft;

namespace PrinoVex.Web.ProviderFacade
{
    public class MicrosoftUserService : UserServices<EmailProvider, DocumentProvider, CalendarProvider, ContactProvider>
    {
        public MicrosoftUserService()
        {
        }
    }
}
