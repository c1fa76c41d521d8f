/*
 * Runs a Transfer on a thread-pool task. Each loop turn waits on the resume event, checks for a
 * cancel, sends the chunk at the current offset, then reports progress as offset over data length
 * with a Unix millisecond timestamp. Pause, Resume and Cancel only change the event and the flag
 * that the loop reads.
 */
using System;
using System.Threading;
using DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Exceptions;

namespace DalviDex.AssistedLiving.DigitalKey.Communication.Protocols.DFU.Transfer
{
    /// <summary>
    /// Runs a transfer chunk by chunk on a pool thread and reports progress, completion, failure or
    /// cancellation to the transfer's callbacks. Pause holds the loop before the next chunk.
    /// </summary>
    public class TransferController : ITransferController
    {
        private readonly Transfer transfer;
        /// <summary>
        /// The event starts set, so the loop runs at once. Reset makes the Wait at the top of the
        /// next turn block.
        /// </summary>
        private readonly ManualResetEventSlim resumed = new ManualResetEventSlim(true);
        private volatile bool cancelled;

        public TransferController(Transfer transfer)
        {
            this.transfer = transfer;
        }

        public void Start()
        {
            System.Threading.Tasks.Task.Run(Run);
        }

        public void Pause()
        {
            resumed.Reset();
        }

        public void Resume()
        {
            resumed.Set();
        }

        public void Cancel()
        {
            cancelled = true;
            // The event is set after the flag, so a paused loop wakes, sees the cancel and calls
            // OnCanceled instead of sending.
            resumed.Set();
        }

        private void Run()
        {
            try
            {
                while (!transfer.IsFinished())
                {
                    resumed.Wait();
                    if (cancelled)
                    {
                        transfer.OnCanceled();
                        return;
                    }

                    transfer.Send(transfer.GetOffset());
                    transfer.OnProgressChanged(transfer.GetOffset(), transfer.GetData()?.Length ?? 0, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                }
                transfer.OnCompleted();
            }
            catch (McuMgrException e)
            {
                transfer.OnFailed(e);
            }
            catch (Exception e)
            {
                // Any other exception is wrapped, so the transfer only ever sees McuMgrException
                // in OnFailed.
                transfer.OnFailed(new McuMgrException(e));
            }
        }
    }
}
