using System;

namespace PrinoVex.Web.DataProvider.Model.Migration
{
    /// <summary>
    /// A migration profile: the source domain, the start date and the chosen options per category.
    /// </summary>
    public class Profile
    {
        public long ID { get; set; }
        public string SourceDomainName { get; set; }
        public DateTime From { get; set; }
        public ProfileMigrationOptions MigrationOptions { get; set; } = new ProfileMigrationOptions();
    }

    /// <summary>
    /// The profile's options, one per category.
    /// </summary>
    public class ProfileMigrationOptions
    {
        public MigrationCategoryOption Email { get; set; } = new MigrationCategoryOption();
        public MigrationCategoryOption Contact { get; set; } = new MigrationCategoryOption();
        public MigrationCategoryOption Calendar { get; set; } = new MigrationCategoryOption();
        public MigrationCategoryOption Document { get; set; } = new MigrationCategoryOption();
    }

    /// <summary>
    /// Whether a category is migrated, and the date range when a filter applies.
    /// </summary>
    public class MigrationCategoryOption
    {
        public bool MarkedForMigration { get; set; }
        public bool ApplyDateFilter { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// One run of a profile over its users.
    /// </summary>
    public class ProfileJob
    {
        public int ID { get; set; }
        public int ProfileID { get; set; }
        public MigrationStatus Status { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    /// <summary>
    /// A source user, its destination address and its migration state.
    /// </summary>
    public class User
    {
        public long ID { get; set; }
        public string SourceEmailID { get; set; }
        public string DestinationEmailID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool MarkedForMigrate { get; set; }
        public bool MarkedAsImportant { get; set; }
        public MigrationStatus OverallStatus { get; set; }
        public MigrationStatus EmailStatus { get; set; }
        public MigrationStatus DocumentStatus { get; set; }
        public MigrationStatus CalendarStatus { get; set; }
        public MigrationStatus ContactStatus { get; set; }
        public ActivationStatus ActivationState { get; set; }
        public string ActivationID { get; set; }
        /// <summary>
        /// Null until the first summary is rolled up.
        /// </summary>
        public MigrationSummary Summary { get; set; }
    }

    /// <summary>
    /// One user's part of a profile job.
    /// </summary>
    public class UserJob
    {
        public long ID { get; set; }
        public long UserID { get; set; }
        public int ProfileJobID { get; set; }
        public string EmailID { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public MigrationStatus OverallStatus { get; set; }
        public MigrationType JobType { get; set; }
        public DateTime? ProcessStartedOn { get; set; }
        public DateTime? ProcessCompletedOn { get; set; }
        public MigrationStatus EmailStatus { get; set; }
        public MigrationStatus DocumentStatus { get; set; }
        public MigrationStatus CalendarStatus { get; set; }
        public MigrationStatus ContactStatus { get; set; }
        /// <summary>
        /// Never null: the handler passes its fields by ref without a check.
        /// </summary>
        public MigrationSummary Summary { get; set; } = new MigrationSummary();
    }

    /// <summary>
    /// A source group and the destination group it maps to.
    /// </summary>
    public class Group
    {
        public long ID { get; set; }
        public string SourceGroupID { get; set; }
        public string DestinationGroupID { get; set; }
    }

    /// <summary>
    /// Summaries per category; fields, because the handler passes them by ref.
    /// </summary>
    public class MigrationSummary
    {
        public CategorySummary Email;
        public CategorySummary Contact;
        public CategorySummary Calendar;
        public CategorySummary Document;
    }

    /// <summary>
    /// Counts, sizes and dates of one category.
    /// </summary>
    public class CategorySummary
    {
        public CategoryType CategoryType { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public DateTime ProcessStartedOn { get; set; }
        public DateTime ProcessCompletedOn { get; set; }
        public long ReadCount { get; set; }
        public long FailedCount { get; set; }
        public long ProcessedCount { get; set; }
        public long TotalItemsProcessedSize { get; set; }
    }
}
