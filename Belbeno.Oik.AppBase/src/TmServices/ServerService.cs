/*
 * Tracks the server connection state that a ConnectionKeeper reports and turns it into connection
 * and SQL states, events for subscribers and requests to reopen the SQL redirector.
 * UpdateConnectionState takes each reported state and reconnect count. It detects reconnects,
 * decides on a redirector reopen or an Npgsql pool clear, and then, in a finally block, stores the
 * new state and raises the events. EnsureStarted resets all of this state before the keeper
 * starts. EnsureConnectedAsync waits on the private Connected event, which fires only on a move
 * into FullConnection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Npgsql;



namespace AppBaseNs.TmServices {
	public class ServerService : Interfaces.IServerService, ICommonServerService, IBackgroundService {

		#region fields

		/// <summary>
		/// Built with a reference back to this service; start, stop and forced validation are all
		/// passed on to it.
		/// </summary>
		private readonly ConnectionKeeper _connectionKeeper;
		/// <summary>
		/// EnsureStarted sets this to FullConnection, so IsFormalConnected reads true until an
		/// update reports otherwise.
		/// </summary>
		private OikConnectionState _connectionState;
		private SqlConnectionState _sqlConnectionState;
		/// <summary>
		/// Set on every state change; the delayed "disconnected" notification compares against it.
		/// </summary>
		private DateTime _connectionStateTimestamp;
		/// <summary>
		/// Counts updates that repeat the current state; it is reset to 0 on a change and drives
		/// the periodic reopen in the WithoutSqlConnection state.
		/// </summary>
		private uint _connectionStateCounter;
		// Последнее запомненное значение счётчика переподключений
		private uint _memReconnectCount;
		/// <summary>
		/// While true, the first nonzero reconnect count is only recorded and is not treated as a
		/// reconnect.
		/// </summary>
		private bool _isFirstIteration;
		/// <summary>
		/// True while a drop from full connection waits for its delayed notification.
		/// </summary>
		private bool _isTimerStarted;
		private bool _serverTimeGot;
		/// <summary>
		/// Server time minus local time, taken at the last UpdateServerTime.
		/// </summary>
		private TimeSpan _serverSubLocal;

		/// <summary>
		/// Read both when EnsureStarted subscribes to the kick event and again on each kick.
		/// </summary>
		internal static bool IsKickWhenPended { get; set; } = false;
		internal static bool AllowLimpConnection { get; set; } = false;
		/// <summary>
		/// When true, all Npgsql pools are cleared on the move into NoConnection.
		/// </summary>
		internal static bool IsClearSqlPoolWhenLostConnection { get; set; } = true;
		internal static bool IsReOpenSqlRedirectorForFullConnectionWhenReconnect { get; set; } = true;
		internal static bool IsReOpenSqlRedirectorForLimpConnectionWhenReconnect { get; set; } = false;
		/// <summary>
		/// When true, the WithoutSqlConnection state requests a redirector reopen on a ten-update
		/// cycle.
		/// </summary>
		internal static bool IsReOpenSqlRedirectorForLimpConnectionWhenFirstAndRepeat { get; set; } = false;
		/// <summary>
		/// How long NoConnection must last before UpdateConnectionState asks for a redirector
		/// reopen.
		/// </summary>
		private static readonly TimeSpan SqlRedirectorReopenInterval = TimeSpan.FromSeconds(10);

		internal ConnectionKeeper ConnectionKeeperInternal => _connectionKeeper;
		#endregion fields


		#region properties

		public Infrastructure Infr {get;}

		public ServerService(Infrastructure infr) {
			Infr = infr;
			_connectionKeeper = new ConnectionKeeper(this);
		}
		
		/// <inheritdoc/>
		public OikConnectionState ConnectionState => _connectionState;
		
		/// <inheritdoc/>
		public bool IsStarted => _connectionKeeper?.IsStarted??false;
		
		/// <inheritdoc/>
		public bool IsConnected => IsStarted && IsFormalConnected;

		/// <inheritdoc/>
		public bool IsFormalConnected => _connectionState == OikConnectionState.FullConnection;

		/// <inheritdoc/>
		public SqlConnectionState SqlConnectionState => _sqlConnectionState;

		/// <inheritdoc/>
		public int DelayWhenConnected { get; set; }

		/// <inheritdoc/>
		public int DelayWhenNotConnected { get; set; }


		bool ICommonServerService.CheckSqlConnection { get; set; }


		/// <inheritdoc/>
		public int GetDelay() {
			if (!IsFormalConnected)
				return DelayWhenNotConnected;

			return DelayWhenConnected;
		}

		/// <inheritdoc/>
		public DateTime ServerTime {
			get {
				// The local clock shifted by the stored offset; for example, server 12:00:05
				// against local 12:00:00 adds 5 seconds. Returns MinValue before the first
				// UpdateServerTime.
				if (_serverTimeGot)
					return DateTime.Now.Add(_serverSubLocal);

				return DateTime.MinValue;
			}
		}

		/// <inheritdoc/>
		public EventHandlerCollection<SqlConnectionState> SqlConnectionStateChanged {get;}
		
		/// <inheritdoc/>
		public EventHandlerCollection<bool> IsConnectedChanged {get;}

		/// <inheritdoc/>
		public EventHandlerCollection<bool> IsConnectedDelayedChanged {get;}


		/// <summary>
		/// Raised only when the state moves into FullConnection from another state;
		/// EnsureConnectedAsync waits on it.
		/// </summary>
		private event EventHandler Connected;


		private event EventHandler PrivateIsConnectedChanged;
		/// <summary>
		/// The interface event is routed to a private event that fires only when the full-connected
		/// flag flips either way.
		/// </summary>
		event EventHandler ICommonServerService.IsConnectedChanged {
			add { PrivateIsConnectedChanged += value; }
			remove { PrivateIsConnectedChanged -= value; }
		}
		#endregion properties


		/// <inheritdoc/>
		public void EnsureStarted() {
			// Resets detection state and assumes full connection before the keeper starts. The
			// kick handler is attached only when both the static flag and the feature are on.
			_isFirstIteration = true;
			_connectionState = OikConnectionState.FullConnection;
			_sqlConnectionState = SqlConnectionState.Normal;
			_connectionStateCounter = 0;
			_memReconnectCount = 0;
			_connectionKeeper.EnsureStarted();
			if (IsKickWhenPended && JoFeature.KickConnectionKeeper.IsEnabled)
				Infr.AppTimers.KickEvent.AddHandler(KickConnectionKeeperIfPended);
		}

		/// <inheritdoc/>
		public void EnsureStopped() {
			Infr.AppTimers.KickEvent.RemoveHandler(KickConnectionKeeperIfPended);
			_connectionKeeper.EnsureStopped();
		}

		/// <summary>
		/// Time of the last forced reopen from a kick; it limits kicks to one every 3 minutes.
		/// </summary>
		private DateTime _lastKickDt;
		/// <summary>
		/// Start of the current NoConnection run, kept by UpdateConnectionState; default means no
		/// run is being timed.
		/// </summary>
		private DateTime _kickStartDt;

		/// <summary>
		/// Forces a redirector reopen only when kicks are enabled, the state is not full connection
		/// and the keeper's IsPended(30) check holds. Example: a last kick at 10:00 blocks any kick
		/// until 10:03.
		/// </summary>
		private void KickConnectionKeeperIfPended() {
			if (!IsKickWhenPended)
				return;

			if (_connectionState == OikConnectionState.FullConnection)
				return;

			if (!_connectionKeeper.IsPended(30))
				return;

			if (_lastKickDt != default) {
				if (DateTime.Now.Subtract(_lastKickDt).TotalMinutes < 3)
					return;
			}

			_lastKickDt = DateTime.Now;
			Infr.ReOpenSqlRedirector(force: true);
		}

		/// <inheritdoc/>
		public async Task EnsureConnectedAsync(bool forceValidation = false) {
			if (forceValidation)
				_connectionKeeper.ForceValidation();

			// Completes at once if the state is already full; otherwise a local handler removes
			// itself and completes the task on the next Connected. There is no timeout or
			// cancellation.
			var taskSource = new TaskCompletionSource<object>();
			if (IsFormalConnected)
				taskSource.SetResult(null);
			else {
				Connected += OnConnectedEventHandler;

				void OnConnectedEventHandler(object s, EventArgs e) {
					Connected -= OnConnectedEventHandler;
					taskSource.SetResult(null);
				}
			}

			await taskSource.Task;
		}

		/// <inheritdoc/>
		public void NotifyOfAccessProblem() {
			_connectionKeeper.ForceValidation();
		}


		/// <summary>
		/// FullConnection maps to Normal, or to ReadOnly during SQL recovery; any other state,
		/// including WithoutSqlConnection, maps to NoConnection.
		/// </summary>
		private static SqlConnectionState ToSqlState(OikConnectionState connectionState, bool isInSqlRecovery) {
			if (connectionState == OikConnectionState.FullConnection) {
				if (!isInSqlRecovery) {
					return SqlConnectionState.Normal;
				}

				return SqlConnectionState.ReadOnly;
			}

			return SqlConnectionState.NoConnection;
		}

		internal void UpdateConnectionState(OikConnectionState newValue, uint newReconnectCount, bool isInSqlRecovery) {
			var existingValue = _connectionState;          
			var wasFullConnected = existingValue == OikConnectionState.FullConnection;
			var isFullConnected = newValue == OikConnectionState.FullConnection;

			var isFullConnectedChanged = false;
			var existingSqlConnectionState = _sqlConnectionState;
			// Computed from the reported value before the try block and not recomputed if the
			// value is later forced to NoConnection.
			var newSqlConnectionState = ToSqlState(newValue, isInSqlRecovery);
			#region Установка полей записи и активация событий
			try {
				// The false delayed notification is raised only on an update that arrives more
				// than 5 seconds after the drop; a return to full connection cancels it.
				if (_isTimerStarted) {
					if (!isFullConnected) {
						if (DateTime.Now.Subtract(_connectionStateTimestamp).TotalSeconds > 5) {
							_isTimerStarted = false;
							IsConnectedDelayedChanged.RaiseOnUIThreadBegin(false);
						}
					} else {
						_isTimerStarted = false;
					}
				}

				// A reconnect is a nonzero count that differs from the stored one after the first
				// iteration. Example: counts 3, 3, 4 give a reconnect only on the 4.
				bool isReconnected = false;
				if (newValue == OikConnectionState.FullConnection
					|| (newValue == OikConnectionState.WithoutSqlConnection && IsReOpenSqlRedirectorForLimpConnectionWhenReconnect)) {
					// Счётчик пересоединений должен быть ненулевым.
					// На связке серверов условие работает для варианта FC, LC (LC только при IsReOpenSqlRedirectorForLimpConnectionWhenReconnect = true)
					if (newReconnectCount != 0) {
						if (_isFirstIteration) {
							_isFirstIteration = false;
						}
						else {
							// И изменилось пересоединение.
							if (newReconnectCount != _memReconnectCount) {
								isReconnected = true;
							}
						}

						_memReconnectCount = newReconnectCount;
					}
				}

				var needReOpenSqlRedirector = false;
				
				switch (newValue) {
					case OikConnectionState.FullConnection:
						if (isReconnected) {
							isFullConnectedChanged = true;
							if (IsReOpenSqlRedirectorForFullConnectionWhenReconnect) {
								needReOpenSqlRedirector = true;
							}
						}
						break;
					case OikConnectionState.WithoutSqlConnection:
						if (isReconnected && IsReOpenSqlRedirectorForLimpConnectionWhenReconnect) {
							needReOpenSqlRedirector = true;
						}
						else if (_connectionStateCounter % 10 == 0 && IsReOpenSqlRedirectorForLimpConnectionWhenFirstAndRepeat) {
							needReOpenSqlRedirector = true;
						}
						break;
					case OikConnectionState.NoConnection:
						// Clears the pools only on the move into NoConnection, not on repeated
						// NoConnection updates.
						if (existingValue != OikConnectionState.NoConnection && IsClearSqlPoolWhenLostConnection) {
							NpgsqlConnection.ClearAllPools();
						}
						break;
				}
				
				// The first NoConnection update starts the timer, and a later one more than 10
				// seconds after it requests a reopen and restarts the timing. Example: updates at
				// 0 s, 5 s and 11 s reopen at 11 s. Any other state clears the timer.
				if (newValue == OikConnectionState.NoConnection) {
					if (_kickStartDt == default) {
						_kickStartDt = DateTime.Now;
					}
					else {
						if (DateTime.Now.Subtract(_kickStartDt) > SqlRedirectorReopenInterval) {
							needReOpenSqlRedirector = true;
							_kickStartDt = default;
						}
					}
				}
				else {
					_kickStartDt = default;
				}
				
				// If the forced reopen fails, this update is recorded as NoConnection.
				if (needReOpenSqlRedirector && !Infr.ReOpenSqlRedirector(force: true)) {
					newValue = OikConnectionState.NoConnection;
					isFullConnected = false;
				}
			}
			finally {
				// Runs even if the pool clear or the reopen throws. On a change it stores the
				// fields, zeroes the counter and raises Connected before the UI-thread events;
				// leaving full connection starts the delay timer.
				if (newValue != existingValue) {
					_connectionState = newValue;
					_sqlConnectionState = newSqlConnectionState;
					_connectionStateTimestamp = DateTime.Now;
					_connectionStateCounter = 0;
					if (isFullConnected && !wasFullConnected)
						Connected?.Invoke(this, EventArgs.Empty);
					SqlConnectionStateChanged.RaiseOnUIThreadBegin(newSqlConnectionState);
					IsConnectedChanged.RaiseOnUIThreadBegin(newValue == OikConnectionState.FullConnection);
					if (isFullConnected != wasFullConnected)
						PrivateIsConnectedChanged?.Invoke(this, EventArgs.Empty);
					if (isFullConnected && !wasFullConnected)
						IsConnectedDelayedChanged.RaiseOnUIThreadBegin(true);
					_isTimerStarted = !isFullConnected & wasFullConnected;
				} else {
					// When the state is unchanged, the SQL state can still flip between Normal and
					// ReadOnly, and a reconnect within full connection raises
					// IsConnectedChanged(true) again.
					_connectionStateCounter++;

					if (newSqlConnectionState != existingSqlConnectionState) {
						_sqlConnectionState = newSqlConnectionState;
						SqlConnectionStateChanged.RaiseOnUIThreadBegin(newSqlConnectionState);
					}

					if (isFullConnectedChanged) {
						IsConnectedChanged.RaiseOnUIThreadBegin(newValue == OikConnectionState.FullConnection);
					}
				}
			}
			#endregion Установка полей записи и активация событий
		}

		/// <inheritdoc/>
		public void UpdateServerTime(DateTime serverTime) {
			// Stores only the offset, so ServerTime keeps moving with the local clock.
			_serverSubLocal = serverTime.Subtract(DateTime.Now);
			_serverTimeGot = true;
		}

		#region Support Interface implementation
		void ICommonServerService.SetTmCid(int tmCid) { }

		void ICommonServerService.SetCreateOikSqlConnection(Func<ICommonOikSqlConnection> createOikSqlConnection) { }

		/// <summary>
		/// The IBackgroundService adapters run start and stop synchronously and ignore the token.
		/// </summary>
		Task IBackgroundService.StartAsync(CancellationToken cancellationToken) {
			EnsureStarted();
			return Task.CompletedTask;
		}

		Task IBackgroundService.StartAsync() {
			EnsureStarted();
			return Task.CompletedTask;
		}

		Task IBackgroundService.StopAsync(CancellationToken cancellationToken) {
			EnsureStopped();
			return Task.CompletedTask;
		}
		Task IBackgroundService.StopAsync() {
			EnsureStopped();
			return Task.CompletedTask;
		}
		#endregion Support Interface implementation
	}
}
