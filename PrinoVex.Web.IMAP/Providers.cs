using PrinoVex.Web.Common;

namespace PrinoVex.Web.IMAP
{
    /// <summary>
    /// IMAP has no documents: ProviderBase's empty listings.
    /// </summary>
    public class DocumentProvider : ProviderBase<DocumentItem>, IDocumentProvider<DocumentItem>
    {
    }

    /// <summary>
    /// IMAP has no calendars: ProviderBase's empty listings.
    /// </summary>
    public class CalendarProvider : ProviderBase<CalendarItem>, ICalendarProvider<CalendarItem>
    {
    }

    /// <summary>
    /// IMAP has no contacts: ProviderBase's empty listings.
    /// </summary>
    public class ContactProvider : ProviderBase<ContactItem>, IContactProvider<ContactItem>
    {
    }
}
