using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Google.Apis.Calendar.v3.Data;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.Google
{
    /// <summary>
    /// Google Calendar: the calendar list (collection "Calendars"; the primary calendar, whose ID
    /// is the user's address, exists even when not stored) and the events (collection "Events",
    /// under their calendar, dated by their start), whose attachments are Drive files.
    /// </summary>
    public class CalendarProvider : GoogleProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        private const string Calendars = "Calendars";
        private const string Events = "Events";

        public override CalendarItem Read(ProviderSelect ProviderSelect)
        {
            return ToItem(ReadStored(Events, ProviderSelect.ID, ErrorCode.ProviderReadItemFailed));
        }

        /// <summary>
        /// The events starting From to To; in the calendar ParentID when it is given.
        /// </summary>
        public override IPageIterator<CalendarItem> Read(ProviderQuery ProviderQuery)
        {
            return PageIterator<CalendarItem>.Of(() => List(Events, ProviderQuery.From, ProviderQuery.To)
                .Where(Stored => ProviderQuery.ParentID == null || Stored.ParentId == ProviderQuery.ParentID).Select(ToItem), ProviderQuery.PageSize);
        }

        /// <summary>
        /// Stores the event in the calendar ParentItemID (the primary one when none is given); its
        /// attachments are the item's, which name Drive files of this user.
        /// </summary>
        public override CalendarItem Write(CalendarItem CalendarItem)
        {
            Event Event = (Event)CalendarItem.Item;
            Event.Id = NewID();
            Event.Attachments = CalendarItem.Attachments.Select(Document => new EventAttachment { FileId = Document.ItemID, FileUrl = Document.WebViewLink, MimeType = Document.MimeType, Title = Document.ItemName }).ToList();
            Event.Created = Event.Created ?? DateTime.Now;
            Event.Updated = DateTime.Now;
            DateTime Start = Event.Start?.DateTime ?? (Event.Start?.Date != null ? DateTime.Parse(Event.Start.Date, CultureInfo.InvariantCulture) : Event.Created.Value);
            return ToItem(Save(Events, Event.Id, CalendarItem.ParentItemID ?? this.UserEmailID, Start, Event));
        }

        /// <summary>
        /// The calendars, the primary one first.
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return PageIterator<FolderItem>.Of(() => AllCalendars().Select(ToFolder), ProviderQuery.PageSize);
        }

        /// <summary>
        /// A primary calendar is the user's own; any other is created under a new ID.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem FolderItem)
        {
            CalendarListEntry Entry = (CalendarListEntry)FolderItem.Item;
            if (Entry.Primary == true)
            {
                return ToFolder(AllCalendars()[0]);
            }
            Entry.Id = NewID() + "@group.calendar.google.com";
            Save(Calendars, Entry.Id, null, DateTime.Now, Entry);
            return ToFolder(Entry);
        }

        private List<CalendarListEntry> AllCalendars()
        {
            List<CalendarListEntry> Entries = List(Calendars, null, null).Select(Stored => Stored.Get<CalendarListEntry>())
                .OrderBy(Entry => !string.Equals(Entry.Id, this.UserEmailID, StringComparison.OrdinalIgnoreCase)).ToList();
            if (Entries.Count == 0 || !string.Equals(Entries[0].Id, this.UserEmailID, StringComparison.OrdinalIgnoreCase))
            {
                Entries.Insert(0, new CalendarListEntry { Id = this.UserEmailID, Summary = this.UserEmailID });
            }
            Entries[0].Primary = true;
            return Entries;
        }

        private FolderItem ToFolder(CalendarListEntry Entry)
        {
            return new FolderItem(this.UserEmailID, Entry)
            {
                ItemID = Entry.Id,
                ItemName = Entry.Summary,
                FolderType = FolderType.Calendar
            };
        }

        /// <summary>
        /// The event as listed, with its time zone; its attachments are Drive files to be read
        /// in full.
        /// </summary>
        private CalendarItem ToItem(TenantItem Stored)
        {
            Event Event = Stored.Get<Event>();
            List<DocumentItem> Attachments = (Event.Attachments ?? new List<EventAttachment>())
                .Select(Attachment => new DocumentItem(this.UserEmailID, Attachment) { ItemID = Attachment.FileId, ItemName = Attachment.Title, MimeType = Attachment.MimeType, WebViewLink = Attachment.FileUrl, IsPartialData = true }).ToList();
            return new CalendarItem(this.UserEmailID, Event)
            {
                ItemID = Event.Id,
                ItemName = Event.Summary,
                ParentItemID = Stored.ParentId,
                ItemDateTime = Stored.Date,
                SizeEstimate = Stored.Item.ToString(Formatting.None).Length,
                TimeZone = Event.Start?.TimeZone,
                HasAttachments = Attachments.Count > 0,
                Attachments = Attachments
            };
        }
    }
}
