/*
 * Describes a migration handler bound to one profile job. It exposes the source and destination
 * provider facades and the migration settings. It fetches users from either side and reports
 * progress and user fetches through events. Callers drive it with Initialize, then Start, Stop,
 * Pause and Resume, which share a ManualResetEvent.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.ProviderFacade;
using System.Threading;

namespace PrinoVex.Web.MigrationHandler
{
	public interface IHandler
	{
		long ProfileID { get; }
		long ProfileJobID { get; }
		IProviderFacade Source { get; }
		IProviderFacade Destination { get; }
		ModuleMigrationSettings MigrationSettings { get; }
		ManualResetEvent ManualResetEventObj { get; }
		event ProgressUpdate OnProgressUpdate;
		event UserFetch OnSourceUserFecth;
		event UserFetch OnDeatinationUserFecth;
		IHandler Initialize();
		void FetchSourceUsers();
		void FetchDestinationUsers();
		UserMetaData GetSourceUserMetaData(UserItem UserItem);
		UserMetaData GetDestinationUserMetaData(UserItem UserItem);
		void Start(HandlerStartParams HandlerStartParams);
		void Stop();
		void Pause();
		void Resume();
	}
}
