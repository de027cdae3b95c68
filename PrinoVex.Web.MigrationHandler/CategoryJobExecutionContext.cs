/*
 * Extends the shared execution context with the category job being run, a main processing delegate
 * and a producer-consumer typed on batch contexts, which ties one job to the batches made for it.
 */
using PrinoVex.Web.Common;
using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.DataProvider.Model.User;

namespace PrinoVex.Web.MigrationHandler
{
    public class CategoryJobExecutionContext : ExecutionContext
    {
        public readonly CategoryJob CategoryJob;

        public CategoryMainProcessing CategoryMainProcessingFunction;

        /// <summary>
        /// Null until it is set after construction.
        /// </summary>
        public ProducerConsumer<BatchExecutionContext> ProducerConsumer { get; set; }
        /// <summary>
        /// This overload leaves CategoryJob null, and because that field is readonly it cannot be
        /// filled in later.
        /// </summary>
        public CategoryJobExecutionContext(UserContext UserContext, IUserServices Source, IUserServices Destination)
            : base(UserContext, Source, Destination)
        {
           
        }

        public CategoryJobExecutionContext(UserContext UserContext,
            IUserServices Source, IUserServices Destination, CategoryJob CategoryJob)
            : base(UserContext, Source, Destination)
        {
            this.CategoryJob = CategoryJob;
        }
    }
}
