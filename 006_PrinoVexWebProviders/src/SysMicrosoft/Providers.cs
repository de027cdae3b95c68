using PrinoVex.Web.Common;

namespace PrinoVex.Web.SysMicrosoft
{
    public class EmailProvider : ProviderBase<EmailItem>, IEmailProvider<EmailItem>
    {
    }

    public class DocumentProvider : ProviderBase<DocumentItem>, IDocumentProvider<DocumentItem>
    {
    }

    public class CalendarProvider : ProviderBase<CalendarItem>, ICalendarProvider<CalendarItem>
    {
    }

    public class ContactProvider : ProviderBase<ContactItem>, IContactProvider<ContactItem>
    {
    }
}
