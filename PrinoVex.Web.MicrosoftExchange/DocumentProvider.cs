using PrinoVex.Web.Common;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// Exchange has no documents here: listings give one empty page.
    /// </summary>
    public class DocumentProvider : ProviderBase<DocumentItem>, IDocumentProvider<DocumentItem>
    {
    }
}
