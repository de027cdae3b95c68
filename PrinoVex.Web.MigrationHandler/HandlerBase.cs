/*
 * Runs a migration profile job: the constructor picks an item converter and settings from the
 * runtime types of the source and destination providers, Initialize loads the profile, and Start
 * loads the job and the users marked for migration. Users are fed to a producer-consumer pool, and
 * each consumer validates the user's activation, finds or creates a user job, and walks the
 * configured categories in order. Each category runs a folder pass, then its pending category jobs
 * as queued batches, then a failed-item pass, with the folder, batch and item work left to
 * abstract methods in subclasses. Status and summaries are written back through the repository
 * after each phase, and progress is reported through OnProgressUpdate. FetchUsers separately pages
 * users from a provider, overlapping each page read with the write of the previous page, and Pause
 * and Resume gate that paging through a shared ManualResetEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Web.MigrationHandler
{
  public abstract class HandlerBase : IHandler
  {
    /// <summary>
    /// Set by Start and read by ProcessUser, ProcessUserJob, ProcessUserCategoryJob and
    /// ValidateUser, which run on consumer threads during that Start call.
    /// </summary>
    private HandlerStartParams StartParams;
    /// <summary>
    /// Rejects a second Start on the same instance while one is running; it is cleared in Start's
    /// finally block, so a run that throws still frees the handler.
    /// </summary>
    private bool ExecutionInProgress;
    /// <summary>
    /// Both loggers are created once in the static constructor, before any instance exists.
    /// </summary>
    public static log4net.ILog HandlerLogger;
    public static log4net.ILog ActivationLogger;
    public ConcurrentDictionary<string, string> UserMappingCollection;
    /// <summary>
    /// Holds the most recent activation response; ValidateUser overwrites it for each user it
    /// activates and reads it back right after the request.
    /// </summary>
    public LicenseValidity licenseValidity;

    public long ProfileID { get; private set; }

    public PrinoVex.Web.DataProvider.Model.Migration.Profile Profile { get; private set; }

    public long ProfileJobID { get; private set; }

    public PrinoVex.Web.DataProvider.Model.Migration.ProfileJob ProfileJob { get; private set; }

    public PrinoVex.Web.ProviderFacade.IProviderFacade Source { get; private set; }

    public PrinoVex.Web.ProviderFacade.IProviderFacade Destination { get; private set; }

    public PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter ProviderItemConveter { get; private set; }

    public PrinoVex.Web.DataProvider.IRepository Repository { get; private set; }

    public ModuleMigrationSettings MigrationSettings { get; private set; }

    /// <summary>
    /// Created signaled, so work proceeds until Pause resets it; Start and FetchUsers each replace
    /// it with a new signaled instance. In this class only FetchUsers waits on it.
    /// </summary>
    public ManualResetEvent ManualResetEventObj { get; private set; }

    public event ProgressUpdate OnProgressUpdate;

    public event UserFetch OnSourceUserFecth;

    public event UserFetch OnDeatinationUserFecth;

    public HandlerBase(
      long ProfileID,
      PrinoVex.Web.ProviderFacade.IProviderFacade Source,
      PrinoVex.Web.ProviderFacade.IProviderFacade Destination,
      PrinoVex.Web.DataProvider.IRepository Repository)
    {
      this.ProfileID = ProfileID;
      this.Source = Source;
      this.Destination = Destination;
      this.Repository = Repository;
      // The converter and settings are chosen from the runtime types of the two facades; the pairs
      // are tested in order and the first match wins.
      if (this.Source is PrinoVex.Web.ProviderFacade.GoogleFacade && this.Destination is PrinoVex.Web.ProviderFacade.GoogleFacade)
      {
        this.ProviderItemConveter = (PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter) new PrinoVex.Web.MigrationHandler.Converter.GoogleToGoogle();
        this.MigrationSettings = Settings.GoogleToGoogle;
      }
      else if (this.Source is PrinoVex.Web.ProviderFacade.MicrosoftFacade && this.Destination is PrinoVex.Web.ProviderFacade.MicrosoftFacade)
      {
        this.ProviderItemConveter = (PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter) new PrinoVex.Web.MigrationHandler.Converter.MicrosoftToMicrosoft();
        this.MigrationSettings = Settings.MicrosoftToMicrosoft;
      }
      else if (this.Source is PrinoVex.Web.ProviderFacade.GoogleFacade && this.Destination is PrinoVex.Web.ProviderFacade.MicrosoftFacade)
      {
        this.ProviderItemConveter = (PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter) new PrinoVex.Web.MigrationHandler.Converter.GoogleToMicrosoft();
        this.MigrationSettings = Settings.GoogleToMicrosoft;
      }
      else if (this.Source is PrinoVex.Web.ProviderFacade.MicrosoftFacade && this.Destination is PrinoVex.Web.ProviderFacade.GoogleFacade)
      {
        this.ProviderItemConveter = (PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter) new PrinoVex.Web.MigrationHandler.Converter.MicrosoftToGoogle();
        this.MigrationSettings = Settings.MicrosoftToGoogle;
      }
      else if (this.Source is PrinoVex.Web.ProviderFacade.MicrosoftFacade && this.Destination is PrinoVex.Web.ProviderFacade.FileSystemFacade)
      {
        this.ProviderItemConveter = (PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter) new PrinoVex.Web.MigrationHandler.Converter.MicrosoftToFileSystem();
        this.MigrationSettings = Settings.MicrosoftToFileSystem;
      }
      else if (this.Source is PrinoVex.Web.ProviderFacade.MicrosoftExchangeFacade && this.Destination is PrinoVex.Web.ProviderFacade.MicrosoftFacade)
      {
        this.ProviderItemConveter = (PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter) new PrinoVex.Web.MigrationHandler.Converter.ExchangeToO365();
        this.MigrationSettings = Settings.ExchageToO365;
      }
      else if (this.Source is PrinoVex.Web.ProviderFacade.LotusNotesFacade && this.Destination is PrinoVex.Web.ProviderFacade.MicrosoftFacade)
      {
        this.ProviderItemConveter = (PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter) new PrinoVex.Web.MigrationHandler.Converter.LotusNotesToMicrosoft();
        this.MigrationSettings = Settings.LotusNotesToMicrosoft;
      }
      else if (this.Source is PrinoVex.Web.ProviderFacade.ImapFacade && this.Destination is PrinoVex.Web.ProviderFacade.GoogleFacade)
      {
        this.ProviderItemConveter = (PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter) new PrinoVex.Web.MigrationHandler.Converter.ImapToGoogle();
        this.MigrationSettings = Settings.ImapToGoogle;
      }
      else
      {
        // The last pair is tested in negated form: for any combination not listed above, the
        // constructor returns with ProviderItemConveter and MigrationSettings both unassigned.
        if (!(this.Source is PrinoVex.Web.ProviderFacade.GoogleFacade) || !(this.Destination is PrinoVex.Web.ProviderFacade.FileSystemFacade))
          return;
        this.ProviderItemConveter = (PrinoVex.Web.MigrationHandler.Converter.IProviderItemConveter) new PrinoVex.Web.MigrationHandler.Converter.GoogleToFileSystem();
        this.MigrationSettings = Settings.GoogleToFileSystem;
      }
    }

    /// <summary>
    /// A null return marks the folder job Completed and any error marks it Failed, and only a
    /// Completed folder job lets the batch phase of that category run.
    /// </summary>
    protected abstract Web.Common.Error ProcessCategoryFolders(CategoryJobExecutionContext Context);

    protected abstract Web.Common.Error ProcessCategoryMain(BatchExecutionContext Context);

    /// <summary>
    /// T is the item type that matches the job's category, picked in ProcessCategoryJobMain; the
    /// context carries the shared producer-consumer on which queued batches run.
    /// </summary>
    protected abstract Web.Common.Error ProcessCategoryInBatchs<T>(CategoryJobExecutionContext Context);

    /// <summary>
    /// Called by ProcessCategoryJobFailedItems after its consumer has started and before
    /// AddingCompleted, so batches queued on Context.ProducerConsumer are drained before the job's
    /// status is set.
    /// </summary>
    protected abstract Web.Common.Error ProcessCategoryRetryInBatchs(CategoryJobExecutionContext Context);

    protected abstract Web.Common.Error ProcessDocumentItem(ItemContext ItemContextObj, ExecutionContext Context, ref Task<Web.Common.Error> WriteEmailTask);

    protected abstract Web.Common.Error ProcessEmailItem(ItemContext ItemContextObj, ExecutionContext Context, ref Task<Web.Common.Error> WriteEmailTask);

    protected abstract Web.Common.Error ProcessContactItem(ItemContext ItemContextObj, ExecutionContext Context, ref Task<Web.Common.Error> WriteEmailTask);

    protected abstract Web.Common.Error ProcessCalendarItem(ItemContext ItemContextObj, ExecutionContext Context, ref Task<Web.Common.Error> WriteEmailTask);

    /// <summary>
    /// Loads the profile by ProfileID; it must run before Start, which filters jobs by Profile.ID,
    /// and before any user is processed, since ProcessUser and ProcessUserJob read Profile. Returns
    /// this so the call can be chained after construction.
    /// </summary>
    public IHandler Initialize()
    {
      this.Profile = this.Repository.MasterMigrationRepo.ProfileRepo.GetByID(this.ProfileID);
      if (this.Profile == null)
        throw new Exception("Given Profile not found");
      return this;
    }

    /// <summary>
    /// Pause and Resume only toggle the event; a worker blocks at its next WaitOne, not at once.
    /// </summary>
    public void Pause() => this.ManualResetEventObj.Reset();

    public void Resume() => this.ManualResetEventObj.Set();

    public void Stop() => throw new NotSupportedException();

    public void Start(HandlerStartParams HandlerStartParams)
    {
      if (this.ExecutionInProgress)
        throw new Exception("Other Execution is In Progress");
      if (HandlerStartParams.FailedItemsRetry)
        this.WriteLog(null, new Web.Common.LogInformation()
        {
          FunctionName = nameof (Start),
          Message = " FailedItemsRetry Parameter set to true"
        }, false);
      if (HandlerStartParams.IgnoreStartDateOffSet)
        this.WriteLog(null, new Web.Common.LogInformation()
        {
          FunctionName = nameof (Start),
          Message = " IgnoreStartDateOffSet Parameter set to true"
        }, false);
      // Parameters are stored before the user pool starts because consumer threads read
      // StartParams throughout the run.
      this.StartParams = HandlerStartParams;
      // A fresh signaled event is made per run, so a pause left over from an earlier run or fetch
      // does not block this one.
      this.ManualResetEventObj = new ManualResetEvent(true);
      List<PrinoVex.Web.DataProvider.Model.Migration.User> user_List = null;
      this.ExecutionInProgress = true;
      try
      {
        this.ProfileJobID = HandlerStartParams.ProfileJobID;
        // Only a job of this profile whose status is below Completed is accepted, so a finished
        // job cannot be started again; no match throws, and the catch below logs it.
        this.ProfileJob = this.Repository.MasterMigrationRepo.ProfileJobRepo.Search(job => job.ProfileID == this.Profile.ID && job.ID == HandlerStartParams.ProfileJobID && job.Status < PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed).FirstOrDefault<PrinoVex.Web.DataProvider.Model.Migration.ProfileJob>();
        if (this.ProfileJob == null)
          throw new Exception("Given Profile Job not found");
        // The converter gets every user and group in the repository before any user is processed,
        // not only the users in this run.
        this.ProviderItemConveter.UserCollection = this.Repository.MasterMigrationRepo.UserRepo.GetAll().ToList<PrinoVex.Web.DataProvider.Model.Migration.User>();
        this.ProviderItemConveter.GroupCollection = this.Repository.MasterMigrationRepo.GroupRepo.GetAll().ToList<PrinoVex.Web.DataProvider.Model.Migration.Group>();
        // With a non-empty UserIDList only IDs that are also marked for migration run; a null or
        // empty list means every marked user. OrderByDescending on a bool puts MarkedAsImportant
        // users first, so they enter the pool ahead of the rest. Example: IDs {4, 9} where only 9
        // is marked yields just user 9.
        if (HandlerStartParams.UserIDList != null && HandlerStartParams.UserIDList.Length != 0)
          user_List = this.Repository.MasterMigrationRepo.UserRepo.Search(User => User.MarkedForMigrate && ((IEnumerable<long>) HandlerStartParams.UserIDList).Contains<long>(User.ID)).OrderByDescending<PrinoVex.Web.DataProvider.Model.Migration.User, bool>(user => user.MarkedAsImportant).ToList<PrinoVex.Web.DataProvider.Model.Migration.User>();
        else
          user_List = this.Repository.MasterMigrationRepo.UserRepo.Search(User => User.MarkedForMigrate).OrderByDescending<PrinoVex.Web.DataProvider.Model.Migration.User, bool>(user => user.MarkedAsImportant).ToList<PrinoVex.Web.DataProvider.Model.Migration.User>();
        this.RaiseProgressEvent(new ProgressEventData()
        {
          EventName = ProgressEventName.ProfileJob_Started,
          ProfileID = this.ProfileJobID.ToString()
        });
        // With no users the job status is left unchanged, but ProfileJob_Completed is still
        // raised.
        if (user_List != null && user_List.Count > 0)
        {
          this.WriteLog(null, new Web.Common.LogInformation()
          {
            FunctionName = nameof (Start),
            Message = "Number of Entries in UserList = " + user_List.Count<PrinoVex.Web.DataProvider.Model.Migration.User>()
          }, false);
          this.ProfileJob.Status = PrinoVex.Web.DataProvider.Model.MigrationStatus.Processing;
          this.Repository.MasterMigrationRepo.ProfileJobRepo.Update(this.ProfileJob);
          // Blocks until every user has been handled by the pool.
          this.ProcessUserList(user_List);
          bool allUserJobsCompleted = true;
          // The job is Completed only if every user job of this profile job is Completed; the loop
          // stops at the first that is not. With no user jobs the flag stays true. Example:
          // statuses Completed and CompletedWithError give CompletedWithError.
          foreach (PrinoVex.Web.DataProvider.Model.Migration.UserJob userJob in this.Repository.MasterMigrationRepo.UserJobRepo.Search(UserJob => UserJob.ProfileJobID == this.ProfileJob.ID).ToList<PrinoVex.Web.DataProvider.Model.Migration.UserJob>())
          {
            if (allUserJobsCompleted && userJob.OverallStatus != PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed)
            {
              allUserJobsCompleted = false;
              break;
            }
          }
          this.ProfileJob.Status = allUserJobsCompleted ? PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed : PrinoVex.Web.DataProvider.Model.MigrationStatus.CompletedWithError;
          this.Repository.MasterMigrationRepo.ProfileJobRepo.Update(this.ProfileJob);
        }
        this.RaiseProgressEvent(new ProgressEventData()
        {
          EventName = ProgressEventName.ProfileJob_Completed,
          ProfileID = this.ProfileJobID.ToString()
        });
      }
      catch (Exception ex)
      {
        // An exception anywhere above skips ProfileJob_Completed and the final status update; it
        // is logged and not rethrown to the caller.
        this.WriteLog(ex, new Web.Common.LogInformation()
        {
          FunctionName = "Start",
          Message = "Error Processing User list"
        });
      }
      finally
      {
        this.ExecutionInProgress = false;
      }
    }

    private void ProcessUserList(List<PrinoVex.Web.DataProvider.Model.Migration.User> User_List)
    {
      try
      {
        // At most MigrationSettings.ConcurrentUsers calls of ProcessUser run at once, one user per
        // work item.
        Web.Common.ProducerConsumer<PrinoVex.Web.DataProvider.Model.Migration.User> ProducerConsummer = new Web.Common.ProducerConsumer<PrinoVex.Web.DataProvider.Model.Migration.User>("User List ", this.MigrationSettings.ConcurrentUsers, new Web.Common.ProducerConsumer<PrinoVex.Web.DataProvider.Model.Migration.User>.ConsumerFunction(this.ProcessUser));
        // Consumers start before any item is added, so early users are processed while later ones
        // are still being queued.
        ProducerConsummer.StartConsumer();
        foreach (PrinoVex.Web.DataProvider.Model.Migration.User User in User_List)
          ProducerConsummer.AddItem(User);
        ProducerConsummer.AddingCompleted();
        ProducerConsummer.WaitToFinish();
      }
      catch (Exception ex)
      {
        this.WriteLog(ex, new Web.Common.LogInformation()
        {
          FunctionName = nameof (ProcessUserList),
          Message = "Error processing  UserList"
        });
      }
    }

    private void ProcessUser(PrinoVex.Web.DataProvider.Model.Migration.User User)
    {
      try
      {
        // A user failing activation gets OverallStatus Completed and an ActivationFailed event,
        // and no user job is created or run for it.
        if (!this.ValidateUser(User))
        {
          this.WriteLog((Exception) null, new Web.Common.LogInformation()
          {
            FunctionName = nameof (ProcessUser),
            UserEmailID = User.SourceEmailID,
            Message = "User validation failed"
          });
          User.OverallStatus = PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed;
          this.Repository.MasterMigrationRepo.UserRepo.Update(User);
          this.RaiseProgressEvent(new ProgressEventData()
          {
            EventName = ProgressEventName.User_ActivationFailed,
            User = User
          });
        }
        else
        {
          this.WriteLog((Exception) null, new Web.Common.LogInformation()
          {
            FunctionName = nameof (ProcessUser),
            UserEmailID = User.SourceEmailID,
            Message = "Processing user job STARTED :" + User.SourceEmailID + " ----> " + User.DestinationEmailID
          }, false);
          // Reuses an unfinished user job of this user in the current profile job, which lets an
          // interrupted run pick it up again.
          PrinoVex.Web.DataProvider.Model.Migration.UserJob userJob = this.Repository.MasterMigrationRepo.UserJobRepo.Search(job => job.UserID == User.ID && job.ProfileJobID == this.ProfileJob.ID && job.OverallStatus < PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed).FirstOrDefault<PrinoVex.Web.DataProvider.Model.Migration.UserJob>();
          if (this.StartParams.FailedItemsRetry)
          {
            PrinoVex.Web.DataProvider.Model.Migration.MigrationSummary summary = User.Summary;
            // In retry mode a user is skipped when its summary exists and all four failed counts
            // are exactly zero. A null category summary makes its ?.FailedCount null, which does
            // not equal 0, so the user is not skipped. Example: Email 0, Contact 0, Calendar 0,
            // Document 2 runs; all zero returns early, and the finally block still logs the end.
            if (summary != null && summary.Email?.FailedCount == 0L && summary.Contact?.FailedCount == 0L && summary.Calendar?.FailedCount == 0L && summary.Document?.FailedCount == 0L)
              return;
          }
          PrinoVex.Web.DataProvider.Model.MigrationType migrationType;
          if (userJob == null)
          {
            // Any finished job for this user in any profile job makes the new job Subsequent;
            // otherwise it is Initial. The new job copies the profile job's From and To range and
            // starts Queued.
            List<PrinoVex.Web.DataProvider.Model.Migration.UserJob> finishedUserJobs = this.Repository.MasterMigrationRepo.UserJobRepo.Search(job => job.UserID == User.ID && job.OverallStatus >= PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed).ToList<PrinoVex.Web.DataProvider.Model.Migration.UserJob>();
            if (finishedUserJobs.Count != 0)
              migrationType = PrinoVex.Web.DataProvider.Model.MigrationType.Subsequent;
            else
              migrationType = PrinoVex.Web.DataProvider.Model.MigrationType.Initial;
            userJob = new PrinoVex.Web.DataProvider.Model.Migration.UserJob()
            {
              EmailID = User.SourceEmailID,
              ProfileJobID = this.ProfileJob.ID,
              From = this.ProfileJob.From,
              To = this.ProfileJob.To,
              OverallStatus = PrinoVex.Web.DataProvider.Model.MigrationStatus.Queued,
              JobType = migrationType,
              UserID = User.ID
            };
            // Insert calls from the concurrent ProcessUser threads are serialized on the
            // repository object; the other writes in this method do not take this lock.
            lock (this.Repository.MasterMigrationRepo.UserJobRepo)
              this.Repository.MasterMigrationRepo.UserJobRepo.Insert(userJob);
          }
          Web.Common.LogInformation logInformation = new Web.Common.LogInformation();
          logInformation.FunctionName = "ProcessUser";
          logInformation.Message = "\r\nSource ID:- " + User.SourceEmailID + "\r\nDestination ID:- " + User.DestinationEmailID + "\r\nJob Type :- " + userJob.JobType;
          this.WriteLog(null, logInformation);
          if (userJob != null && userJob.OverallStatus < PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed)
          {
            // The user context gets per-user services from each facade, looked up by the source
            // and destination addresses, plus the IgnoreStartDateOffSet flag from the start
            // parameters.
            UserContext UserContextObj = new UserContext(this.Profile, User, userJob.ID, this.MigrationSettings, this.Source.GetUserService(User.SourceEmailID), this.Destination.GetUserService(User.DestinationEmailID), this.StartParams.IgnoreStartDateOffSet);
            // Adding the delegate copies the handler's current subscriber list; handlers attached
            // to this handler later are not added to the user context.
            UserContextObj.OnProgressUpdate += this.OnProgressUpdate;
            UserContextObj.Initialize();
            this.ProcessUserJob(UserContextObj);
          }
        }
      }
      catch (Exception ex)
      {
        this.WriteLog(ex, new Web.Common.LogInformation()
        {
          FunctionName = nameof (ProcessUser),
          UserEmailID = User.SourceEmailID,
          Message = "Error occurred during  processing user job for" + User.SourceEmailID + " ----> " + User.DestinationEmailID
        });
      }
      finally
      {
        // Runs on every path, including the retry early return, a failed validation and
        // exceptions.
        this.WriteLog(null, new Web.Common.LogInformation()
        {
          FunctionName = nameof (ProcessUser),
          UserEmailID = User.SourceEmailID,
          Message = "Processing user job END :" + User.SourceEmailID + " ----> " + User.DestinationEmailID
        }, false);
      }
    }

    public void ProcessUserJob(UserContext UserContextObj)
    {
      try
      {
        // A job already at or past Completed is left untouched; ProcessUser only calls this for
        // jobs below Completed, but this method is public and keeps its own guard.
        if (UserContextObj.UserJob.OverallStatus >= PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed)
          return;
        // User and job are both marked Processing and stored before any category work, so the
        // stored state shows the run in progress even if it stops part way.
        UserContextObj.User.OverallStatus = PrinoVex.Web.DataProvider.Model.MigrationStatus.Processing;
        UserContextObj.UpdateUser();
        UserContextObj.UserJob.OverallStatus = PrinoVex.Web.DataProvider.Model.MigrationStatus.Processing;
        UserContextObj.UserJob.ProcessStartedOn = DateTime.Now;
        UserContextObj.UpdateUserJob();
        this.RaiseProgressEvent(new ProgressEventData()
        {
          EventName = ProgressEventName.UserJob_Started,
          User = UserContextObj.User
        });
        // Category names are matched as exact strings; a name outside the four cases does nothing.
        // Retry mode uses its own order from the start parameters.
        foreach (string categoryName in this.StartParams.FailedItemsRetry ? this.StartParams.FailedItemsCategoryOrder : this.MigrationSettings.CategoryOrder)
        {
          try
          {
            switch (categoryName)
            {
              case "Calendar":
                // A category runs only when the profile selects it and the migration settings for
                // this provider pair mark it applicable; the status updates before and after
                // bracket its run.
                if (this.Profile.MigrationOptions.Calendar.MarkedForMigration && this.MigrationSettings.Calendar.IsApplicable)
                {
                  UserContextObj.UpdateUserAndUserJobCategoryStatus(true, PrinoVex.Web.DataProvider.Model.CategoryType.Calendar);
                  List<PrinoVex.Web.DataProvider.Model.User.CategoryJob> CategoryJobDetailsListAll;
                  this.ProcessUserCategoryJob(PrinoVex.Web.DataProvider.Model.CategoryType.Calendar, UserContextObj, this.MigrationSettings.Calendar, out CategoryJobDetailsListAll);
                  UserContextObj.UpdateUserAndUserJobCategoryStatus(false, PrinoVex.Web.DataProvider.Model.CategoryType.Calendar);
                  break;
                }
                break;
              case "Contact":
                if (this.Profile.MigrationOptions.Contact.MarkedForMigration && this.MigrationSettings.Contact.IsApplicable)
                {
                  UserContextObj.UpdateUserAndUserJobCategoryStatus(true, PrinoVex.Web.DataProvider.Model.CategoryType.Contact);
                  List<PrinoVex.Web.DataProvider.Model.User.CategoryJob> CategoryJobDetailsListAll;
                  this.ProcessUserCategoryJob(PrinoVex.Web.DataProvider.Model.CategoryType.Contact, UserContextObj, this.MigrationSettings.Contact, out CategoryJobDetailsListAll);
                  UserContextObj.UpdateUserAndUserJobCategoryStatus(false, PrinoVex.Web.DataProvider.Model.CategoryType.Contact);
                  break;
                }
                break;
              case "Document":
                if (this.Profile.MigrationOptions.Document.MarkedForMigration && this.MigrationSettings.Document.IsApplicable)
                {
                  UserContextObj.UpdateUserAndUserJobCategoryStatus(true, PrinoVex.Web.DataProvider.Model.CategoryType.Document);
                  List<PrinoVex.Web.DataProvider.Model.User.CategoryJob> CategoryJobDetailsListAll;
                  this.ProcessUserCategoryJob(PrinoVex.Web.DataProvider.Model.CategoryType.Document, UserContextObj, this.MigrationSettings.Document, out CategoryJobDetailsListAll);
                  UserContextObj.UpdateUserAndUserJobCategoryStatus(false, PrinoVex.Web.DataProvider.Model.CategoryType.Document);
                  break;
                }
                break;
              case "Email":
                if (this.Profile.MigrationOptions.Email.MarkedForMigration && this.MigrationSettings.Email.IsApplicable)
                {
                  UserContextObj.UpdateUserAndUserJobCategoryStatus(true, PrinoVex.Web.DataProvider.Model.CategoryType.Email);
                  List<PrinoVex.Web.DataProvider.Model.User.CategoryJob> CategoryJobDetailsListAll;
                  this.ProcessUserCategoryJob(PrinoVex.Web.DataProvider.Model.CategoryType.Email, UserContextObj, this.MigrationSettings.Email, out CategoryJobDetailsListAll);
                  UserContextObj.UpdateUserAndUserJobCategoryStatus(false, PrinoVex.Web.DataProvider.Model.CategoryType.Email);
                  break;
                }
                break;
            }
          }
          catch (Exception ex)
          {
            // A failure in one category is logged and the loop moves to the next, so one bad
            // category does not stop the others.
            UserContextObj.LogError(new Web.Common.LogInformation()
            {
              ItemID = null,
              CategoryType = categoryName,
              Message = "ProcessUserJob() : CategoryType iteration = " + categoryName
            }, ex, HandlerBase.HandlerLogger);
          }
        }
        UserContextObj.UpdateUserJobSummary();
        // The job's status comes from IsAllUserJobItemCompleted and the user's from
        // IsAllItemCompleted, two separate checks whose results are stored independently.
        UserContextObj.UserJob.OverallStatus = UserContextObj.IsAllUserJobItemCompleted() ? PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed : PrinoVex.Web.DataProvider.Model.MigrationStatus.CompletedWithError;
        UserContextObj.UserJob.ProcessCompletedOn = DateTime.Now;
        UserContextObj.UpdateUserJob();
        UserContextObj.User.OverallStatus = UserContextObj.IsAllItemCompleted() ? PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed : PrinoVex.Web.DataProvider.Model.MigrationStatus.CompletedWithError;
        UserContextObj.UpdateUser();
        this.RaiseProgressEvent(new ProgressEventData()
        {
          EventName = UserContextObj.UserJob.OverallStatus == PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed ? ProgressEventName.UserJob_Completed : ProgressEventName.UserJob_CompletedWithError,
          User = UserContextObj.User
        });
        // The assignment above always sets one of these two values, so whenever no exception
        // occurs before this point the summary is sent for the user.
        if (UserContextObj.User.OverallStatus.Equals((object) PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed) || UserContextObj.User.OverallStatus.Equals((object) PrinoVex.Web.DataProvider.Model.MigrationStatus.CompletedWithError))
          this.UpdatedSummery(UserContextObj.User);
      }
      catch (Exception ex)
      {
        UserContextObj.LogError(new Web.Common.LogInformation()
        {
          FunctionName = "ProcessUserJob",
          Message = "Error Processing User Job  "
        }, ex, HandlerBase.HandlerLogger);
      }
    }

    private Web.Common.Error ProcessUserCategoryJob(
      PrinoVex.Web.DataProvider.Model.CategoryType CategoryType,
      UserContext UserContextObj,
      ModuleMigrationOptions ModuleMigrationOptions,
      out List<PrinoVex.Web.DataProvider.Model.User.CategoryJob> CategoryJobDetailsListAll)
    {
      // Normal mode runs three phases for one category: the folder job, then the pending category
      // jobs as concurrent batches, then a failed-item pass; retry mode runs only the failed-item
      // pass. Summaries are refreshed after each phase, and failures are logged through the user
      // context.
      Web.Common.Error error = null;
      CategoryJobDetailsListAll = new List<PrinoVex.Web.DataProvider.Model.User.CategoryJob>();
      try
      {
        if (this.StartParams.FailedItemsRetry)
        {
          // Retry mode skips folder and batch work and only reprocesses failed items in a new
          // category job.
          PrinoVex.Web.DataProvider.Model.User.CategoryJob categoryJob = UserContextObj.CreateCategoryJobForFailedItemProcessing(CategoryType);
          this.ProcessCategoryJobFailedItems(new CategoryJobExecutionContext(UserContextObj, UserContextObj.Source, UserContextObj.Destination, categoryJob), ModuleMigrationOptions);
          UserContextObj.UpdateUserJobSummary();
          UserContextObj.UpdateUserCategorySummary(CategoryType);
        }
        else
        {
          PrinoVex.Web.DataProvider.Model.User.CategoryJob categoryJob = UserContextObj.CreateCategoryJobForFolderProcessing(CategoryType);
          this.ProcessCategoryJobFolders(new CategoryJobExecutionContext(UserContextObj, UserContextObj.Source, UserContextObj.Destination, categoryJob), ModuleMigrationOptions);
          UserContextObj.UpdateUserJobSummary();
          UserContextObj.UpdateUserCategorySummary(CategoryType);
          // The batch phase runs only when the folder pass ended Completed; a Failed folder job
          // ends this category here.
          if (categoryJob.Status == PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed)
          {
            List<PrinoVex.Web.DataProvider.Model.User.CategoryJob> categoryJobList = UserContextObj.GetCategoryJobs(CategoryType, true);
            // Jobs from GetCategoryJobs are filtered to those below Completed, so jobs finished in
            // an earlier run are not repeated.
            List<PrinoVex.Web.DataProvider.Model.User.CategoryJob> pendingCategoryJobs = categoryJobList.FindAll(C => C.Status < PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed);
            // With no pending jobs the else branch logs an error and the failed-item pass is
            // skipped.
            if (pendingCategoryJobs != null && pendingCategoryJobs.Count > 0)
            {
              // One processor per user and category, with ModuleMigrationOptions.ConcurrentJobs
              // consumers, is shared by all pending jobs so their batches run in one pool.
              Web.Common.ProducerConsumer<BatchExecutionContext> CategoryBatchExecutionProcessor = new Web.Common.ProducerConsumer<BatchExecutionContext>(UserContextObj.User.SourceEmailID + " : " + CategoryType.ToString() + " Category Job Items ", ModuleMigrationOptions.ConcurrentJobs, new Web.Common.ProducerConsumer<BatchExecutionContext>.ConsumerFunction(this.ProcessCategoryJobMainEx));
              CategoryBatchExecutionProcessor.StartConsumer();
              foreach (PrinoVex.Web.DataProvider.Model.User.CategoryJob CategoryJob in pendingCategoryJobs)
              {
                // Once any batch has queued an error, the remaining jobs are not started; batches
                // already queued still finish.
                if (CategoryBatchExecutionProcessor.ErrorQueue.Count == 0)
                  this.ProcessCategoryJobMain(UserContextObj, CategoryJob, CategoryBatchExecutionProcessor);
              }
              CategoryBatchExecutionProcessor.AddingCompleted();
              CategoryBatchExecutionProcessor.WaitToFinish();
              UserContextObj.UpdateUserJobSummary();
              UserContextObj.UpdateUserCategorySummary(CategoryType);
              // After all batches finish, a failed-item pass runs in a new category job with its
              // own processor.
              CategoryJobExecutionContext Context = new CategoryJobExecutionContext(UserContextObj, UserContextObj.Source, UserContextObj.Destination, UserContextObj.CreateCategoryJobForFailedItemProcessing(CategoryType));
              this.ProcessCategoryJobFailedItems(Context, ModuleMigrationOptions);
              UserContextObj.UpdateUserJobSummary();
              UserContextObj.UpdateUserCategorySummary(CategoryType);
            }
            else
              UserContextObj.LogError(new Web.Common.LogInformation()
              {
                FunctionName = nameof (ProcessUserCategoryJob),
                CategoryType = CategoryType.ToString(),
                Message = "HandlerBase-> : CategoryJobDetailsList is null"
              }, new Exception("CategoryJobDetailsList is null"), HandlerBase.HandlerLogger);
          }
        }
      }
      catch (Exception ex)
      {
        UserContextObj.LogError(new Web.Common.LogInformation()
        {
          CategoryType = CategoryType.ToString(),
          Message = "ProcessUserCategoryJob() "
        }, ex, HandlerBase.HandlerLogger);
      }
      return error;
    }

    /// <summary>
    /// Consumer callback for every category processor: each queued BatchExecutionContext names its
    /// own routine in CategoryMainProcessingFunction, so one pool can run different kinds of
    /// batches.
    /// </summary>
    private void ProcessCategoryJobMainEx(BatchExecutionContext Context)
    {
      Context.CategoryMainProcessingFunction(Context);
    }

    private void ProcessCategoryJobMain(
      UserContext UserContextObj,
      PrinoVex.Web.DataProvider.Model.User.CategoryJob CategoryJob,
      Web.Common.ProducerConsumer<BatchExecutionContext> CategoryBatchExecutionProcessor)
    {
      try
      {
        // The context carries the shared processor so the subclass's batch method can queue work
        // onto it.
        CategoryJobExecutionContext Context = new CategoryJobExecutionContext(UserContextObj, UserContextObj.Source, UserContextObj.Destination, CategoryJob)
        {
          ProducerConsumer = CategoryBatchExecutionProcessor
        };
        // Only a job not yet Processing gets a new start time, so a job resumed from an earlier
        // run keeps its first ProcessStartedOn; RunCount rises on every attempt.
        if (CategoryJob.Status < PrinoVex.Web.DataProvider.Model.MigrationStatus.Processing)
        {
          CategoryJob.ProcessStartedOn = DateTime.Now;
          CategoryJob.Status = PrinoVex.Web.DataProvider.Model.MigrationStatus.Processing;
        }
        ++CategoryJob.RunCount;
        UserContextObj.UpdateCategoryJob(CategoryJob);
        // The category type picks the item type for the generic batch method; this method sets no
        // final status, which for batched jobs OnProcessCategortJobBacthCompleted sets.
        switch (CategoryJob.CategoryType)
        {
          case PrinoVex.Web.DataProvider.Model.CategoryType.Document:
            this.ProcessCategoryInBatchs<Web.Common.DocumentItem>(Context);
            break;
          case PrinoVex.Web.DataProvider.Model.CategoryType.Email:
            this.ProcessCategoryInBatchs<Web.Common.EmailItem>(Context);
            break;
          case PrinoVex.Web.DataProvider.Model.CategoryType.Calendar:
            this.ProcessCategoryInBatchs<Web.Common.CalendarItem>(Context);
            break;
          case PrinoVex.Web.DataProvider.Model.CategoryType.Contact:
            this.ProcessCategoryInBatchs<Web.Common.ContactItem>(Context);
            break;
        }
      }
      catch (Exception ex)
      {
        UserContextObj.LogError(new Web.Common.LogInformation()
        {
          ItemID = null,
          CategoryType = CategoryJob.CategoryType.ToString(),
          Message = "ProcessCategortJob= "
        }, ex, HandlerBase.HandlerLogger);
      }
    }

    private void ProcessCategoryJobFailedItems(
      CategoryJobExecutionContext Context,
      ModuleMigrationOptions ModuleMigrationOptions)
    {
      try
      {
        // Each call makes its own processor and stores it on the context, replacing any the
        // context held; the consumer starts before ProcessCategoryRetryInBatchs queues anything.
        Context.ProducerConsumer = new Web.Common.ProducerConsumer<BatchExecutionContext>(Context.UserContext.User.SourceEmailID + " : " + Context.CategoryJob.CategoryType.ToString() + " Category Job Failed Items ", ModuleMigrationOptions.ConcurrentJobs, new Web.Common.ProducerConsumer<BatchExecutionContext>.ConsumerFunction(this.ProcessCategoryJobMainEx));
        Context.ProducerConsumer.StartConsumer();
        // Unlike ProcessCategoryJobMain, the start time is reset on every call.
        Context.CategoryJob.ProcessStartedOn = DateTime.Now;
        Context.CategoryJob.Status = PrinoVex.Web.DataProvider.Model.MigrationStatus.Processing;
        ++Context.CategoryJob.RunCount;
        Context.UserContext.UpdateCategoryJob(Context.CategoryJob);
        this.ProcessCategoryRetryInBatchs(Context);
        Context.ProducerConsumer.AddingCompleted();
        Context.ProducerConsumer.WaitToFinish();
        Context.CategoryJob.ProcessCompletedOn = DateTime.Now;
        Web.Common.Error Error = null;
        // Only the first queued error is kept on the job, and any error makes the status Failed.
        // Example: three batches with two errors store one error and Failed; none stores null and
        // Completed.
        if (Context.ProducerConsumer.ErrorQueue.Count<Web.Common.Error>() > 0)
          Context.ProducerConsumer.ErrorQueue.TryDequeue(out Error);
        Context.CategoryJob.Error = Error;
        Context.CategoryJob.Status = Error == null ? PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed : PrinoVex.Web.DataProvider.Model.MigrationStatus.Failed;
        Context.UserContext.UpdateCategoryJob(Context.CategoryJob);
      }
      catch (Exception ex)
      {
        Context.UserContext.LogError(new Web.Common.LogInformation()
        {
          FunctionName = "ProcessCategoryJobFaileItems",
          CategoryType = Context.CategoryJob.CategoryType.ToString(),
          Message = ex.Message
        }, ex, HandlerBase.HandlerLogger);
      }
    }

    private void ProcessCategoryJobFolders(
      CategoryJobExecutionContext Context,
      ModuleMigrationOptions ModuleMigrationOptions)
    {
      try
      {
        // The folder pass runs synchronously on the calling thread; no processor is created.
        Context.CategoryJob.ProcessStartedOn = DateTime.Now;
        Context.CategoryJob.Status = PrinoVex.Web.DataProvider.Model.MigrationStatus.Processing;
        ++Context.CategoryJob.RunCount;
        Context.UserContext.UpdateCategoryJob(Context.CategoryJob);
        Web.Common.Error errorObj = this.ProcessCategoryFolders(Context);
        Context.CategoryJob.ProcessCompletedOn = DateTime.Now;
        Context.CategoryJob.Error = errorObj;
        // A null result marks the job Completed and any error marks it Failed; an exception skips
        // this and leaves the job stored as Processing.
        Context.CategoryJob.Status = errorObj == null ? PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed : PrinoVex.Web.DataProvider.Model.MigrationStatus.Failed;
        Context.UserContext.UpdateCategoryJob(Context.CategoryJob);
      }
      catch (Exception ex)
      {
        Context.UserContext.LogError(new Web.Common.LogInformation()
        {
          FunctionName = "ProcessCategortFaileItems",
          CategoryType = Context.CategoryJob.CategoryType.ToString(),
          Message = ex.Message
        }, ex, HandlerBase.HandlerLogger);
      }
    }

    private bool AllCategoryJobsCompleted(
      List<PrinoVex.Web.DataProvider.Model.User.CategoryJob> CategoryJobDetailsList)
    {
      // True when every job is exactly Completed; an empty list gives true since both counts are
      // 0.
      return CategoryJobDetailsList.Where<PrinoVex.Web.DataProvider.Model.User.CategoryJob>(CategoryJob => CategoryJob.Status == PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed).ToList<PrinoVex.Web.DataProvider.Model.User.CategoryJob>().Count == CategoryJobDetailsList.Count;
    }

    private bool AllCategoryJobsCompletedWithError(
      List<PrinoVex.Web.DataProvider.Model.User.CategoryJob> CategoryJobDetailsList)
    {
      // Counts any status at or above Completed, relying on the enum ordering that the other
      // status comparisons in this class also use; an empty list gives true.
      return CategoryJobDetailsList.Where<PrinoVex.Web.DataProvider.Model.User.CategoryJob>(CategoryJob => CategoryJob.Status >= PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed).ToList<PrinoVex.Web.DataProvider.Model.User.CategoryJob>().Count == CategoryJobDetailsList.Count;
    }

    private bool ValidateUser(PrinoVex.Web.DataProvider.Model.Migration.User user)
    {
      try
      {
        // An already activated user passes without a network call; otherwise the activation
        // service decides and the result is stored on the user.
        if (!user.ActivationState.Equals((object) PrinoVex.Web.DataProvider.Model.ActivationStatus.Activated))
        {
          string str = "https://licensing.example/api/License/activate?ProductID=270&ActivationCode=" + this.StartParams.ActivationCode;
          using (WebClient webClient = new WebClient())
          {
            // The body is a JSON object of the source address twice, the destination address, and
            // the start parameters' Source and Destination values; the activation code goes in the
            // query string.
            string data = Newtonsoft.Json.JsonConvert.SerializeObject((object) new SerializableKeyValuePair<string, string, string, string, string>(user.SourceEmailID, user.SourceEmailID, user.DestinationEmailID, this.StartParams.Source, this.StartParams.Destination));
            webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
            this.licenseValidity = Newtonsoft.Json.JsonConvert.DeserializeObject<LicenseValidity>(webClient.UploadString(str, "POST", data));
            // The activation ID is stored first, then the user is updated again with the state,
            // giving two writes per activation.
            user.ActivationID = this.licenseValidity.ActivationID.ToString();
            this.Repository.MasterMigrationRepo.UserRepo.Update(user);
          }
          // The response's ActivationStatus flag gives Activated or ActivationFailed, and the
          // method returns true only for Activated.
          user.ActivationState = this.licenseValidity.ActivationStatus ? PrinoVex.Web.DataProvider.Model.ActivationStatus.Activated : PrinoVex.Web.DataProvider.Model.ActivationStatus.ActivationFailed;
          this.Repository.MasterMigrationRepo.UserRepo.Update(user);
          HandlerBase.ActivationLogger.Info((object) ("\r\nSource ID:- " + user.SourceEmailID + "\r\nDestination ID:- " + user.DestinationEmailID + "\r\nMessage:- " + this.licenseValidity.Message));
          return user.ActivationState == PrinoVex.Web.DataProvider.Model.ActivationStatus.Activated;
        }
        return true;
      }
      catch (WebException ex)
      {
        // Only a WebException is handled: with a response, its body is read and discarded and the
        // error logged; with or without one the method returns false. Any other exception reaches
        // ProcessUser's catch, which logs it and skips the user.
        if (ex.Response != null)
        {
          using (HttpWebResponse response = (HttpWebResponse) ex.Response)
          {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
              reader.ReadToEnd();
              this.WriteLog((Exception) ex, new Web.Common.LogInformation()
              {
                ItemID = (string) null,
                CategoryType = "User ",
                Message = "validateUser " + ex.Message,
                UserEmailID = user.SourceEmailID
              });
            }
          }
        }
      }
      return false;
    }

    protected void OnProcessCategortJobBacthCompleted(object Sender)
    {
      // Any sender that is not a BatchExecutionContext is ignored.
      if (!(Sender is BatchExecutionContext Context))
        return;
      // The counter is incremented and read under one lock, so only the batch that finishes last
      // sees the final count.
      int BatchsCompletedCount;
      lock (Context.CategoryJob)
        BatchsCompletedCount = ++Context.CategoryJob.BatchsCompletedCount;
      // Every batch but the last returns here, and the last one alone sets the final status.
      // Example: with BatchsCreatedCount 5, the calls raising the count to 1 through 4 return and
      // the fifth proceeds.
      if (BatchsCompletedCount != Context.CategoryJob.BatchsCreatedCount)
        return;
      // No errors gives Completed; otherwise the first queued error is stored and the status is
      // CompletedWithError, unlike the failed-item pass, which uses Failed.
      if (Context.ErrorQueue.Count<Web.Common.Error>() == 0)
      {
        Context.CategoryJob.Status = PrinoVex.Web.DataProvider.Model.MigrationStatus.Completed;
      }
      else
      {
        Web.Common.Error Error;
        Context.ErrorQueue.TryDequeue(out Error);
        Context.CategoryJob.Error = Error;
        Context.CategoryJob.Status = PrinoVex.Web.DataProvider.Model.MigrationStatus.CompletedWithError;
      }
      Context.CategoryJob.ProcessCompletedOn = DateTime.Now;
      Context.UserContext.UpdateCategoryJob(Context.CategoryJob);
      Context.UserContext.UpdateUserJobSummary();
    }

    /// <summary>
    /// Only source users are inserted into the repository; destination users are only passed to the
    /// event.
    /// </summary>
    public void FetchSourceUsers() => this.FetchUsers(this.Source, this.OnSourceUserFecth, true);

    public void FetchDestinationUsers()
    {
      this.FetchUsers(this.Destination, this.OnDeatinationUserFecth, false);
    }

    private void FetchUsers(
      PrinoVex.Web.ProviderFacade.IProviderFacade Provider,
      UserFetch OnUserFecth,
      bool AddToDatabase)
    {
      // A new signaled event lets Pause stop the paging between pages.
      this.ManualResetEventObj = new ManualResetEvent(true);
      try
      {
        Web.Common.IPageIterator<Web.Common.UserItem> userPagesIterator = Provider.ReadUsers(new Web.Common.ProviderQuery()
        {
          PageSize = this.MigrationSettings.UserListPageSize
        });
        Task userWriteTask = null;
        do
        {
          // Pause is honored before each page read, never in the middle of one.
          this.ManualResetEventObj.WaitOne();
          // With do/while the first page is always read, even when the iterator has no data.
          List<Web.Common.UserItem> UserItems = userPagesIterator.GetPageData();
          // Waiting for the previous write before starting the next keeps at most one write task
          // running and pages written in order, while the read of the next page overlaps the
          // previous write.
          if (userWriteTask != null)
            userWriteTask.Wait();
          // The lambda captures UserItems, declared inside the loop, so each task sees its own
          // page. Only SourceEmailID, FirstName and LastName are copied, and the address goes into
          // SourceEmailID for destination users too.
          userWriteTask = new Task(() =>
          {
            try
            {
              List<PrinoVex.Web.DataProvider.Model.Migration.User> userList = new List<PrinoVex.Web.DataProvider.Model.Migration.User>();
              foreach (Web.Common.UserItem userItem in UserItems)
              {
                PrinoVex.Web.DataProvider.Model.Migration.User user = new PrinoVex.Web.DataProvider.Model.Migration.User();
                user.SourceEmailID = userItem.UserEmailID;
                user.FirstName = userItem.FirstName;
                user.LastName = userItem.LastName;
                userList.Add(user);
              }
              if (AddToDatabase)
                this.Repository.MasterMigrationRepo.UserRepo.Insert(userList);
              OnUserFecth?.Invoke(new UserFetchEventData()
              {
                EventName = UserFetchEventName.User_PageFetch,
                UserList = userList
              });
            }
            catch (Exception ex)
            {
              // A failed page write is logged and paging continues with the next page.
              this.WriteLog(ex, new Web.Common.LogInformation()
              {
                ItemID = null,
                CategoryType = "User ",
                Message = "FetchUsers() : WriteUserTask : "
              });
            }
          });
          userWriteTask.Start();
        }
        while (userPagesIterator.HasNextPage());
        // The last write is awaited before User_AllFetch is raised, so listeners see every page
        // first.
        if (userWriteTask != null)
          userWriteTask.Wait();
        OnUserFecth?.Invoke(new UserFetchEventData()
        {
          EventName = UserFetchEventName.User_AllFetch
        });
      }
      catch (Exception ex)
      {
        this.WriteLog(ex, new Web.Common.LogInformation()
        {
          ItemID = null,
          CategoryType = "User ",
          Message = "FetchUsers() ",
          UserEmailID = null
        });
        // Failures in reading pages are logged and rethrown as a ProviderException, while failures
        // in writing a page are only logged inside the task.
        throw new Web.Common.ProviderException("Error fetching error", new Web.Common.Error(Web.Common.ErrorCode.UnknownError, ex));
      }
    }

    public Web.Common.UserMetaData GetSourceUserMetaData(Web.Common.UserItem UserItem)
    {
      return this.Source.GetUserMetaData(UserItem);
    }

    public Web.Common.UserMetaData GetDestinationUserMetaData(Web.Common.UserItem UserItem)
    {
      return this.Destination.GetUserMetaData(UserItem);
    }

    protected void RaiseProgressEvent(ProgressEventData EventData)
    {
      // Copying the delegate to a local means an unsubscribe between the check and the call cannot
      // make it null.
      ProgressUpdate onProgressUpdate = this.OnProgressUpdate;
      if (onProgressUpdate == null)
        return;
      onProgressUpdate(EventData);
    }

    public void WriteLog(
      Exception ExceptionObj,
      Web.Common.LogInformation logInformation,
      bool IsError = true)
    {
      // IsError defaults to true, so calls that omit it go to the error log together with the
      // exception, which may be null.
      if (IsError)
        logInformation.WriteErrorLog(ExceptionObj, HandlerBase.HandlerLogger);
      else
        logInformation.WriteInfoLog(HandlerBase.HandlerLogger);
    }

    public void UpdatedSummery(PrinoVex.Web.DataProvider.Model.Migration.User User)
    {
      try
      {
        // long.Parse throws on a null or non-numeric ActivationID; since only WebException is
        // caught here, that reaches ProcessUserJob's catch, which logs it.
        long result = long.Parse(User.ActivationID);
        string str = "https://licensing.example/api/License?LicenseID=" + (object) result;
        using (WebClient webClient = new WebClient())
        {
          // The four category summaries are sent in the order Email, Contact, Document, Calendar;
          // a null User.Summary throws before any request is made.
          string data = Newtonsoft.Json.JsonConvert.SerializeObject((object) new SerializableKeyValuePair<PrinoVex.Web.DataProvider.Model.Migration.CategorySummary, PrinoVex.Web.DataProvider.Model.Migration.CategorySummary, PrinoVex.Web.DataProvider.Model.Migration.CategorySummary, PrinoVex.Web.DataProvider.Model.Migration.CategorySummary>(User.Summary.Email, User.Summary.Contact, User.Summary.Document, User.Summary.Calendar));
          webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
          webClient.UploadString(str, "PUT", data);
        }
      }
      catch (WebException ex)
      {
        // As in ValidateUser, the error body is read and discarded and only a WebException with a
        // response is logged; the update is not retried.
        if (ex.Response != null)
        {
          using (HttpWebResponse response = (HttpWebResponse) ex.Response)
          {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
              reader.ReadToEnd();
              this.WriteLog((Exception) ex, new Web.Common.LogInformation()
              {
                ItemID = (string) null,
                CategoryType = "User ",
                Message = "UpdatedSummery " + ex.Message,
                UserEmailID = User.SourceEmailID
              });
            }
          }
        }
      }
    }

    static HandlerBase()
    {
      // Runs once, before the first use of HandlerBase, so both static loggers exist before any
      // instance logs.
      HandlerLogger = PrinoVex.Web.Common.Helper.GetLogger("MigrationHandler", nameof (HandlerLogger));
      ActivationLogger = PrinoVex.Web.Common.Helper.GetLogger("LicenseActivation", nameof (ActivationLogger));
    }
  }
}
