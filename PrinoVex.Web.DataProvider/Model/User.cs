using System;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model.User
{
    /// <summary>
    /// One slice of a category for a user job: a date range, or one folder (FolderID, 0 when none).
    /// </summary>
    public class CategoryJob
    {
        public long ID { get; set; }
        public long UserJobID { get; set; }
        public CategoryType CategoryType { get; set; }
        public string Name { get; set; }
        public long FolderID { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public MigrationStatus Status { get; set; }
        /// <summary>
        /// Set on folder and retry jobs, which are left out of the job list.
        /// </summary>
        public bool ExcludeFromJob { get; set; }
        public DateTime? ProcessStartedOn { get; set; }
        public DateTime? ProcessCompletedOn { get; set; }
        public DateTime? ProcessLastOn { get; set; }
        public int RunCount { get; set; }
        public long ProcessedCount { get; set; }
        public long TotalItemsProcessedSize { get; set; }
        public int BatchsCreatedCount { get; set; }
        public int BatchsCompletedCount { get; set; }
        /// <summary>
        /// Stored with its ErrorCode only; the exception is not kept.
        /// </summary>
        public Error Error { get; set; }
    }

    /// <summary>
    /// The record of one migrated item: where it came from, where it went and how it ended.
    /// </summary>
    public class ProcessedItem
    {
        public long ID { get; set; }
        public string SourceID { get; set; }
        public string SourceParentID { get; set; }
        public string SourceName { get; set; }
        public string DestinationID { get; set; }
        public string DestinationParentID { get; set; }
        /// <summary>
        /// Null when the item kept its source name.
        /// </summary>
        public string DestinationName { get; set; }
        public string DestinationPath { get; set; }
        public CategoryType CategoryType { get; set; }
        public MigrationStatus Status { get; set; }
        public DateTime ItemDateTime { get; set; }
        public DateTime CompletedOn { get; set; }
        public long Size { get; set; }
        public decimal PercentCompleted { get; set; }
        public int RunCount { get; set; }
        public long UserJobID { get; set; }
        public long CategoryJobID { get; set; }
        public bool IsReadError { get; set; }
        /// <summary>
        /// Stored with its ErrorCode only; the exception is not kept.
        /// </summary>
        public Error Error { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Extra data of the item, e.g. the time zone of a calendar item.
        /// </summary>
        public string ContextData { get; set; }
    }

    /// <summary>
    /// The record of one migrated folder; a processed item with a path and a migration mark
    /// (the handler names its destination through the processed-item helpers).
    /// </summary>
    public class Folder : ProcessedItem
    {
        public string SourcePath { get; set; }
        public bool IsMakedForMigration { get; set; }
    }

    /// <summary>
    /// A source mail thread and the destination thread it became.
    /// </summary>
    public class Thread
    {
        public long ID { get; set; }
        public string SourceThreadID { get; set; }
        public string DestinationThreadID { get; set; }
    }
}
