/*
 * Holds what one run shares: the user context, the source and destination services, a thread-safe
 * error queue and a completion event.
 */
using System.Collections.Concurrent;
using PrinoVex.Web.Common;
using PrinoVex.Web.ProviderFacade;
using PrinoVex.Web.DataProvider.Model.User;


namespace PrinoVex.Web.MigrationHandler
{
    public class ExecutionContext
    {
        public readonly UserContext UserContext;

        public readonly IUserServices Source;

        public readonly IUserServices Destination;

        public delegate void Completed(object Sender);

        public event Completed OnCompleted;

        /// <summary>
        /// A ConcurrentQueue lets several threads enqueue errors without locks. It is readonly, so
        /// the queue made in the constructor is never replaced.
        /// </summary>
        public readonly ConcurrentQueue<Error> ErrorQueue;

        public ExecutionContext(UserContext UserContext, IUserServices Source, IUserServices Destination)
        {
            this.UserContext = UserContext;
            this.Source = Source;
            this.Destination = Destination;
            ErrorQueue = new ConcurrentQueue<Error>();
        }

        public void RaiseOnCompletedEvent()
        {
            // The null-conditional call does nothing when no handler is subscribed, and it passes
            // this context as the sender.
            OnCompleted?.Invoke(this);
        }
    }
}
