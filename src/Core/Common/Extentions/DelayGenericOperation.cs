/*
 * Debounces an action: the first call starts a background countdown, each later call while it runs
 * restarts it, and only the first call's action runs when it ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melradex.Core.Common.Extentions {
	public class DelayGenericOperation {
		private int _waitCounter;
		private volatile Task _waitTask;
		private readonly int _maxWaitCounter;
		private readonly object _syncObj = new object();

		public DelayGenericOperation(int timeToDelay) {
			// Counts 50 ms ticks, so 500 gives 10 ticks; under 50 gives 0 and no wait.
			_maxWaitCounter = timeToDelay / 50;
		}

		public void DelayMyGenericAction(Action action) {
			if (_waitTask == null) {
				lock (_syncObj) {
					if (_waitTask == null) {
						TaskScheduler taskScheduler = TaskScheduler.Current;
						_waitTask = Task.Factory.StartNew(() => DelayAndThenDoAction(action, _maxWaitCounter, taskScheduler));
						return;
					}
				}
			}
			// Restarts the countdown; this call's action is dropped.
			_waitCounter = _maxWaitCounter;
		}

		private void DelayAndThenDoAction(Action action, int maxWaitCounter, TaskScheduler taskScheduler) {
			_waitCounter = maxWaitCounter;

			while (_waitCounter > 0) {
				Thread.Sleep(50);
				// Atomic, so a reset by a call meanwhile is not overwritten.
				Interlocked.Decrement(ref _waitCounter);
			}

			lock (_syncObj) {
				try {
					// The continuation fires once this task completes, on the scheduler captured
					// at the first call.
					_waitTask.ContinueWith(
						result =>
						{
							action.Invoke();
						},
						CancellationToken.None,
						TaskContinuationOptions.OnlyOnRanToCompletion,
						taskScheduler);
				}
				finally {
					_waitTask = null;
				}
			}
		}
	}
}
