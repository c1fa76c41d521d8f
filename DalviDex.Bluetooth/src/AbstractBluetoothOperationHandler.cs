/*
 * Coordinates one Bluetooth operation across threads with auto-reset events. Callers await
 * WaitForStart, then wait on OperationCompleted. HandleBluetoothOperation signals the start, and a
 * subclass later calls SetResult, or SetException records a failure and signals both events.
 */
using DalviDex.Bluetooth.Interfaces;
using SharedCore.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalviDex.Bluetooth
{
	public abstract class AbstractBluetoothOperationHandler<T> : IHandleBluetoothOperation
	{
		private readonly string DEBUG_TAG;

		private readonly AutoResetEvent operationStarted = new AutoResetEvent(false);
		
		public readonly AutoResetEvent CancelWait = new AutoResetEvent(false);

		protected AbstractBluetoothOperationHandler()
		{
			DEBUG_TAG = GetType().Name;
			OperationCompleted = new AutoResetEvent(false);
			Result = default(T);
		}

		public AutoResetEvent OperationCompleted { get; }
		public T Result { get; private set; }
		public Exception Exception { get; private set; }

		public virtual void HandleBluetoothOperation()
		{
			Logger.Debug(DEBUG_TAG, "Operation started");
			operationStarted.Set();
		}

		public void SetException(BluetoothException exception)
		{
			Logger.Error(DEBUG_TAG, $"Error during operation: {exception.Message}");
			Exception = exception;
			// Setting the start event releases a caller still in WaitForStart when the operation
			// fails before starting; that caller then finds Exception set.
			operationStarted.Set();
			OperationCompleted.Set();
		}

		public async Task<bool> WaitForStart(CancellationToken cancellationToken)
		{
			// Waits in one-second slices on a pool thread, so cancellation is noticed within about
			// a second.
			while (await Task.Run(() => !operationStarted.WaitOne(TimeSpan.FromSeconds(1))))
			{
				if (cancellationToken.IsCancellationRequested)
				{
					Logger.Warn(DEBUG_TAG, "OperationStart has been cancelled");
					return false;
				}
			}

			return true;
		}

		protected void SetResult(T result)
		{
			Logger.Debug(DEBUG_TAG, "Operation completed");
			Result = result;
			OperationCompleted.Set();
		}
	}
}
