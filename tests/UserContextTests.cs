/*
 * Runs UserContext against a MigrationSetup holding one user, an email date filter from 1 January
 * to 15 March 2020, and one stored user job. Each test gets contexts from NewUserContext, which
 * adds 30-day duration splitting for email, and then checks what the context writes back: category
 * jobs in the first test, and the user's summary and completion state in the second. The user job
 * must be stored before any context is built, because contexts take its ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.MigrationHandler;
using Xunit;

namespace PrinoVex.Web.Tests
{
    /// <summary>
    /// UserContext over a real repository in a temporary data folder.
    /// </summary>
    public class UserContextTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so each test has
        /// its own setup.
        /// </summary>
        private readonly MigrationSetup Setup = new MigrationSetup();
        private readonly User User;
        private readonly UserJob UserJob;

        public UserContextTests()
        {
            Setup.Profile.MigrationOptions.Email = new MigrationCategoryOption { MarkedForMigration = true, ApplyDateFilter = true, StartDate = new DateTime(2020, 1, 1), EndDate = new DateTime(2020, 3, 15) };
            User = Setup.AddUser("Ann@example.com", null);
            // The job ends after the filter's end date, so in the first test the filter, not the
            // job, bounds the splits.
            UserJob = new UserJob { UserID = User.ID, To = new DateTime(2020, 6, 1) };
            Setup.Repository.MasterMigrationRepo.UserJobRepo.Insert(UserJob);
        }

        public void Dispose()
        {
            Setup.Dispose();
        }

        private UserContext NewUserContext()
        {
            ModuleMigrationSettings Settings = JsonConvert.DeserializeObject<ModuleMigrationSettings>("{ \"Email\": { \"SplitType\": \"ByDuration\", \"SplitByDays\": 30 } }");
            // Each call builds a separate context over the same repository, and the second lookup
            // in the first test relies on that.
            return new UserContext(Setup.Profile, User, UserJob.ID, Settings, null, null, false).Initialize();
        }

        [Fact]
        public void CategoryJobsAreSplitByDurationWithinTheDateFilter()
        {
            List<CategoryJob> Jobs = NewUserContext().GetCategoryJobs(CategoryType.Email, true);

            // With 30-day splits from 1 January, the first job ends at the last millisecond of 31
            // January. The next starts at the following midnight and ends on 2 March. The third
            // starts on 3 March and is cut at the filter's EndDate of 15 March exactly, not at the
            // end of that day.
            Assert.Equal(new[] { new DateTime(2020, 1, 1), new DateTime(2020, 2, 1), new DateTime(2020, 3, 3) }, Jobs.Select(J => J.From));
            Assert.Equal(new[] { new DateTime(2020, 1, 31, 23, 59, 59, 999), new DateTime(2020, 3, 2, 23, 59, 59, 999), new DateTime(2020, 3, 15) }, Jobs.Select(J => J.To));
            // Three distinct non-zero IDs show that every job was stored.
            Assert.Equal(3, Jobs.Select(J => J.ID).Where(ID => ID != 0).Distinct().Count());
            Assert.All(Jobs, J => Assert.Equal(UserJob.ID, J.UserJobID));
            // A second context finds the jobs and creates none.
            Assert.Equal(Jobs.Select(J => J.ID), NewUserContext().GetCategoryJobs(CategoryType.Email, true).Select(J => J.ID));
        }

        [Fact]
        public void UserSummaryRollsUpFromProcessedItems()
        {
            UserContext Context = NewUserContext();
            IUserMigrationRepository UserRepository = Setup.Repository.GetUserRepository(Setup.Profile.ID.ToString(), User.SourceEmailID);
            // This item is typed Mail, not Email, yet the checks below count it in the Email
            // summary and find it under Email.
            ProcessedItem FailedItem = new ProcessedItem { SourceID = "m3", CategoryType = CategoryType.Mail, Status = MigrationStatus.Failed, ItemDateTime = new DateTime(2020, 1, 9), CompletedOn = DateTime.Now, Size = 50, Error = new Error(ErrorCode.DestinationWriteFailed, new InvalidOperationException("refused")) };
            UserRepository.ProcessedItemRepo.Insert(new List<ProcessedItem>
            {
                new ProcessedItem { SourceID = "m1", CategoryType = CategoryType.Email, Status = MigrationStatus.Success, ItemDateTime = new DateTime(2020, 1, 5), CompletedOn = DateTime.Now, Size = 100 },
                new ProcessedItem { SourceID = "m2", CategoryType = CategoryType.Email, Status = MigrationStatus.Success, ItemDateTime = new DateTime(2020, 2, 7), CompletedOn = DateTime.Now, Size = 200 },
                FailedItem,
            });

            Context.UpdateUserCategorySummary(CategoryType.Email);

            CategorySummary Summary = Setup.Repository.MasterMigrationRepo.UserRepo.GetByID(User.ID).Summary.Email;
            // ReadCount 3 counts all items and FailedCount 1 is m3. ProcessedCount 2 and size 300
            // (100 + 200) come from the successful items only, leaving out m3's 50.
            Assert.Equal(new long[] { 3, 1, 2, 300 }, new[] { Summary.ReadCount, Summary.FailedCount, Summary.ProcessedCount, Summary.TotalItemsProcessedSize });
            Assert.Equal(new DateTime(2020, 1, 5), Summary.From);
            Assert.Equal(new DateTime(2020, 2, 7), Summary.To);
            Assert.False(Context.IsAllItemCompleted());
            // A category with no items counts as complete.
            Assert.True(Context.IsAllItemCompleted(CategoryType.Contact));
            // The stored error keeps its code and drops the exception.
            Error StoredError = Context.GetProcessedItem("m3", CategoryType.Email).Error;
            Assert.Equal(ErrorCode.DestinationWriteFailed, StoredError.ErrorCode);
            Assert.Null(StoredError.ErrorException);

            FailedItem.Status = MigrationStatus.MigrationComplete;
            // Marking the only failed item complete is what turns the overall check to true.
            Context.UpdateProcessedItem(FailedItem);
            Assert.True(Context.IsAllItemCompleted());
        }
    }
}
