/*
 * Runs three self-rearming threading timers: a clock tick, an alternating blink phase, and an
 * optional kick, each raised as events. On every clock tick it also scans a list of registered
 * work items under a lock. The scan decides which items are due by policy and countdown, and picks
 * the thread each should run on. The due handlers run after the lock is released, either on the
 * timer thread or batched onto the UI thread. The lock on _workItems also guards _isStarted and
 * the countdown changes made through UpdateWorkitem.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Infrastr;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Serilog.Events;
using UiUtil = Belbeno.Oik.Utils.UiUtil;

namespace AppBaseNs.InfrastructureNs {
	public class AppTimers :IAppTimers, IDisposable {
		/// <summary>
		/// Read and written only under the _workItems lock; once cleared, ProceedWorkItems stops
		/// running items even if a tick is already in flight.
		/// </summary>
		private bool _isStarted;

		private System.Threading.Timer _clockTimer;
		private const int ClockInterval = 1000;

		private System.Threading.Timer _blinkTimer;
		private const int BlinkInterval = 1000;
		private bool _isBlinkPhaseOn;

		private System.Threading.Timer _kickTimer;
		private const int KickInterval = 10000;

		public EventHandlerCollection ClockEvent { get; } = new EventHandlerCollection();
		public EventHandlerCollection<bool> BlinkEvent { get; } = new EventHandlerCollection<bool>();
		public EventHandlerCollection KickEvent { get; } = new EventHandlerCollection();

		private readonly List<WorkItem> _workItems = new List<WorkItem>();
		private readonly List<WorkItem> _toDelete = new List<WorkItem>();
		private readonly List<ItemForExecute> _toExecuteInUiThread = new List<ItemForExecute>();
		private readonly List<ItemForExecute> _toExecuteInCurrentThread = new List<ItemForExecute>();

		public AppTimers() {
		}

		public void Start() {
			lock (_workItems) {
				_clockTimer = new System.Threading.Timer(
					new System.Threading.TimerCallback(ClockTimerTick));
				// Each timer is armed here and then re-armed by its own tick handler after its
				// work, so the next tick is scheduled only once the current one has finished.
				_clockTimer.StartTimer(0);
				_blinkTimer = new System.Threading.Timer(
					new System.Threading.TimerCallback(BlinkTimerTick));
				_blinkTimer.StartTimer(0);
				if (JoFeature.KickConnectionKeeper.IsEnabled) {
					_kickTimer = new System.Threading.Timer(
						new System.Threading.TimerCallback(KickTimerTick));
					_kickTimer.StartTimer(0);
				}
				_isStarted = true;
			}
		}
		public void Stop() {
			lock (_workItems) {
				_isStarted = false;
			}
			// A tick that fires after this point catches the ObjectDisposedException thrown when
			// it tries to re-arm.
			_clockTimer.Dispose();
			_blinkTimer.Dispose();
			_kickTimer?.Dispose();
		}

		private void ClockTimerTick(object state) {
			try {
				ClockEvent.RaiseOnUIThread();
				ProceedWorkItems();
			} catch (Exception ex) {
				JoLog.Write(LogEventLevel.Error, ex, LogCater.I, LogSubj.I_Error, "ClockTimerTick");
			}
			try {
				_clockTimer.StartTimer(ClockInterval);
			} catch (ObjectDisposedException) {
			}
		}

		private void BlinkTimerTick(object state) {
			try {
				// Flips on every tick, so the first BlinkEvent carries true and later ones
				// alternate.
				_isBlinkPhaseOn = !_isBlinkPhaseOn;
				BlinkEvent.RaiseOnUIThread(_isBlinkPhaseOn);
			} catch (Exception ex) {
				JoLog.Write(LogEventLevel.Error, ex, LogCater.I, LogSubj.I_Error, "BlinkTimerTick");
			}
			try {
				_blinkTimer.StartTimer(BlinkInterval);
			} catch (ObjectDisposedException) {
			}
		}

		private void KickTimerTick(object state) {
			try {
				// Unlike the clock and blink events, the kick event is raised on the timer's own
				// thread.
				KickEvent.RaiseOnCurrentThread();
			} catch (Exception ex) {
				JoLog.Write(LogEventLevel.Error, ex, LogCater.I, LogSubj.I_Error, "KickTimerTick");
			}
			try {
				_kickTimer.StartTimer(KickInterval);
			} catch (ObjectDisposedException) {
			}
		}

		public void AddWorkItem(WorkItem item) {
			lock (_workItems) {
				_workItems.Add(item);
			}
		}

		public void RemoveWorkItem(WorkItem item) {
			if (item == null) {
				return;
			}
			lock (_workItems) {
				_workItems.Remove(item);
			}
		}

		public WorkItem AddWorkItem(System.Threading.WaitCallback callBack, bool isWeak, WorkItemThread thread, WorkItemPolicy policy, object state) {
			var it = new WorkItem(callBack, isWeak, thread, policy, state);
			AddWorkItem(it);
			return it;
		}

		public WorkItem AddRegularWorkItem(System.Threading.WaitCallback callBack, object state) {
			var it = new WorkItem(callBack, true, WorkItemThread.UIThreadBegin, WorkItemPolicy.ExecuteEveryTick, state);
			AddWorkItem(it);
			return it;
		}

		/// <summary>
		/// With the default countdown of -1 the item waits idle until UpdateWorkitem gives it a
		/// non-negative countdown.
		/// </summary>
		public WorkItem AddDelayedWorkItem(System.Threading.WaitCallback callBack, int countdown = -1, object state = null) {
			var it = new WorkItem(callBack, true, WorkItemThread.UIThreadBegin, WorkItemPolicy.DelayedExecute, state) {
				Countdown = countdown
			};
			AddWorkItem(it);
			return it;
		}

		public void UpdateWorkitem(WorkItem item, Action<WorkItem> callback) {
			if (item == null) {
				return;
			}
			// The callback runs under the scan lock, so a tick never sees an item while it is
			// half-changed.
			lock (_workItems) {
				callback.Invoke(item);
			}
		}

		public void UpdateWorkitem(WorkItem item, int countdown) {
			if (item == null) {
				return;
			}
			lock (_workItems) {
				item.Countdown = countdown;
			}
		}

		private void ProceedWorkItems() {
			ItemForExecute[] toExecuteInCurrentThread;
			ItemForExecute[] toExecuteInUiThread;

			lock (_workItems) {
				if (!_isStarted) {
					return;
				}
				if (_workItems.Count == 0) {
					return;
				}
				_toDelete.Clear();
				_toExecuteInUiThread.Clear();
				_toExecuteInCurrentThread.Clear();
				foreach (var item in _workItems) {
					var handler = item.Handler;
					// An item whose Handler is null is removed on this pass.
					if (handler == null) {
						_toDelete.Add(item);
						continue;
					}

					switch (item.Policy) {
						case WorkItemPolicy.ExecuteAndRemove:
							AddToExecuteList(item.Thread, handler, item.State);
							_toDelete.Add(item);
							break;
						case WorkItemPolicy.ExecuteEveryTick:
							AddToExecuteList(item.Thread, handler, item.State);
							break;
						case WorkItemPolicy.DelayedExecute:
							// Countdown 2 runs the handler on the third tick (2→1, 1→0, then run),
							// after which -1 parks the item until it is re-armed; the item stays
							// in the list.
							if (item.Countdown == 0) {
								AddToExecuteList(item.Thread, handler, item.State);
								item.Countdown = -1;
							} else if (item.Countdown > 0) {
								item.Countdown--;
							}
							break;
					}
				}

				if (_toDelete.Count > 0) {
					_toDelete.ForEach(it => _workItems.Remove(it));
				}

				// Copied before the lock is released so handlers run without holding it, and can
				// add or remove work items or run on the UI thread without blocking the scan.
				toExecuteInCurrentThread = _toExecuteInCurrentThread.ToArray();
				toExecuteInUiThread = _toExecuteInUiThread.ToArray();
			}

			if (toExecuteInCurrentThread.Length > 0) {
				Execute(toExecuteInCurrentThread);
			}
			if (toExecuteInUiThread.Length > 0) {
				// All UI-thread items are posted as a single action and run in order, with each
				// handler's exception logged separately.
				Execute(toExecuteInUiThread, action => UiUtil.BeginOnUIThread(action));
			}
		}

		private void Execute(IEnumerable<ItemForExecute> items, Action<Action> marshal = null) {
			if (marshal == null) {
				marshal = action => {
					action();
				};
			}

			marshal(() => {
				foreach (var item in items) {
					try {
						item.Handler(item.State);
					} catch (Exception ex) {
						JoLog.Write(LogEventLevel.Error, ex, LogCater.I, LogSubj.I_Error, "ExecuteWorkItem");
					}
				}
			});
		}

		private void AddToExecuteList(WorkItemThread thread, System.Threading.WaitCallback handler, object state) {
			switch (thread) {
				case WorkItemThread.Current:
					_toExecuteInCurrentThread.Add(new ItemForExecute(handler, state));
					break;
				case WorkItemThread.UIThreadBegin:
				case WorkItemThread.UIThreadEnd:
					// Begin and End are treated alike and share one UI batch.
					_toExecuteInUiThread.Add(new ItemForExecute(handler, state));
					break;
			}
		}

		public void Dispose() {
			Stop();
		}

		private struct ItemForExecute {
			public readonly System.Threading.WaitCallback Handler;
			public readonly object State;

			public ItemForExecute(System.Threading.WaitCallback handler, object state) {
				Handler = handler;
				State = state;
			}
		}
	}
}
