using System.IO;
using PrinoVex.Web.Common;
using PrinoVex.Web.FileSystem.Documents.ICalendar;
using PrinoVex.Web.FileSystem.Documents.VCards;

namespace PrinoVex.Web.FileSystem
{
    /// <summary>
    /// Writes each message as &lt;ItemName&gt;.eml holding its MIME text (the item's Item).
    /// </summary>
    public class EmailProvider : FileSystemProvider<EmailItem>, IEmailProvider<EmailItem>
    {
        public EmailProvider() : base("Email")
        {
        }

        public override EmailItem Write(EmailItem Item)
        {
            return this.Locked(() =>
            {
                string ItemID = this.WriteFile(Item.ParentItemID, Item.ItemName + ".eml", (string)Item.Item);
                return new EmailItem(this.UserEmailID, null) { ItemID = ItemID, ParentItemID = Item.ParentItemID, ItemName = Path.GetFileName(ItemID), ThreadID = Item.ThreadID };
            });
        }
    }

    /// <summary>
    /// Writes each document as a file named ItemName: Write creates it empty, WriteChunk appends
    /// the content.
    /// </summary>
    public class DocumentProvider : FileSystemProvider<DocumentItem>, IDocumentProvider<DocumentItem>
    {
        public DocumentProvider() : base("Document")
        {
        }

        public override DocumentItem Write(DocumentItem Item)
        {
            return this.Locked(() =>
            {
                string ItemID = this.WriteFile(Item.ParentItemID, Item.ItemName, "");
                return new DocumentItem(this.UserEmailID, null) { ItemID = ItemID, ParentItemID = Item.ParentItemID, ItemName = Path.GetFileName(ItemID), MimeType = Item.MimeType };
            });
        }

        /// <summary>
        /// The file written with that ID, its content in FileData.
        /// </summary>
        public override DocumentItem Read(ProviderSelect ProviderSelect)
        {
            string FilePath = this.ItemPath(ProviderSelect.ID);
            DocumentItem Item = this.ReadFile(FilePath);
            Item.FileData = File.ReadAllBytes(FilePath);
            return Item;
        }

        /// <summary>
        /// Appends the chunk's bytes to the file written by Write; chunks come one at a time.
        /// </summary>
        public override bool WriteChunk(DocumentItem Item, ref ChunkData ChunkData)
        {
            try
            {
                using (FileStream Stream = new FileStream(this.ItemPath(Item.ItemID), FileMode.Append, FileAccess.Write))
                {
                    Stream.Write(ChunkData.FileData ?? new byte[0]);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                throw new ProviderException("File system write failed", new Error(ErrorCode.DestinationWriteFailed, ex));
            }
        }
    }

    /// <summary>
    /// Keeps one &lt;ItemName&gt;.ics per calendar (the converters name the calendar) in the
    /// directory of the calendar folder, adding each event to it.
    /// </summary>
    public class CalendarProvider : FileSystemProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        private const string CalendarEnd = "END:VCALENDAR";

        public CalendarProvider() : base("Calendar")
        {
        }

        public override CalendarItem Write(CalendarItem Item)
        {
            return this.Locked(() =>
            {
                CalendarEvent Event = (CalendarEvent)Item.Item;
                string Folder = this.Resolve(Item.ParentItemID);
                string FileName = (Folder == "" ? "" : Folder + "/") + Item.ItemName.Replace('\\', '/') + ".ics";
                string FilePath = this.FullPath(FileName);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                string Text = File.Exists(FilePath) ? File.ReadAllText(FilePath) : CalendarEvent.ToCalendar(new string[0]);
                File.WriteAllText(FilePath, Text.Insert(Text.LastIndexOf(CalendarEnd), Event.ToString()));
                return new CalendarItem(this.UserEmailID, null) { ItemID = "Calendar/" + FileName + "#" + (Event.UID ?? Item.ItemID), ParentItemID = Item.ParentItemID, ItemName = Path.GetFileName(FilePath) };
            });
        }
    }

    /// <summary>
    /// Writes each contact as &lt;ItemName&gt;.vcf from its VCard, with its photo.
    /// </summary>
    public class ContactProvider : FileSystemProvider<ContactItem>, IContactProvider<ContactItem>
    {
        public ContactProvider() : base("Contact")
        {
        }

        public override ContactItem Write(ContactItem Item)
        {
            return this.Locked(() =>
            {
                ((VCard)Item.Item).Photo = Item.Photobytes;
                string ItemID = this.WriteFile(Item.ParentItemID, Item.ItemName + ".vcf", Item.Item.ToString());
                return new ContactItem(this.UserEmailID, null) { ItemID = ItemID, ParentItemID = Item.ParentItemID, ItemName = Path.GetFileName(ItemID) };
            });
        }
    }
}
