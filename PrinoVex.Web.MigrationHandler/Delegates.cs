/*
 * Declares the callback signatures used for per-item and per-batch category processing, progress
 * and user-fetch notifications, and reading and writing folders.
 */
using PrinoVex.Web.Common;
using System.Threading.Tasks;

namespace PrinoVex.Web.MigrationHandler
{
	public delegate Error CategoryItemProcessing(ItemContext ItemContextObj, ExecutionContext Context, ref Task<Error> WriteTask);

	public delegate Error CategoryMainProcessing(BatchExecutionContext BatchContext);

	public delegate void ProgressUpdate(ProgressEventData EventData);

	public delegate IPageIterator<FolderItem> ReadFolder(ProviderQuery ProviderQuery);

	public delegate void UserFetch(UserFetchEventData EventData);

	public delegate FolderItem WriteFolder(FolderItem FolderItem);
}
