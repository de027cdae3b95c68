/*
 * Tracks the migration of one user's data for one user job: it loads the job, plans date- or
 * folder-based category jobs, records each item's outcome, and keeps job and user summaries in the
 * database. Item results, category job counters and new email threads are first buffered in
 * in-memory lists. UpdateUserJobSummary writes those buffers out, each under its own lock, and
 * then, at most once per MigrationSettings.UpdatedJobAfter seconds unless forced, rolls the active
 * category's jobs into UserJob.Summary and per-user totals into User.Summary. Initialize must run
 * after the constructor and before any other call, because it creates the repositories and loads
 * UserJob. GetCategoryJobs must run for a category before a summary is rolled up for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Migration;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.DataProvider.Repositories;
using PrinoVex.Web.Common;
using PrinoVex.Web.ProviderFacade;
using log4net;
using Thread = PrinoVex.Web.DataProvider.Model.User.Thread;

namespace PrinoVex.Web.MigrationHandler
{
    #region UserOrderData
    /// <summary>
    /// Per-user, per-job migration state shared by the workers that process items; the buffers
    /// below are filled from several threads and drained by UpdateUserJobSummary.
    /// </summary>
    public class UserContext
    {
        /// <summary>
        /// The migrated user; UpdateUser also locks on this object while saving it, and
        /// UpdateUserCategorySummary rewrites its Summary.
        /// </summary>
        public readonly User User;
        public readonly IUserServices Source;
        public readonly IUserServices Destination;
        /// <summary>
        /// Raised through RaiseProgressEvent after each summary roll-up that actually runs.
        /// </summary>
        public event ProgressUpdate OnProgressUpdate;
        /// <summary>
        /// Null until Initialize loads it; its Summary is rebuilt by the roll-up, and UpdateUserJob
        /// locks on this object while saving it.
        /// </summary>
        public UserJob UserJob { get; private set; }
        /// <summary>
        /// Non-excluded category jobs per category, refreshed by GetCategoryJobs and extended by
        /// CreateCategoryJobForFailedItemProcessing; the roll-up reads it under
        /// UserJobSummaryUpdateLock.
        /// </summary>
        Dictionary<CategoryType, List<CategoryJob>> CategoryJobTypeList;
        /// <summary>
        /// Category jobs whose counters changed since the last flush; the list object is its own
        /// lock, and a job is added once per counted item, so it can appear many times.
        /// </summary>
        List<CategoryJob> ToUpdateCategoryDetails;
        /// <summary>
        /// ProcessedItem records marked by MarkProcessedItemStatus and waiting to be written;
        /// guarded by ProcessedItemUpdateLock.
        /// </summary>
        List<ProcessedItem> ProcessedItemList;
        /// <summary>
        /// New email threads waiting to be inserted; the list is its own lock, and GetEmailThread
        /// searches it before the repository.
        /// </summary>
        List<Thread> ToAddThreadDetails;
        #region Private Members
        private readonly Profile Profile;
        private readonly long UserJobID;
        private readonly ILog Logger;
        #region Update Lock
        private readonly object UserJobSummaryUpdateLock;   //To Commit Any User Job Updates - Summary
        private readonly object UserSummaryUpdateLock;      //To Commit Any User Job and User Updates - Summary
        private readonly object ProcessedItemUpdateLock;    //To Commit Any Processed Item Updates 
        #endregion
        /// <summary>
        /// When true, GetCategoryFromDate ignores progress from earlier runs and returns the
        /// profile or category start date.
        /// </summary>
        private readonly bool IgnoreStartDateOffSet;
        private IUserMigrationRepository UserMigrationRepo;
        private IMasterMigrationRepository MasterMigrationRepo;
        /// <summary>
        /// Time of the last summary write; together with MigrationSettings.UpdatedJobAfter it
        /// throttles non-forced roll-ups.
        /// </summary>
        DateTime LastDataBaseUpdated;
        /// <summary>
        /// The most recently started background flush; UpdateUserJobSummaryAsync waits on it rather
        /// than starting a second one.
        /// </summary>
        Task UserJobSummaryUpdateTask;
        private IRepository Repository;
        private ModuleMigrationSettings MigrationSettings;
        /// <summary>
        /// Category that the roll-up summarizes; each GetCategoryJobs call overwrites it.
        /// </summary>
        private CategoryType CurrentActiveCategory;
        #endregion

        #region Public Method
        /// <summary>
        /// Only stores arguments, creates the locks and buffers, and opens a per-user log file
        /// named from the source email and job ID; no repository exists until Initialize runs.
        /// LastDataBaseUpdated starts at now, so the first non-forced roll-up waits UpdatedJobAfter
        /// seconds.
        /// </summary>
        public UserContext(Profile Profile, User User, long UserJobID, ModuleMigrationSettings MigrationSettings, IUserServices Source, IUserServices Destination, bool IgnoreStartDateOffSet)
        {
            LastDataBaseUpdated = System.DateTime.Now;
            this.MigrationSettings = MigrationSettings;
            this.Profile = Profile;
            this.User = User;
            this.UserJobID = UserJobID;
            this.Source = Source;
            this.Destination = Destination;
            this.IgnoreStartDateOffSet = IgnoreStartDateOffSet;
            this.UserJobSummaryUpdateLock = new object();
            this.UserSummaryUpdateLock = new object();
            this.ProcessedItemUpdateLock = new object();
            string LogFileName = $"{User.SourceEmailID}_{UserJobID}.log";
            Logger = Helper.GetLogger(LogFileName, "UserLogger", $"{Profile.SourceDomainName}\\{User.SourceEmailID}");
            CategoryJobTypeList = new Dictionary<CategoryType, List<CategoryJob>>();
            ToUpdateCategoryDetails = new List<CategoryJob>();
            ProcessedItemList = new List<ProcessedItem>();
            ToAddThreadDetails = new List<Thread>();
        }

        /// <summary>
        /// Creates the repositories for the profile's source domain and this user, then loads the
        /// user job. Both ID and UserID must match, so a job ID belonging to another user also
        /// throws. Returns this so construction and initialization can be chained.
        /// </summary>
        public UserContext Initialize()
        {
            Repository = new Repository(Profile.SourceDomainName);
            MasterMigrationRepo = Repository.MasterMigrationRepo;
            UserMigrationRepo = Repository.GetUserRepository(Profile.ID.ToString(), User.SourceEmailID);
            var UserJobRepository = MasterMigrationRepo.UserJobRepo;
            UserJob = UserJobRepository.Search(UserJob => UserJob.ID == this.UserJobID && UserJob.UserID == this.User.ID).SingleOrDefault();
            if (UserJob == null)
            {
                throw new Exception("User Job with given ID not found");
            }
            return this;
        }

        /// <summary>
        /// Returns the category's jobs for this user job that are not flagged ExcludeFromJob, and
        /// makes this category the one later roll-ups summarize. When none exist and
        /// EnsureCategoryJobCreated is true, jobs are planned, but only if the module options mark
        /// the category applicable.
        /// </summary>
        public List<CategoryJob> GetCategoryJobs(CategoryType CategoryType, bool EnsureCategoryJobCreated)
        {
            CurrentActiveCategory = CategoryType;
            List<CategoryJob> CategoryJobList = UserMigrationRepo.CategoryJobRepo.Search(CJD => CJD.UserJobID == UserJobID && CJD.CategoryType == CategoryType && CJD.ExcludeFromJob == false).ToList();
            if (CategoryJobList.Count == 0 && EnsureCategoryJobCreated)
            {
                ModuleMigrationOptions ModuleMigrationOption = HandlerHelper.GetModuleMigrationOptions(CategoryType, MigrationSettings);
                if (ModuleMigrationOption.IsApplicable)
                {
                    CreateCategoryJobList(ModuleMigrationOption, CategoryType);
                }
            }
            // Queried again so that jobs just inserted by CreateCategoryJobList are both returned
            // and cached.
            CategoryJobList = UserMigrationRepo.CategoryJobRepo.Search(CJD => CJD.UserJobID == UserJobID && CJD.CategoryType == CategoryType && CJD.ExcludeFromJob == false).ToList();
            // The cache is refreshed here because UpdateUserJobSummary rolls up from
            // CategoryJobTypeList[CurrentActiveCategory]. That lookup throws if GetCategoryJobs
            // has not run for the active category. It is changed under the roll-up's lock.
            lock (UserJobSummaryUpdateLock)
            {
                if (CategoryJobTypeList.Keys.Contains(CategoryType))
                {
                    CategoryJobTypeList[CategoryType] = CategoryJobList;
                }
                else
                {
                    CategoryJobTypeList.Add(CategoryType, CategoryJobList);
                }
            }
            return CategoryJobList;
        }

        /// <summary>
        /// Plans jobs only when the profile marks the category for migration. With a date filter
        /// the profile's fixed range is used; otherwise the range starts at the resume date from
        /// GetCategoryFromDate and ends at the user job's To.
        /// </summary>
        private void CreateCategoryJobList(ModuleMigrationOptions MigrationOptions, CategoryType CategoryType)
        {
            MigrationCategoryOption MigrationCategoryOption = HandlerHelper.GetProfileModuleMigrationOptions(CategoryType, this.Profile);
            if (MigrationCategoryOption != null && MigrationCategoryOption.MarkedForMigration)
            {
                if (MigrationCategoryOption.ApplyDateFilter)
                {
                    // Skips creation when a non-excluded job with exactly this From and To already
                    // exists for the category; the search does not filter on UserJobID, so a job
                    // from an earlier user job also counts.
                    if (UserMigrationRepo.CategoryJobRepo.Search(CJD => CJD.From == MigrationCategoryOption.StartDate && CJD.To == MigrationCategoryOption.EndDate && CJD.CategoryType == CategoryType && CJD.ExcludeFromJob == false).ToList().Count == 0)
                    {
                        CreateCategoryJobListSplit(MigrationOptions, CategoryType, MigrationCategoryOption.StartDate, MigrationCategoryOption.EndDate);
                    }
                }
                else
                {
                    if (CategoryType == CategoryType.Calendar)
                    {
                        // Calendar ranges end one year after the user job's To, so items dated
                        // after the job's end still fall inside a job.
                        CreateCategoryJobListSplit(MigrationOptions, CategoryType, GetCategoryFromDate(MigrationOptions.MinSupportedStartDate, CategoryType, null), UserJob.To.AddYears(1));
                    }
                    else
                    {
                        CreateCategoryJobListSplit(MigrationOptions, CategoryType, GetCategoryFromDate(MigrationOptions.MinSupportedStartDate, CategoryType, null), UserJob.To);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the category jobs for one range according to the module's split type and inserts
        /// them in one call; an unrecognized split type inserts nothing.
        /// </summary>
        private void CreateCategoryJobListSplit(ModuleMigrationOptions MigrationOptions, CategoryType CategoryType, DateTime From, DateTime To)
        {
            var _2012 = new DateTime(2012, 1, 1);
            // The start is never earlier than the module's MinSupportedStartDate; a From of 2000
            // with a minimum of 2005 becomes the 2005 date.
            From = new DateTime(Math.Max(From.Ticks, MigrationOptions.MinSupportedStartDate.Ticks));
            List<CategoryJob> CategoryJobs = new List<CategoryJob>();
            switch (MigrationOptions.SplitType)
            {
                case JobSplitType.None:
                    {
                        CategoryJob CategoryJob = new CategoryJob()
                        {
                            CategoryType = CategoryType,
                            UserJobID = UserJobID,
                            From = From,
                            To = To,
                        };
                        CategoryJobs.Add(CategoryJob);
                    }
                    break;
                case JobSplitType.ByDuration:
                    {
                        // Each pass makes one chunk from TFrom to the adjusted end; the do-while
                        // produces at least one job even when From is already at or past To.
                        DateTime TFrom = From;
                        var tTo = From;
                        do
                        {
                            tTo = Helper.GetDateWithDayEndTime(TFrom.AddDays(MigrationOptions.SplitByDays));
                            // Before 1 January 2012 chunks are widened: with SplitByDays 30 and
                            // TFrom in January 2005, the gap to 2012 is far over 365 days, so the
                            // chunk spans 365 days instead of 30. With TFrom at 1 June 2011, the
                            // end of about 1 July lies 183 days before 2012, so the chunk is TFrom
                            // plus 183 days, ending around 1 December 2011.
                            if (tTo < _2012)
                            {
                                var LagsDays = (int)(_2012 - tTo).TotalDays;
                                if (LagsDays > 365)
                                {
                                    tTo = Helper.GetDateWithDayEndTime(TFrom.AddDays(365));
                                }
                                else
                                {
                                    tTo = Helper.GetDateWithDayEndTime(TFrom.AddDays(LagsDays));
                                }
                            }
                            // The last chunk is cut at To, which also ends the loop.
                            tTo = new DateTime(Math.Min(tTo.Ticks, To.Ticks));
                            CategoryJob CategoryJob = new CategoryJob()
                            {
                                CategoryType = CategoryType,
                                UserJobID = UserJobID,
                                From = new DateTime(TFrom.Ticks),
                                To = new DateTime(tTo.Ticks),
                            };
                            CategoryJobs.Add(CategoryJob);
                            // The next chunk starts one millisecond after this one's end, so
                            // consecutive chunks neither overlap nor leave a gap.
                            TFrom = new DateTime(tTo.Ticks).AddMilliseconds(1);
                        } while (tTo < To);
                    }
                    break;

                // One job per folder that is marked for migration and whose own status is
                // MigrationComplete; each job starts at that folder's resume date and carries the
                // folder's ID and source name. No folders means no jobs are inserted.
                case JobSplitType.ByFolder:
                    List<Folder> ParentFolderList = GetFolderItemsForMigration(CategoryType);
                    foreach (Folder ParentFolderItem in ParentFolderList)
                    {
                        CategoryJob CategoryJob = new CategoryJob()
                        {
                            CategoryType          = CategoryType,
                            UserJobID             = UserJobID,
                            From                  = GetCategoryFromDate(From, CategoryType, ParentFolderItem),
                            To                    = To,
                            FolderID              = ParentFolderItem.ID,
                            Name                  = ParentFolderItem.SourceName,
                        };
                        CategoryJobs.Add(CategoryJob);
                    }
                    break;
            }
            if (CategoryJobs.Count > 0)
            {
                UserMigrationRepo.CategoryJobRepo.Insert(CategoryJobs);
            }
            CategoryJobs.Clear();
        }

        /// <summary>
        /// Returns the date a category, or one folder of it, should resume from; DefaultFromDate is
        /// returned when there is no earlier progress. Any exception, for example a missing profile
        /// option, is logged and also yields DefaultFromDate.
        /// </summary>
        public DateTime GetCategoryFromDate(DateTime DefaultFromDate, CategoryType CategoryType, Folder FolderRecord)
        {
            DateTime FromDate = DefaultFromDate;
            ProcessedItem ProcessedItemRecord = null;
            try
            {
                // Resume data is skipped here: the category's StartDate is returned when its date
                // filter is on, otherwise the profile's From.
                if (this.IgnoreStartDateOffSet)
                {
                    var MigrationCategoryOption = HandlerHelper.GetProfileModuleMigrationOptions(CategoryType, Profile);
                    if (MigrationCategoryOption.ApplyDateFilter)
                    {
                        return MigrationCategoryOption.StartDate;
                    }
                    return Profile.From;
                }
                // Calendars resume only per folder, from the latest ProcessStartedOn among that
                // folder's finished non-excluded jobs; with no folder the default is kept. If
                // every such job has a null ProcessStartedOn, the result is DateTime.MinValue.
                if (CategoryType == CategoryType.Calendar)
                {
                    if (FolderRecord != null)
                    {
                        List<CategoryJob> CategoryJobList = UserMigrationRepo.CategoryJobRepo.Search(CJD => CJD.CategoryType == CategoryType && CJD.Status >= PrinoVex.Web.DataProvider.Model.MigrationStatus.MigrationComplete && CJD.ExcludeFromJob == false && CJD.FolderID == FolderRecord.ID).ToList(); ;
                        if (CategoryJobList != null && CategoryJobList.Count > 0)
                        {
                            FromDate = CategoryJobList.Max(C => C.ProcessStartedOn).GetValueOrDefault();
                        }
                    }
                }
                else
                {
                    // Other categories resume from the newest ItemDateTime among completed items,
                    // either across the category or, for a folder, among items whose
                    // SourceParentID is the folder's SourceID.
                    if (FolderRecord == null)
                         ProcessedItemRecord = UserMigrationRepo.ProcessedItemRepo.Search(PItem => PItem.CategoryType == CategoryType && PItem.Status == PrinoVex.Web.DataProvider.Model.MigrationStatus.MigrationComplete).OrderByDescending(PItem => PItem.ItemDateTime).FirstOrDefault();
                    else
                       ProcessedItemRecord = UserMigrationRepo.ProcessedItemRepo.Search(PItem => PItem.CategoryType == CategoryType && PItem.Status == PrinoVex.Web.DataProvider.Model.MigrationStatus.MigrationComplete && PItem.SourceParentID == FolderRecord.SourceID).OrderByDescending(PItem => PItem.ItemDateTime).FirstOrDefault();
                    if (ProcessedItemRecord != null)
                    {
                        FromDate = ProcessedItemRecord.ItemDateTime;
                    }
                }
            }
            catch (Exception Ex)
            {
                LogError(new LogInformation() { FunctionName = "UserContext -> GetCategoryFromDate", Message = "Error Processing GetCategoryFromDate" }, Ex, null);
            }
            return FromDate;
        }

        /// <summary>
        /// Flushes buffered updates with a forced save first, so the figure includes items not yet
        /// written. Email and DriveFile return the summed size of completed items, Contact and
        /// Calendar return their count, and any other type returns 0.
        /// </summary>
        public long GetCategoryTotalProcessSize(CategoryType CategoryType)
        {
            UpdateUserJobSummary();
            switch (CategoryType)
            {
               case CategoryType.Email:
                case CategoryType.DriveFile:
                    return UserMigrationRepo.ProcessedItemRepo.Search(PItem => PItem.CategoryType == CategoryType && PItem.Status == PrinoVex.Web.DataProvider.Model.MigrationStatus.MigrationComplete).Sum(PItem => PItem.Size);
                case CategoryType.Contact:
                case CategoryType.Calendar:
                    return UserMigrationRepo.ProcessedItemRepo.Search(PItem => PItem.CategoryType == CategoryType && PItem.Status == PrinoVex.Web.DataProvider.Model.MigrationStatus.MigrationComplete).Count();
            }
            return 0;
        }

        /// <summary>
        /// Creates a queued job spanning the profile's From to now for re-running failed items.
        /// ExcludeFromJob keeps it out of GetCategoryJobs results, so it is added to the cache
        /// directly to be included in the roll-up.
        /// </summary>
        public CategoryJob CreateCategoryJobForFailedItemProcessing(CategoryType CategoryType)
        {
            CategoryJob CategoryJob = new CategoryJob()
            {
                CategoryType = CategoryType,
                UserJobID = UserJobID,
                From = this.Profile.From,
                To = DateTime.Now,
                Status = PrinoVex.Web.DataProvider.Model.MigrationStatus.Queued,
                ExcludeFromJob = true,
                Name = "Retry Failed Items - " + CategoryType.ToString(),
            };
            UserMigrationRepo.CategoryJobRepo.Insert(CategoryJob);
            lock (UserJobSummaryUpdateLock)
            {
                if(!CategoryJobTypeList.ContainsKey(CategoryType))
                {
                    CategoryJobTypeList.Add(CategoryType, new List<CategoryJob>());
                }
                CategoryJobTypeList[CategoryType].Add(CategoryJob);
            }
            return CategoryJob;
        }

        /// <summary>
        /// Same kind of excluded, queued job for folder processing, but it is not added to
        /// CategoryJobTypeList, so the summary roll-up does not see it.
        /// </summary>
        public CategoryJob CreateCategoryJobForFolderProcessing(CategoryType CategoryType)
        {
            CategoryJob CategoryJob = new CategoryJob()
            {
                CategoryType = CategoryType,
                UserJobID = UserJobID,
                From = this.Profile.From,
                To = DateTime.Now,
                Status = PrinoVex.Web.DataProvider.Model.MigrationStatus.Queued,
                ExcludeFromJob = true,
                Name = "Process Folder - " + CategoryType.ToString()
            };
            UserMigrationRepo.CategoryJobRepo.Insert(CategoryJob);
            return CategoryJob;
        }

        public void UpdateCategoryJob(CategoryJob CategoryJob)
        {
            UserMigrationRepo.CategoryJobRepo.Update(CategoryJob);
        }

        /// <summary>
        /// Counts one successfully migrated item against its job under the job's own lock, queues
        /// the job for the next flush and starts a background flush; LastItemTimestamp is not read
        /// here.
        /// </summary>
        private void UpdateCategoryJobProcessCount(CategoryJob CategoryJob, DateTime LastItemTimestamp, long ItemSize)
        {
            lock (CategoryJob)
            {
                CategoryJob.ProcessedCount++;
                CategoryJob.TotalItemsProcessedSize += ItemSize;
                CategoryJob.ProcessLastOn = DateTime.Now;
            }
            lock (ToUpdateCategoryDetails)
            {
                ToUpdateCategoryDetails.Add(CategoryJob);
            }
            UpdateUserJobSummaryAsync();
        }

        /// <summary>
        /// Forced form: the summary is written regardless of how long ago the last write was.
        /// </summary>
        public void UpdateUserJobSummary()
        {
            UpdateUserJobSummary(true);
        }

        /// <summary>
        /// Drains the three buffers, each under its own lock, then rolls up the summary when forced
        /// or when the throttle interval has passed. Each buffer is cleared in finally, so entries
        /// from a failed write are logged and dropped rather than kept for the next flush.
        /// </summary>
        public void UpdateUserJobSummary(bool EnsureSave)
        {
            try
            {
                lock (ToUpdateCategoryDetails)
                {
                    if (ToUpdateCategoryDetails.Count > 0)
                    {
                        try
                        {
                            UserMigrationRepo.CategoryJobRepo.Update(ToUpdateCategoryDetails);
                        }
                        catch (Exception Ex)
                        {
                            LogError(new LogInformation() { FunctionName = "UserContext -> UpdateJobWithSummary", Message = "Error Processing UpdateJobWithSummary, Update CategoryDetails list" }, Ex, null);
                        }
                        finally
                        {
                            ToUpdateCategoryDetails.Clear();
                        }
                    }
                }
                lock (this.ProcessedItemUpdateLock)
                {
                    if (ProcessedItemList.Count > 0)
                    {
                        try
                        {
                            UserMigrationRepo.ProcessedItemRepo.Update(ProcessedItemList);
                        }
                        catch (Exception Ex)
                        {
                            LogError(new LogInformation() { FunctionName = "UserContext -> UpdateJobWithSummary", Message = "Error Processing UpdateJobWithSummary, Update ProcessedItem list" }, Ex, null);
                        }
                        finally
                        {
                            ProcessedItemList.Clear();
                        }
                    }
                }
                lock (ToAddThreadDetails)
                {
                    if (ToAddThreadDetails.Count > 0)
                    {
                        try
                        {
                            UserMigrationRepo.EmailThreadRepo.Insert(ToAddThreadDetails);
                        }
                        catch (Exception Ex)
                        {
                            LogError(new LogInformation() { FunctionName = "UserContext -> UpdateJobWithSummary", Message = "Error Processing UpdateJobWithSummary, Update ThreadDetails list" }, Ex, null);
                        }
                        finally
                        {
                            ToAddThreadDetails.Clear();
                        }
                    }
                }
                // With UpdatedJobAfter at 30 and the last write 10 seconds ago, a non-forced call
                // stops here after the buffers are written; at 31 seconds it proceeds.
                lock (UserJobSummaryUpdateLock)
                {
                    if (Math.Abs((LastDataBaseUpdated - System.DateTime.Now).TotalSeconds) > MigrationSettings.UpdatedJobAfter || EnsureSave)
                    {
                        // Throws KeyNotFoundException, caught by the outer handler, when
                        // GetCategoryJobs has not run for the active category; a category outside
                        // these four is not summarized, but the job and user are still saved.
                        switch (CurrentActiveCategory)
                        {
                            case CategoryType.Email:
                                CategorySummaryRollUp(ref UserJob.Summary.Email, CurrentActiveCategory, CategoryJobTypeList[CurrentActiveCategory]);
                                break;
                            case CategoryType.Calendar:
                                CategorySummaryRollUp(ref UserJob.Summary.Calendar, CurrentActiveCategory, CategoryJobTypeList[CurrentActiveCategory]);
                                break;
                            case CategoryType.DriveFile:
                                CategorySummaryRollUp(ref UserJob.Summary.Document, CurrentActiveCategory, CategoryJobTypeList[CurrentActiveCategory]);
                                break;
                            case CategoryType.Contact:
                                CategorySummaryRollUp(ref UserJob.Summary.Contact, CurrentActiveCategory, CategoryJobTypeList[CurrentActiveCategory]);
                                break;
                        }
                        // The job is saved first, then UpdateUserCategorySummary takes
                        // UserSummaryUpdateLock while this lock is held, so these two locks are
                        // always taken in that order here.
                        MasterMigrationRepo.UserJobRepo.Update(UserJob);
                        UpdateUserCategorySummary(CurrentActiveCategory);
                        LastDataBaseUpdated = System.DateTime.Now;
                        // GetProgressEventName is called without a category, so subscribers
                        // receive UserJob_StatusChanged.
                        RaiseProgressEvent(new ProgressEventData()
                        {
                            EventName = GetProgressEventName(),
                            User      = User,
                        });
                    }
                }
            }
            catch (Exception Ex)
            {
                LogError(new LogInformation() { FunctionName = "UserContext -> UpdateJobWithSummary", Message = "Error Processing UpdateJobWithSummary" }, Ex, null);

            }
        }

        /// <summary>
        /// If the previous background flush is still running, the caller blocks until it ends and
        /// no new flush starts; the items just buffered then wait for the next call. Otherwise a
        /// new task runs a non-forced flush. A failure surfaced by Wait is logged.
        /// </summary>
        public void UpdateUserJobSummaryAsync()
        {
            try
            {
                if (this.UserJobSummaryUpdateTask != null && !this.UserJobSummaryUpdateTask.IsCompleted)
                {
                    this.UserJobSummaryUpdateTask.Wait();
                }
                else
                {
                    this.UserJobSummaryUpdateTask = new Task(() =>
                    {
                        UpdateUserJobSummary(false);
                    });
                    this.UserJobSummaryUpdateTask.Start();
                }
            }
            catch (Exception Ex)
            {
                LogError(new LogInformation() { FunctionName = "UserContext -> UpdateJobWithSummaryAsync", Message = "Error Processing UpdateJobWithSummaryAsync" }, Ex, null);
            }

        }

        /// <summary>
        /// Replaces the referenced summary with a fresh object before anything else, so an empty
        /// job list leaves a blank summary and an exception midway leaves a partly filled one.
        /// </summary>
        private void CategorySummaryRollUp(ref CategorySummary CategorySummary, CategoryType CategoryType, List<CategoryJob> ToRollupCategoryJobTypeList) // Call Only With Category Type
        {
            try
            {
                CategorySummary = new CategorySummary();
                if (ToRollupCategoryJobTypeList.Count() == 0)
                {
                    return;
                }
                CategorySummary.CategoryType = CategoryType;
                // Jobs whose From is DateTime.MinValue are ignored for the earliest From: for From
                // values {MinValue, 1 June 2019, 1 January 2020} the summary From is 1 June 2019.
                List<CategoryJob> CJList = ToRollupCategoryJobTypeList.Where(C => C.From.Ticks > DateTime.MinValue.Ticks).ToList();
                CategorySummary.From = (CJList.Count > 0) ? new DateTime(CJList.Min(C => C.From.Ticks)) : DateTime.MinValue;
                // A null ProcessCompletedOn counts as DateTime.MinValue, so it never wins the
                // maximum unless every job has none.
                CategorySummary.ProcessCompletedOn = new DateTime(ToRollupCategoryJobTypeList.Max(C => C.ProcessCompletedOn.GetValueOrDefault().Ticks));
                CategorySummary.ProcessedCount = ToRollupCategoryJobTypeList.Sum(C => C.ProcessedCount);
                // Unstarted jobs, with a null or minimum ProcessStartedOn, are left out of the
                // earliest start; if none started, MinValue is stored.
                List<CategoryJob> CJStartDateList = ToRollupCategoryJobTypeList.Where(C => C.ProcessStartedOn.GetValueOrDefault().Ticks > DateTime.MinValue.Ticks).ToList();
                CategorySummary.ProcessStartedOn = (CJStartDateList.Count > 0) ? new DateTime(CJStartDateList.Min(C => C.ProcessStartedOn.GetValueOrDefault().Ticks)) : DateTime.MinValue;
                CategorySummary.TotalItemsProcessedSize = ToRollupCategoryJobTypeList.Sum(C => C.TotalItemsProcessedSize);
                CategorySummary.To = new DateTime(ToRollupCategoryJobTypeList.Max(C => C.To.Ticks));
            }
            catch (Exception Ex)
            {
                LogError(new LogInformation() { FunctionName = "UserContext -> CategorySummaryRollUp", Message = "Error Processing CategorySummaryRollUp" }, Ex, null);
            }
        }

        /// <summary>
        /// Saves the in-memory UserJob, serialized by locking on the entity object.
        /// </summary>
        public void UpdateUserJob()
        {
            lock (UserJob)
            {
                MasterMigrationRepo.UserJobRepo.Update(UserJob);
            }
        }

        /// <summary>
        /// Saves the in-memory User, serialized by locking on the entity object.
        /// </summary>
        public void UpdateUser()
        {
            lock (User)
            {
                MasterMigrationRepo.UserRepo.Update(User);
            }
        }

        /// <summary>
        /// Rebuilds the user-level summary for one category from the ProcessedItem store and saves
        /// the User. A null Summary is created first, and a category outside the four handled still
        /// saves the User unchanged.
        /// </summary>
        public void UpdateUserCategorySummary(CategoryType CategoryType)
        {
            try
            {
                lock (this.UserSummaryUpdateLock)
                {
                    if (User.Summary == null)
                    {
                        User.Summary = new MigrationSummary();
                    }
                    switch (CategoryType)
                    {
                        case CategoryType.Email:
                            UpdateUserCategoryTypeSummary(ref User.Summary.Email, CategoryType);
                            break;
                        case CategoryType.Calendar:
                            UpdateUserCategoryTypeSummary(ref User.Summary.Calendar, CategoryType);
                            break;
                        case CategoryType.DriveFile:
                            UpdateUserCategoryTypeSummary(ref User.Summary.Document, CategoryType);
                            break;
                        case CategoryType.Contact:
                            UpdateUserCategoryTypeSummary(ref User.Summary.Contact, CategoryType);
                            break;
                    }
                    UpdateUser();
                }
            }
            catch (Exception Ex)
            {
                LogError(new LogInformation() { FunctionName = "UserContext -> UpdateUserCategorySummary", Message = "Error Processing UpdateUserCategorySummary" }, Ex, null);
            }
        }

        /// <summary>
        /// Counts span every processed item of the category for this user, with no UserJobID
        /// filter, unlike the per-job roll-up. When there are no items, the summary is left as it
        /// was, or empty if it had to be created.
        /// </summary>
        private void UpdateUserCategoryTypeSummary(ref CategorySummary CategorySummary, CategoryType CategoryType)
        {
            if (CategorySummary == null)
            {
                CategorySummary = new CategorySummary();
            }
            var Count = UserMigrationRepo.ProcessedItemRepo.GetCount(PItem => PItem.CategoryType == CategoryType);
            if (Count > 0)
            {
                CategorySummary.CategoryType = CategoryType;
                // ReadCount covers items in any status; FailedCount and ProcessedCount cover
                // failed and completed ones, so queued items make up the difference.
                CategorySummary.ReadCount = Count;
                CategorySummary.FailedCount = UserMigrationRepo.ProcessedItemRepo.GetCount(PItem => PItem.CategoryType == CategoryType && PItem.Status == MigrationStatus.MigrationFailed);
                CategorySummary.ProcessedCount = UserMigrationRepo.ProcessedItemRepo.GetCount(PItem => PItem.CategoryType == CategoryType && PItem.Status == MigrationStatus.MigrationComplete);
                CategorySummary.TotalItemsProcessedSize = UserMigrationRepo.ProcessedItemRepo.Search(PItem => PItem.CategoryType == CategoryType && PItem.Status == MigrationStatus.MigrationComplete).Sum(PItem => PItem.Size);
                // From and To are the oldest and newest item dates; the start and completion times
                // both come from the items' CompletedOn.
                CategorySummary.From = new DateTime(UserMigrationRepo.ProcessedItemRepo.Search(PItem => PItem.CategoryType == CategoryType).Min(PItem => PItem.ItemDateTime).Ticks);
                CategorySummary.To = new DateTime(UserMigrationRepo.ProcessedItemRepo.Search(PItem => PItem.CategoryType == CategoryType).Max(PItem => PItem.ItemDateTime).Ticks);
                CategorySummary.ProcessStartedOn = new DateTime(UserMigrationRepo.ProcessedItemRepo.Search(PItem => PItem.CategoryType == CategoryType).Min(PItem => PItem.CompletedOn).Ticks);
                CategorySummary.ProcessCompletedOn = new DateTime(UserMigrationRepo.ProcessedItemRepo.Search(PItem => PItem.CategoryType == CategoryType).Max(PItem => PItem.CompletedOn).Ticks);
            }
        }

        /// <summary>
        /// Stamps the outcome on the item's record and decides its status. A read error is marked
        /// failed only when an Error is given or no source item exists; with neither, the record is
        /// changed in memory but not queued. A non-read outcome succeeds only with no Error and a
        /// destination item, and only successes update the job's counters.
        /// </summary>
        public void UpdateCategoryItemState(ItemContext ItemContextObj, bool IsReadError, Error Error = null)
        {
            ItemContextObj.ProcessedItemRecord.IsReadError = IsReadError;
            ItemContextObj.ProcessedItemRecord.Error = Error;
            ItemContextObj.ProcessedItemRecord.CompletedOn = DateTime.Now;
            if (IsReadError)
            {
                if (Error != null || ItemContextObj.SourceItem == null)
                {
                    MarkProcessedItemStatus(ItemContextObj, MigrationStatus.MigrationFailed);
                }
            }
            else
            {
                if (Error == null && ItemContextObj.DestinationItem != null)
                {
                    MarkProcessedItemStatus(ItemContextObj, MigrationStatus.MigrationComplete);
                    // Needs SourceItem to be set, since its date and size estimate are read.
                    UpdateCategoryJobProcessCount(ItemContextObj.CategoryJob, ItemContextObj.SourceItem.ItemDateTime, ItemContextObj.SourceItem.SizeEstimate);
                }
                else
                {
                    MarkProcessedItemStatus(ItemContextObj, MigrationStatus.MigrationFailed);
                }
            }
        }

        /// <summary>
        /// Items still to retry are both failed and queued ones, ordered by CategoryJobID;
        /// AllUserJob widens the search from this user job to every job of the user.
        /// </summary>
        public List<ProcessedItem> GetItemsRetry(CategoryType CategoryType, bool AllUserJob=false)
        {
            List<ProcessedItem> RetryItemList = null;
            if (AllUserJob)
            {
                RetryItemList = UserMigrationRepo.ProcessedItemRepo.Search(f => f.CategoryType == CategoryType && (f.Status == MigrationStatus.MigrationFailed || f.Status == MigrationStatus.Queued)).OrderBy(f => f.CategoryJobID).ToList();
            }
            else
            {
                RetryItemList = UserMigrationRepo.ProcessedItemRepo.Search(f => f.CategoryType == CategoryType && (f.Status == MigrationStatus.MigrationFailed || f.Status == MigrationStatus.Queued) && f.UserJobID == UserJobID).OrderBy(f => f.CategoryJobID).ToList();
            }
            return RetryItemList;
        }

        /// <summary>
        /// Fills the record's status, time, destination fields, date and size, then queues it for
        /// the next flush. The inner catch means a failure copying date or size still queues the
        /// record.
        /// </summary>
        private void MarkProcessedItemStatus(ItemContext ItemContextObj, MigrationStatus MigrationStatus)
        {
            try
            {
                ItemContextObj.ProcessedItemRecord.Status = MigrationStatus;
                ItemContextObj.ProcessedItemRecord.CompletedOn = DateTime.Now;
                ItemContextObj.ProcessedItemRecord.DestinationID = ItemContextObj.DestinationItem?.ItemID;
                ItemContextObj.ProcessedItemRecord.DestinationParentID = ItemContextObj.DestinationItem?.ParentItemID;
                // DestinationName is stored only when it differs from SourceName: Report.docx
                // renamed to Report (1).docx is stored, an unchanged name stores null.
                ItemContextObj.ProcessedItemRecord.DestinationName = ItemContextObj.ProcessedItemRecord.SourceName == (ItemContextObj.DestinationItem?.ItemName) ? null : ItemContextObj.DestinationItem?.ItemName;
                try
                {
                    ItemContextObj.ProcessedItemRecord.ItemDateTime = ItemContextObj?.SourceItem != null ? ItemContextObj.SourceItem.ItemDateTime : ItemContextObj.ProcessedItemRecord.ItemDateTime;
                    // Size is 0 when there is no source item.
                    ItemContextObj.ProcessedItemRecord.Size = (ItemContextObj == null || ItemContextObj.SourceItem == null || ItemContextObj.SourceItem.SizeEstimate == 0) ? 0 : ItemContextObj.SourceItem.SizeEstimate;
                }
                catch(Exception Ex)
                {
                    LogError(new LogInformation() { FunctionName = "UserContext -> MarkProcessedItemStatus", Message = "Error Processing MarkProcessedItemStatus - Mk1" }, Ex, null);
                }
                lock (ProcessedItemUpdateLock)
                {
                    ProcessedItemList.Add(ItemContextObj.ProcessedItemRecord);
                }
            }
            catch(Exception Ex)
            {
                LogError(new LogInformation() { FunctionName = "UserContext -> MarkProcessedItemStatus", Message = "Error Processing MarkProcessedItemStatus - Mk2" }, Ex, null);
            }
        }

        /// <summary>
        /// Writes at once instead of buffering, under the same lock as the buffered records so it
        /// does not run alongside their flush.
        /// </summary>
        public void AddUpdateProcessedItem(List<ProcessedItem> ProcessedItems)
        {
            lock (ProcessedItemUpdateLock)
            {
                UserMigrationRepo.ProcessedItemRepo.Update(ProcessedItems);
            }
        }

        /// <summary>
        /// Single-record form of the direct write above.
        /// </summary>
        public void UpdateProcessedItem(ProcessedItem ProcessedItem)
        {
            lock (ProcessedItemUpdateLock)
            {
                UserMigrationRepo.ProcessedItemRepo.Update(ProcessedItem);
            }
        }

        /// <summary>
        /// Finds a record by source ID and category across all jobs of this user; null when none.
        /// </summary>
        public ProcessedItem GetProcessedItem(string ItemID, CategoryType CategoryType)
        {
            return UserMigrationRepo.ProcessedItemRepo.Search(s => s.CategoryType == CategoryType && s.SourceID == ItemID).FirstOrDefault();
        }

        /// <summary>
        /// The four completion checks differ only in scope: this job and category, this job, every
        /// job, or every job of one category. Any status other than MigrationComplete, queued
        /// included, counts as incomplete, and having no items counts as complete.
        /// </summary>
        public bool IsAllUserJobItemCompleted(CategoryType CategoryType)
        {
            return !UserMigrationRepo.ProcessedItemRepo.GetExists(PItem => PItem.Status != MigrationStatus.MigrationComplete && PItem.UserJobID == UserJob.ID && PItem.CategoryType == CategoryType);
        }

        public bool IsAllUserJobItemCompleted()
        {
            return !UserMigrationRepo.ProcessedItemRepo.GetExists(PItem => PItem.Status != MigrationStatus.MigrationComplete && PItem.UserJobID == UserJob.ID);
        }

        public bool IsAllItemCompleted()
        {
            return !UserMigrationRepo.ProcessedItemRepo.GetExists(PItem => PItem.Status != MigrationStatus.MigrationComplete);
        }

        public bool IsAllItemCompleted(CategoryType CategoryType)
        {
            return !UserMigrationRepo.ProcessedItemRepo.GetExists(PItem => PItem.Status != MigrationStatus.MigrationComplete && PItem.CategoryType == CategoryType);
        }

        /// <summary>
        /// Makes the converted item's name unique among processed items already in the same
        /// destination parent, comparing names case-insensitively. With two matches for a.txt, the
        /// counter starts at 2 and rises until Helper.PrepareFileFolderNameWithCounter gives an
        /// unused name. After 500 tries the last candidate is used even if taken.
        /// </summary>
        public void EnsureUniqueName(ProviderItem SourceProviderItem, ProviderItem ConvertdProviderItem)
        {
            int MaxTry = 500;
            int CounterTrace = UserMigrationRepo.ProcessedItemRepo.Search(PItem => HandlerHelper.GetItemDestinationName(PItem).ToLower() == ConvertdProviderItem.ItemName.ToLower() && PItem.DestinationParentID == ConvertdProviderItem.ParentItemID).Count();

            if (CounterTrace > 0)
            {
                string NextName = null;
                int Exists = 0;
                do
                {
                    NextName = Helper.PrepareFileFolderNameWithCounter(ConvertdProviderItem.ItemName, CounterTrace);
                    Exists = UserMigrationRepo.ProcessedItemRepo.Search(PItem => HandlerHelper.GetItemDestinationName(PItem).ToLower() == NextName.ToLower() && PItem.DestinationParentID == ConvertdProviderItem.ParentItemID).Count();
                    if (Exists > 0)
                        CounterTrace++;
                    MaxTry--;
                }
                while (Exists != 0 && MaxTry > 0);
                ConvertdProviderItem.ItemName = NextName;
            }
        }

        /// <summary>
        /// Sets InProgress on both records, or derives the final status: the job's from its own
        /// items, the user's from all items of the category. If this job's items all completed but
        /// an earlier job left a failure, the job becomes MigrationComplete and the user
        /// PartialComplete. Both records are then saved.
        /// </summary>
        public void UpdateUserAndUserJobCategoryStatus(bool MarkInProgress, CategoryType CategoryType)
        {
            switch (CategoryType)
            {
                case CategoryType.DriveFile:
                    UserJob.DocumentStatus = MarkInProgress ? MigrationStatus.InProgress : (IsAllUserJobItemCompleted(CategoryType) ? MigrationStatus.MigrationComplete : MigrationStatus.PartialComplete);
                    User.DocumentStatus = MarkInProgress ? MigrationStatus.InProgress : (IsAllItemCompleted(CategoryType) ? MigrationStatus.MigrationComplete : MigrationStatus.PartialComplete);
                    break;
                case CategoryType.Email:
                    UserJob.EmailStatus = MarkInProgress ? MigrationStatus.InProgress : (IsAllUserJobItemCompleted(CategoryType) ? MigrationStatus.MigrationComplete : MigrationStatus.PartialComplete);
                    User.EmailStatus = MarkInProgress ? MigrationStatus.InProgress : (IsAllItemCompleted(CategoryType) ? MigrationStatus.MigrationComplete : MigrationStatus.PartialComplete);
                    break;
                case CategoryType.Calendar:
                    UserJob.CalendarStatus = MarkInProgress ? MigrationStatus.InProgress : (IsAllUserJobItemCompleted(CategoryType) ? MigrationStatus.MigrationComplete : MigrationStatus.PartialComplete);
                    User.CalendarStatus = MarkInProgress ? MigrationStatus.InProgress : (IsAllItemCompleted(CategoryType) ? MigrationStatus.MigrationComplete : MigrationStatus.PartialComplete);
                    break;
                case CategoryType.Contact:
                    UserJob.ContactStatus = MarkInProgress ? MigrationStatus.InProgress : (IsAllUserJobItemCompleted(CategoryType) ? MigrationStatus.MigrationComplete : MigrationStatus.PartialComplete);
                    User.ContactStatus = MarkInProgress ? MigrationStatus.InProgress : (IsAllItemCompleted(CategoryType) ? MigrationStatus.MigrationComplete : MigrationStatus.PartialComplete);
                    break;
            }
            UpdateUser();
            UpdateUserJob();
        }

        /// <summary>
        /// Every stored folder of the category, whatever its status or marking.
        /// </summary>
        public List<Folder> GetFolderItems(CategoryType CategoryType)
        {
            return UserMigrationRepo.FolderRepo.Search(folder => folder.CategoryType == CategoryType).ToList();
        }

        /// <summary>
        /// Only folders marked for migration whose own status is MigrationComplete; these drive the
        /// ByFolder split.
        /// </summary>
        public List<Folder> GetFolderItemsForMigration(CategoryType CategoryType)
        {
            return UserMigrationRepo.FolderRepo.Search(folder => folder.CategoryType == CategoryType && folder.IsMakedForMigration == true && folder.Status == MigrationStatus.MigrationComplete).ToList();
        }

        /// <summary>
        /// An ID of 0 marks a folder not yet stored, which is inserted; any other ID is updated.
        /// </summary>
        public void AddUpdateFolderItem(Folder Folder)
        {
            if (Folder.ID == 0)
            {
                UserMigrationRepo.FolderRepo.Insert(Folder);
            }
            else
            {
                UserMigrationRepo.FolderRepo.Update(Folder);
            }
        }

        /// <summary>
        /// Checks the buffer before the repository, because threads added since the last flush are
        /// not stored yet and a repository lookup alone would miss them.
        /// </summary>
        public Thread GetEmailThread(string sourceThreadID)
        {
            Thread bufferedThread = null;
            lock (ToAddThreadDetails)
            {
                if (ToAddThreadDetails.Count > 0)
                {
                    bufferedThread = ToAddThreadDetails.Where(t => t.SourceThreadID == sourceThreadID).FirstOrDefault();
                }
            }
            if (bufferedThread != null)
            {
                return bufferedThread;
            }
            return UserMigrationRepo.EmailThreadRepo.Search(thread => thread.SourceThreadID == sourceThreadID).FirstOrDefault();
        }

        /// <summary>
        /// Buffers the thread and starts a background flush; GetEmailThread finds it in the buffer
        /// until then.
        /// </summary>
        public void AddEmailThreadItem(Thread emailThread)
        {
            lock (ToAddThreadDetails)
            {
                ToAddThreadDetails.Add(emailThread);
            }
            UpdateUserJobSummaryAsync();
        }

        /// <summary>
        /// Maps a category to its migrated event, and returns UserJob_StatusChanged when no
        /// category, or an unmapped one, is given.
        /// </summary>
        private static ProgressEventName GetProgressEventName(CategoryType? CategoryTypeObj = null)
        {
            if(CategoryTypeObj != null)
            {
                switch (CategoryTypeObj.Value)
                {
                    case CategoryType.Email:
                        return ProgressEventName.Emails_Migrated;
                    case CategoryType.DriveFile:
                        return ProgressEventName.DriveFiles_Migrated;
                    case CategoryType.Contact:
                        return ProgressEventName.Contacts_Migrated;
                    case CategoryType.Calendar:
                        return ProgressEventName.Calendars_Migrated;
                }
            }
            return ProgressEventName.UserJob_StatusChanged;
        }

        public void RaiseProgressEvent(ProgressEventData EventData)
        {
            // Copied to a local first so that an unsubscribe between the null check and the call
            // cannot leave a null delegate.
            ProgressUpdate EventObj = OnProgressUpdate;
            if (EventObj != null)
            {
                EventObj(EventData);
            }
        }

        /// <summary>
        /// Tags the entry with the user's source email and writes it to the per-user log, and to
        /// CommonLogger too when one is given.
        /// </summary>
        public void LogError(LogInformation LogInfo, Exception exception, log4net.ILog CommonLogger)
        {
            LogInfo.UserEmailID = this.User.SourceEmailID;
            LogInfo.WriteErrorLog(exception, Logger);
            if (CommonLogger != null)
                LogInfo.WriteErrorLog(exception, CommonLogger);
        }

        /// <summary>
        /// Same routing as LogError for informational entries.
        /// </summary>
        public void LogInfo(LogInformation LogInfo, log4net.ILog CommonLogger)
        {
            LogInfo.UserEmailID = this.User.SourceEmailID;
            LogInfo.WriteInfoLog(Logger);
            if (CommonLogger != null)
                LogInfo.WriteInfoLog(CommonLogger);
        }

        /// <summary>
        /// Writes one warning per entry in the item's WarningErrors, nothing when there are none;
        /// the item ID falls back to the provider item's own ID when none is given.
        /// </summary>
        public void LogWarningInfo(ProviderItem providerItem, string ItemID, string ContextMessage, log4net.ILog CommonLogger)
        {
            if (providerItem?.WarningErrors?.Count > 0)
            {
                foreach (Error error in providerItem.WarningErrors)
                {
                    LogInformation LogInfo = new LogInformation() { ItemID = (ItemID ?? providerItem.ItemID), Message = $"{ContextMessage} -> {error.ErrorCode}" };
                    LogInfo.UserEmailID = this.User.SourceEmailID;
                    LogInfo.WriteWarningLog(error.ErrorException, Logger);
                    if (CommonLogger != null)
                        LogInfo.WriteWarningLog(error.ErrorException, CommonLogger);
                }
            }
        }



        #endregion
    }
    #endregion
}
