using System.Threading;

using WelvoNor.Connectors;

namespace WelvoNor.CacheSystem
{
    /// <summary>
    /// Tracks one file transfer at a time. The event is reset while a transfer runs, so other
    /// threads can block until it ends.
    /// </summary>
    public class FileTransferInterrupt
    {
        /// <summary>
        /// This event is set to the non-signalled state when a file transfer is in progress
        /// </summary>
        ManualResetEvent eventTransferComplete = new ManualResetEvent(true);
        public bool TransferInProgress { get; set; }
        public Connector Connector { get; set; }
        /// <summary>
        /// Returns false when a transfer is already running. The check and the set are not atomic,
        /// so callers must not race on it.
        /// </summary>
        public bool StartTransfer()
        {
            bool started = false;
            if (TransferInProgress == false)
            {
                TransferInProgress = true;
                eventTransferComplete.Reset();
                started = true;
            }
            return started;

        }
        /// <summary>
        /// Waits for the transfer in progress, if any, to complete
        /// </summary>
        public void Abort(bool wait)
        {
            // Waits only, and does not cancel the transfer. The wait argument is not read.
            eventTransferComplete.WaitOne();
        }
        /// <summary>
        /// Waits for the transfer in progress, if any, to complete
        /// </summary>
        public void Wait()
        {
            eventTransferComplete.WaitOne();
        }


        /// <summary>
        /// Marks the transfer as complete and sets the event to the signalled state
        /// </summary>
        public void Complete()
        {
            // The flag is cleared before the event is set, so woken waiters already see no
            // transfer running.
            TransferInProgress = false;
            eventTransferComplete.Set();
        }
    }
}
