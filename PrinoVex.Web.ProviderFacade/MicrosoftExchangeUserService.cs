using PrinoVex.Web.Common;
using PrinoVex.Web.MicrosoftExchange;

namespace PrinoVex.Web.ProviderFacade
{
    /// <summary>
    /// MicrosoftExchangeUserService 
    /// </summary>
    public class MicrosoftExchangeUserService : UserServices<EmailProvider, DocumentProvider,
        CalendarProvider, ContactProvider>
    {
        /// <summary>
        /// public constructor
        /// </summary>
        public MicrosoftExchangeUserService()
        {
        }
    }
}
