/*
 * Holds migration tuning values meant to be read from JSON: top-level user concurrency and paging
 * counts, the order in which categories run, and one options block for each of email, documents,
 * contacts and calendars. Setters are private, so values come only from the initializers or from
 * Json.NET, which the JsonProperty attributes let write through private setters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace PrinoVex.Web.MigrationHandler
{
   public class ModuleMigrationSettings
    {
        [JsonProperty]
        public int ConcurrentUsers { get; private set; } = 1;
		
        [JsonProperty]
        public int UserListPageSize { get; private set; } = 100;
        [JsonProperty]
        public int UpdatedJobAfter { get; private set; } = 100;
        /// <summary>
        /// The default names match the four option properties below, and run email first and
        /// calendar last.
        /// </summary>
        [JsonProperty]

        public string[] CategoryOrder { get; private set; } = new string[] { "Email", "Document", "Contact", "Calendar" };
        [JsonProperty]
        public ModuleMigrationOptions Email { get; private set; } = new ModuleMigrationOptions();

        [JsonProperty]
        public ModuleMigrationOptions Document { get; private set; } = new ModuleMigrationOptions();

        [JsonProperty]
        public ModuleMigrationOptions Contact { get; private set; } = new ModuleMigrationOptions();

        [JsonProperty]
        public ModuleMigrationOptions Calendar { get; private set; } = new ModuleMigrationOptions();
    }
    public class ModuleMigrationOptions
    {

        [JsonProperty]
        public bool IsApplicable { get; private set; } = true;

        /// <summary>
        /// With no initializer, this keeps the enum's zero value unless JSON sets it.
        /// </summary>
        [JsonProperty]
        public JobSplitType SplitType { get; private set; }

        [JsonProperty]
        public int ConcurrentJobs { get; private set; } = 1;

        [JsonProperty]
        public int SplitByDays { get; private set; } = 30;

        [JsonProperty]
        public int ListPageSize { get; private set; } = 100;

        /// <summary>
        /// This date is built with Kind Unspecified.
        /// </summary>
        [JsonProperty]
        public DateTime MinSupportedStartDate { get; private set; } = new DateTime(1990, 1, 1);

        [JsonProperty]
        public bool CreateRootFolder { get; private set; } = false;

        [JsonProperty]
        public bool RequiredUniqueName { get; private set; } = false;

        /// <summary>
        /// This is 1024 × 1024 × 10, which gives 10,485,760.
        /// </summary>
        [JsonProperty]
        public int ChunkSize { get; private set; } = (1024 * 1024) * 10;
        [JsonProperty]
        public bool MigratePermissions { get; private set; } = true;

        [JsonProperty]
        public int MaxPathLength { get; private set; } = 1000;
        [JsonProperty]
        public int MaxFileNameLength { get; private set; } = 1000;
        [JsonProperty]
        public int MaxFolderNameLength { get; private set; } = 1000;
    }

}
