/*
 * Runs one worker thread that takes queued transactions one at a time, passes each request to the
 * drive service and returns the response to its transaction. When the worker wakes and nothing is
 * queued, it calls the heartbeat delegate instead. Callers enqueue through the static
 * RegisterTransaction, which signals the shared event. The worker also wakes after timeout
 * milliseconds, so turning StartHeartBeat on makes heartbeats periodic.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using ModbusServices.DriveApplications;

namespace DriveApplication
{
    class MessageExecutor
    {

        internal delegate void ExecuteHeartBeat();

        /// <summary>
        /// The queue and event are created before Start, because the worker thread begins using
        /// them at once.
        /// </summary>
        internal MessageExecutor(ExecuteHeartBeat dele)
        {

            this.delHeartBeat = dele;
            transactionQueue = new Queue<Transaction>();
            requestEnqueued = new ManualResetEvent(false);
            TransactionThread = new System.Threading.Thread(new ThreadStart(this.DoOneStep));
            TransactionThread.Name = "TransactionThread";
            TransactionThread.Priority = ThreadPriority.Normal;

            Start();
        }

        internal ushort HeartBeatTimer { get; set; }


        internal bool StartHeartBeat
        {
            set
            {
                if (value)
                {
                    // The worker's next wait uses this millisecond value, so it calls the
                    // heartbeat each time the timer elapses with an empty queue; Set wakes it now.
                    timeout = HeartBeatTimer;
                    requestEnqueued.Set();
                }
                else
                {
                    // -1 makes the wait unlimited, so the worker sleeps until a transaction or
                    // stop signal arrives.
                    timeout = -1;
                }
            }
        }


        private void Start()
        {
            stopRequired = false;

            TransactionThread.Start();
        }

        /// <summary>
        /// This method is used to stop the message executor's worker thread.
        /// </summary>
        internal void StopMessageExecutor()
        {
            stopRequired = true;
            // Wakes a waiting worker so it rechecks stopRequired; a step already running finishes
            // first.
            requestEnqueued.Set();

        }

        private void DoOneStep()
        {
            while (!stopRequired)
            {
                // Reset comes before the queue check, so a Set made after this point is not lost.
                requestEnqueued.Reset();
                Transaction currentTransaction = null;
                lock (queueLock)
                {
                    if (transactionQueue.Count > 0)
                    {
                        currentTransaction = transactionQueue.Dequeue();
                        // Keeps the event signalled while more transactions are waiting.
                        if (transactionQueue.Count > 0)
                        {
                            requestEnqueued.Set();
                        }
                    }
                }
                if (currentTransaction != null)
                {
                   ///execute request
                        byte[] response =
                            ModbusDriveSvc.ProcessDriveSvcRequest(currentTransaction._request);
                        currentTransaction.NotifyOnResponse(response);

                }
                else
                {
                    ///Heart Beat
                    delHeartBeat();
                }

                // Returns early on any Set, otherwise after timeout milliseconds.
                requestEnqueued.WaitOne(timeout, false);
            }
        }
        /// <summary>
        /// Enqueues under the same lock the worker uses to dequeue, then signals the worker.
        /// </summary>
        internal static void RegisterTransaction(Transaction currentTransaction)
        {
            lock (queueLock)
            {
                transactionQueue.Enqueue(currentTransaction);
            }
            requestEnqueued.Set();
        }


        /// <summary>
        /// Worker wait in milliseconds; -1 waits without limit.
        /// </summary>
        internal int timeout = -1;
        ///the object that sinalizes when queue is not empty
        private static ManualResetEvent requestEnqueued;
        ///queque for messages
        private static Queue<Transaction> transactionQueue;
        private static readonly object queueLock = new object();

        private readonly ExecuteHeartBeat delHeartBeat;
        private readonly Thread TransactionThread;
        private bool stopRequired;
    }
}
