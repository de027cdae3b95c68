using Microsoft.Exchange.WebServices.Data;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.MicrosoftExchange
{
    /// <summary>
    /// EWS Appointments with their file attachments loaded (collection "Appointments") in
    /// calendar folders (collection "CalendarFolders").
    /// </summary>
    public class CalendarProvider : ExchangeProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        /// <summary>
        /// Reads the collections named above.
        /// </summary>
        public CalendarProvider() : base("Appointments", "CalendarFolders", FolderType.Calendar)
        {
        }

        /// <summary>
        /// The attachments travel inside the Appointment, where ExchangeToO365 takes them from;
        /// the item's own Attachments list stays empty and HasAttachments false, so the handler
        /// does not upload them a second time.
        /// </summary>
        protected override CalendarItem ToItem(TenantItem Stored)
        {
            Appointment Appointment = Stored.Get<Appointment>();
            return new CalendarItem(this.UserEmailID, Appointment)
            {
                ItemName = Appointment.Subject,
                TimeZone = Appointment.StartTimeZone?.Id,
                SizeEstimate = Stored.Item.ToString().Length
            };
        }
    }
}
