/*
 * Specializes UserServices with the provider classes imported from PrinoVex.Web.IMAP, adding
 * nothing.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.IMAP;

namespace PrinoVex.Web.ProviderFacade
{
    public class ImapUserService : UserServices<EmailProvider, DocumentProvider, CalendarProvider, ContactProvider>
    {
        public ImapUserService()
        {
        }
    }
}
