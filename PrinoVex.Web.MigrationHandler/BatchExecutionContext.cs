/*
 * Carries one batch of item work for a category job. It inherits the user context, the source and
 * destination services and the job from the category context, and adds the items to process, a
 * folder list and a per-item processing delegate.
 */
using System.Collections.Generic;
using System.Data.Common;
using PrinoVex.Web.DataProvider.Model.User;
using PrinoVex.Web.ProviderFacade;


namespace PrinoVex.Web.MigrationHandler
{
    public class BatchExecutionContext : CategoryJobExecutionContext
    {
        public List<ItemContext> ToProcessItemsContexts;

        public List<Web.DataProvider.Model.User.Folder> FolderList;

        public CategoryItemProcessing CategoryItemProcessingFunction;

        public BatchExecutionContext(UserContext UserContext,
            IUserServices Source, IUserServices Destination, CategoryJob CategoryJob)
            : base(UserContext, Source, Destination, CategoryJob)
        {
            // The item list starts empty so callers can add to it at once, while FolderList and
            // CategoryItemProcessingFunction stay null until someone assigns them.
            this.ToProcessItemsContexts = new List<ItemContext>();
        }
    }
}
