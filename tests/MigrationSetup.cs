/*
 * Builds the migration environment the tests run in: a temporary data folder, a repository, a
 * profile with email, document, contact and calendar all marked, and a queued profile job. Tests
 * use it to create tenant folders with a user list and to build facades over them. They add users,
 * then build a Handler with its progress events collected and start it against the current job.
 * Afterwards they read back users, processed items and paged provider data. Dispose removes the
 * temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.MigrationHandler;
using PrinoVex.Web.ProviderFacade;
using Xunit;

// The data folder is a process-wide setting, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// A migration set up as the host does it: a temporary data folder, a profile with every
    /// category marked, a profile job, users, and tenant folders written by the test.
    /// </summary>
    public sealed class MigrationSetup : IDisposable
    {
        /// <summary>
        /// Per-instance temporary folder holding the data folder and every tenant folder.
        /// </summary>
        public readonly string Folder;
        public readonly IRepository Repository;
        public readonly Profile Profile;
        /// <summary>
        /// The job that Start runs; NewProfileJob replaces it.
        /// </summary>
        public ProfileJob ProfileJob { get; private set; }
        /// <summary>
        /// Progress events from Handler, added under a lock on the list itself.
        /// </summary>
        public readonly List<ProgressEventData> Events = new List<ProgressEventData>();

        static MigrationSetup()
        {
            // Runs once per process, so every setup shares one log folder.
            Environment.SetEnvironmentVariable("PRINOVEX_LOGS", Path.Combine(Path.GetTempPath(), "prinovex-test-logs"));
        }

        public MigrationSetup()
        {
            // A GUID in the folder name gives every setup its own folder.
            Folder = Path.Combine(Path.GetTempPath(), "prinovex-test-" + Guid.NewGuid().ToString("N"));
            // Set ahead of building the Repository, so each setup points the process-wide data
            // setting at its own folder.
            Environment.SetEnvironmentVariable("PRINOVEX_DATA", Path.Combine(Folder, "Data"));
            Repository = new Repository("example.com");
            // A From date of 2000 puts the 2024 test items inside the migration window.
            Profile = new Profile { SourceDomainName = "example.com", From = new DateTime(2000, 1, 1) };
            foreach (MigrationCategoryOption Option in new[] { Profile.MigrationOptions.Email, Profile.MigrationOptions.Document, Profile.MigrationOptions.Contact, Profile.MigrationOptions.Calendar })
            {
                Option.MarkedForMigration = true;
            }
            Repository.MasterMigrationRepo.ProfileRepo.Insert(Profile);
            NewProfileJob();
        }

        public ProfileJob NewProfileJob()
        {
            // Queued from the profile's From to one day after now, so items dated up to today fall
            // in range.
            ProfileJob = new ProfileJob { ProfileID = (int)Profile.ID, Status = MigrationStatus.Queued, From = Profile.From, To = DateTime.Now.AddDays(1) };
            Repository.MasterMigrationRepo.ProfileJobRepo.Insert(ProfileJob);
            return ProfileJob;
        }

        /// <summary>
        /// A tenant folder with its user list.
        /// </summary>
        public string Tenant(string Name, params string[] Emails)
        {
            string TenantFolder = Path.Combine(Folder, Name);
            Directory.CreateDirectory(TenantFolder);
            File.WriteAllText(Path.Combine(TenantFolder, "users.json"), JsonConvert.SerializeObject(Emails.Select(E => new { Email = E, FirstName = E.Split('@')[0], LastName = "Test" })));
            return TenantFolder;
        }

        public static T Facade<T>(string Location) where T : IProviderFacade, new()
        {
            // Initialize's result is cast back to T, so it must return a facade of that type.
            return (T)new T().Initialize(new Authenticator { Folder = Location });
        }

        /// <summary>
        /// A user marked for migration; Activated unless said otherwise, since the licence server
        /// is not reached here.
        /// </summary>
        public User AddUser(string Source, string Destination, ActivationStatus ActivationState = ActivationStatus.Activated)
        {
            User User = new User { SourceEmailID = Source, DestinationEmailID = Destination, MarkedForMigrate = true, ActivationState = ActivationState };
            Repository.MasterMigrationRepo.UserRepo.Insert(User);
            return User;
        }

        public Handler Handler(IProviderFacade Source, IProviderFacade Destination)
        {
            Handler Handler = new Handler(Profile.ID, Source, Destination, Repository);
            // Subscribed before Initialize so events raised during Initialize are kept too.
            Handler.OnProgressUpdate += EventData => { lock (Events) { Events.Add(EventData); } };
            Handler.Initialize();
            return Handler;
        }

        public void Start(Handler Handler, bool FailedItemsRetry = false)
        {
            Handler.Start(new HandlerStartParams { ProfileID = Profile.ID, ProfileJobID = ProfileJob.ID, FailedItemsRetry = FailedItemsRetry });
        }

        public User ReadUser(User User)
        {
            return Repository.MasterMigrationRepo.UserRepo.GetByID(User.ID);
        }

        public List<ProcessedItem> ProcessedItems(User User)
        {
            // Processed items live in a per-user repository keyed by the profile ID as text and
            // the source email.
            return Repository.GetUserRepository(Profile.ID.ToString(), User.SourceEmailID).ProcessedItemRepo.GetAll().ToList();
        }

        /// <summary>
        /// A listing over every date.
        /// </summary>
        public static ProviderQuery Everything()
        {
            // Widest date range, so no item is left out by date.
            return new ProviderQuery { From = DateTime.MinValue, To = DateTime.MaxValue };
        }

        /// <summary>
        /// Every item of every page.
        /// </summary>
        public static List<T> All<T>(IPageIterator<T> Pages)
        {
            List<T> Items = new List<T>();
            // do-while reads the first page even if there is no next page, so an empty listing
            // still makes one GetPageData call.
            do
            {
                Items.AddRange(Pages.GetPageData());
            }
            while (Pages.HasNextPage());
            return Items;
        }

        public void Dispose()
        {
            // An IOException, such as from a file still held open, leaves the folder behind
            // instead of failing the test.
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
