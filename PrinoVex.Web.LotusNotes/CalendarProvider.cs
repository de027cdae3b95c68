/*
 * Lists and reads a user's Notes calendar documents through the shared NotesProvider listing,
 * paging and folder code, turning each stored NotesDocument into a CalendarItem with subject,
 * dates, size and start time zone. Only a single read also loads the document's attachments and
 * sets HasAttachments; listing items come from ToItem alone and carry no attachments.
 */
using Domino;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.LotusNotes
{
    /// <summary>
    /// Calendar: the folders of collection "CalendarFolders" (FolderType.Meetings) and the
    /// calendar documents of collection "Calendar".
    /// </summary>
    public class CalendarProvider : NotesProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        public CalendarProvider() : base("CalendarFolders", FolderType.Meetings, "Calendar")
        {
        }

        /// <summary>
        /// The calendar document with its attachments.
        /// </summary>
        public override CalendarItem Read(ProviderSelect ProviderSelect)
        {
            // Run wraps the whole read, so a tenant failure surfaces as a ProviderException.
            return Run(() =>
            {
                TenantItem Stored = ReadStored(ProviderSelect);
                CalendarItem Item = ToItem(Stored);
                // Attachments are listed under the stored document's ID, and each file's full
                // content is read into memory.
                Item.Attachments = ReadAttachments(Stored.Id);
                // HasAttachments follows the list just read; an item from a listing keeps its
                // default.
                Item.HasAttachments = Item.Attachments.Count > 0;
                return Item;
            });
        }

        protected override CalendarItem ToItem(TenantItem Stored)
        {
            // Text yields an empty string for a missing item, so ItemName or TimeZone may be
            // empty.
            NotesDocument Document = Stored.Get<NotesDocument>();
            return new CalendarItem(this.UserEmailID, Document)
            {
                ItemID = Stored.Id,
                ParentItemID = Stored.ParentId,
                ItemName = Text(Document, "Subject"),
                ItemDateTime = Stored.Date,
                ItemCreatedDateTime = Document.Created,
                SizeEstimate = Size(Stored),
                TimeZone = Text(Document, "StartTimeZone")
            };
        }
    }
}
