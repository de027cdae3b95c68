/*
 * Spreads items over a fixed number of background threads, each calling the one consumer delegate
 * per item. Items may be added before or after StartConsumer; AddingCompleted must be called, or
 * the threads keep waiting on the queue and WaitToFinish never returns. A consumer failure is
 * recorded as an Exception error in ErrorQueue, and that thread goes on with the next item.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// Runs a number of consumer threads over a blocking queue of items.
    /// </summary>
    public class ProducerConsumer<T>
    {
        public delegate void ConsumerFunction(T Item);

        /// <summary>
        /// Consumer threads fill this while they run; read it after WaitToFinish to see every
        /// failure.
        /// </summary>
        public ConcurrentQueue<Error> ErrorQueue { get; private set; }

        private readonly string Name;
        private readonly int ConsumerCount;
        private readonly ConsumerFunction Consumer;
        private readonly BlockingCollection<T> Queue;
        private readonly List<Thread> Consumers;

        public ProducerConsumer(string Name, int ConsumerCount, ConsumerFunction Consumer)
        {
            this.Name = Name;
            this.ConsumerCount = ConsumerCount;
            this.Consumer = Consumer;
            this.Queue = new BlockingCollection<T>();
            this.Consumers = new List<Thread>();
            this.ErrorQueue = new ConcurrentQueue<Error>();
        }

        public void StartConsumer()
        {
            for (int i = 0; i < ConsumerCount; i++)
            {
                // With Name "Mail" and two consumers, the threads are named "Mail0" and "Mail1";
                // as background threads they do not keep the process alive.
                Thread ConsumerThread = new Thread(Consume) { Name = Name + i, IsBackground = true };
                Consumers.Add(ConsumerThread);
                ConsumerThread.Start();
            }
        }

        private void Consume()
        {
            foreach (T Item in Queue.GetConsumingEnumerable())
            {
                try
                {
                    Consumer(Item);
                }
                catch (System.Exception ex)
                {
                    ErrorQueue.Enqueue(new Error(ErrorCode.Exception, ex));
                }
            }
        }

        public void AddItem(T Item)
        {
            Queue.Add(Item);
        }

        /// <summary>
        /// Marks the end of input; the consumers stop once the queue is empty.
        /// </summary>
        public void AddingCompleted()
        {
            Queue.CompleteAdding();
        }

        /// <summary>
        /// Blocks until every item has been consumed.
        /// </summary>
        public void WaitToFinish()
        {
            foreach (Thread ConsumerThread in Consumers)
            {
                ConsumerThread.Join();
            }
        }
    }
}
