using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Graph;
using PrinoVex.Web.Common;
using Tenant;

namespace PrinoVex.Web.SysMicrosoft
{
    /// <summary>
    /// The calendars of a Microsoft 365 user: Graph CalendarGroups (collection "CalendarGroups",
    /// under "ROOT") holding Calendars (collection "Calendars", under their group or "ROOT"),
    /// holding Events (collection "Events", dated by their last change, "ROOT" being the default
    /// calendar) with their FileAttachments (collection "EventAttachments", under their event).
    /// </summary>
    public class CalendarProvider : MicrosoftProvider<CalendarItem>, ICalendarProvider<CalendarItem>
    {
        private const string Events = "Events";
        private const string EventAttachments = "EventAttachments";
        private const string CalendarGroups = "CalendarGroups";
        private const string Calendars = "Calendars";

        /// <summary>
        /// One event with its attachments, as DocumentItems carrying the Graph FileAttachment.
        /// </summary>
        public override CalendarItem Read(ProviderSelect ProviderSelect)
        {
            return Call(() =>
            {
                CalendarItem Calendar = this.ToItem(this.ReadStored(Events, ProviderSelect.ID, ErrorCode.ProviderReadItemFailed));
                Calendar.Attachments = this.Store.List(this.UserEmailID, EventAttachments, Calendar.ItemID, null, null)
                    .Select(Stored => this.ToAttachment(Stored, Calendar.ItemID)).ToList();
                Calendar.HasAttachments = Calendar.Attachments.Count > 0;
                return Calendar;
            });
        }

        /// <summary>
        /// The events without their attachments; ParentItemID is the calendar's ID and TimeZone
        /// the event's original start time zone.
        /// </summary>
        public override IPageIterator<CalendarItem> Read(ProviderQuery ProviderQuery)
        {
            return this.Page(Events, ProviderQuery, this.ToItem);
        }

        /// <summary>
        /// Stores the event in the calendar ParentItemID and each of its attachments (DocumentItems
        /// carrying a Graph FileAttachment) beside it.
        /// </summary>
        public override CalendarItem Write(CalendarItem CalendarItem)
        {
            return Call(() =>
            {
                Event Event = (Event)CalendarItem.Item;
                List<FileAttachment> Attachments = (CalendarItem.Attachments ?? new List<DocumentItem>()).Select(A => A.Item).OfType<FileAttachment>().ToList();
                Event.Id = NewID();
                Event.Attachments = null;
                Event.HasAttachments = Attachments.Count > 0;
                DateTime Date = Stamp(CalendarItem.ItemDateTime);
                this.WriteStored(Events, CalendarItem.ParentItemID, Date, Event, Event.Id);
                foreach (FileAttachment Attachment in Attachments)
                {
                    Attachment.Id = NewID();
                    Attachment.Size = Attachment.ContentBytes?.Length ?? 0;
                    this.WriteStored(EventAttachments, Event.Id, Date, Attachment, Attachment.Id);
                }
                return new CalendarItem(this.UserEmailID, Event)
                {
                    ItemID = Event.Id,
                    ParentItemID = CalendarItem.ParentItemID ?? Root,
                    ItemName = Event.Subject ?? CalendarItem.ItemName,
                    ItemDateTime = Date,
                    HasAttachments = Event.HasAttachments.Value
                };
            }, ErrorCode.DestinationWriteFailed);
        }

        /// <summary>
        /// The calendar groups (FolderType Calendar), then their calendars (FolderType
        /// SubCalendarFolder).
        /// </summary>
        public override IPageIterator<FolderItem> ReadFolders(ProviderQuery ProviderQuery)
        {
            return this.PageFolders(ProviderQuery, () => this.ListFolders<CalendarGroup>(CalendarGroups, FolderType.Calendar)
                .Concat(this.ListFolders<Calendar>(Calendars, FolderType.SubCalendarFolder)).ToList());
        }

        /// <summary>
        /// A calendar group or a calendar (by the Graph object the folder carries) named ItemName
        /// under ParentItemID; one of that name already there is reused.
        /// </summary>
        public override FolderItem WriteFolder(FolderItem FolderItem)
        {
            if (FolderItem.Item is CalendarGroup Group)
            {
                Group.Name = FolderItem.ItemName ?? Group.Name;
                return this.WriteFolder(CalendarGroups, FolderItem.ParentItemID, Group.Name, Group, FolderItem.FolderType);
            }
            Calendar Calendar = FolderItem.Item as Calendar ?? new Calendar();
            Calendar.Name = FolderItem.ItemName ?? Calendar.Name;
            return this.WriteFolder(Calendars, FolderItem.ParentItemID, Calendar.Name, Calendar, FolderItem.FolderType);
        }

        private CalendarItem ToItem(TenantItem Stored)
        {
            Event Event = Stored.Get<Event>();
            Event.Id = Stored.Id;
            return new CalendarItem(this.UserEmailID, Event)
            {
                ItemID = Stored.Id,
                ParentItemID = Stored.ParentId ?? Root,
                ItemName = Event.Subject,
                ItemDateTime = Stored.Date,
                SizeEstimate = Stored.Item.ToString().Length,
                TimeZone = Event.OriginalStartTimeZone,
                HasAttachments = Event.HasAttachments == true
            };
        }

        private DocumentItem ToAttachment(TenantItem Stored, string EventID)
        {
            FileAttachment Attachment = Stored.Get<FileAttachment>();
            Attachment.Id = Stored.Id;
            return new DocumentItem(this.UserEmailID, Attachment)
            {
                ItemID = Stored.Id,
                ParentItemID = EventID,
                ItemName = Attachment.Name,
                FileData = Attachment.ContentBytes,
                MimeType = Attachment.ContentType,
                SizeEstimate = Attachment.ContentBytes?.Length ?? 0,
                ItemDateTime = Stored.Date,
                IsAttachment = true
            };
        }
    }
}
