/*
 * Lists the choices the migration handler works with: how a job is split, which progress and
 * user-fetch events are raised, job status, and the supported well-known folders.
 */
namespace PrinoVex.Web.MigrationHandler
{
	public enum JobSplitType
	{
		None = 0,
		ByDuration = 1,
		ByFolder = 2,
	}

	public enum ProgressEventName
	{
		Emails_Migrated = 0,
		Contacts_Migrated = 1,
		Calendars_Migrated = 2,
		DriveFiles_Migrated = 3,
		Interruption = 4,
		NoInternetConnection = 5,
		UserJob_StatusChanged = 6,
		UserJob_Started = 7,
		UserJob_Completed = 8,
		UserJob_Interruption = 9,
		ProfileJob_Started = 10,
		ProfileJob_Completed = 11,
		User_ActivationFailed = 12,
		UserJob_CompletedWithError = 13,
	}

	/// <summary>
	/// Status values are distinct powers of two from 2 to 32, so a bitwise OR of several of them
	/// can still be told apart.
	/// </summary>
	public enum Status
	{
		Pending = 2,
		Initiated = 4,
		Inprogress = 8,
		Paused = 16,
		Completed = 32,
	}

	public enum UserFetchEventName
	{
		User_PageFetch = 0,
		User_AllFetch = 1,
	}

	public enum WellKnownFolderSupported
	{
		EmailFolder = 0,
		CalendarFolder = 1,
		ArchiveEmail = 2,
		LowPriorityEmail = 3,
	}
}
