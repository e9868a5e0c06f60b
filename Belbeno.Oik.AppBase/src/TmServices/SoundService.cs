/*
 * Picks a single alert sound from the connection state and the event importance digest, then plays
 * it again and again on a loop runner. ResolveAndApplyActualSound runs on activation, on
 * connection changes and on digest changes. It maps the situation to an entry id, looks up the
 * registered SoundEntry and stores it as the ordered entry under the runner's synchronization.
 * DoJobAsync takes the ordered entry, plays it and sleeps for the entry's repeat interval.
 * Playback makes sure a replica of the sound file exists and plays it on the thread pool. Entries
 * must be added before resolving, or no sound is found.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.Threads;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Serilog.Events;



namespace AppBaseNs.TmServices {
	public class SoundEntry {
		public SoundEntry() {	}

		public SoundEntry(int entryId, int fileId, int repeatIntervalInMs) {
			EntryId = entryId;
			FileId = fileId;
			RepeatIntervalInMs = repeatIntervalInMs;
		}

		public int EntryId {get;}
		public int FileId {get;}
		/// <summary>
		/// Used as the loop's sleep after a play; entries with zero or negative values are never
		/// ordered by ResolveAndApplyActualSound.
		/// </summary>
		public int RepeatIntervalInMs {get;}
	}

	public class SoundService : AsyncLoopRunner, ISoundService {
		private readonly System.Media.SoundPlayer _soundPlayer;
		/// <summary>
		/// Keyed by EntryId; AddEntry throws on a duplicate id.
		/// </summary>
		private readonly Dictionary<int, SoundEntry> _soundEntries = new();
		private ITmEventBroker _eventBroker;
		/// <summary>
		/// Written by OrderExecute and read by ExtractEntryForExecute, each time inside
		/// ExecuteSynchronizedAction.
		/// </summary>
		private SoundEntry _orderedEntry;
		/// <summary>
		/// The entry the loop last took; compared by reference to avoid waking the loop for the
		/// same entry.
		/// </summary>
		private SoundEntry _executingEntry;
		private bool _inPause;


		/// <summary>
		/// On when sound suspension is disabled by the app, whatever the user setting.
		/// </summary>
		public static bool UseService(AppSettingsDto appSettings, UserSettingsDto userSettings) {
			return appSettings.IsSoundSuspensionDisabled || userSettings.UseSound;
		}

		public static bool UserCanServiceOff(AppSettingsDto appSettings) {
			return !appSettings.IsSoundSuspensionDisabled;
		}

		public static bool UserCanServicePause(AppSettingsDto appSettings) {
			return !appSettings.IsSoundSuspensionDisabled;
		}


		public bool InPause => _inPause;

		public bool CanSuspend => UserCanServicePause(Infr.DataContext.GetAppSettings());


		/// <inheritdoc/>
		public event EventHandler StatusChanged;


		public SoundService(Infrastructure infr)
			: base("SoundService", infr, ExecutionContextType.ThreadPool, -1, true) {
			_soundPlayer = new System.Media.SoundPlayer();
		}


		public IReadOnlyCollection<SoundEntry> GetEntries() {
			return _soundEntries.Values;
		}

		public void ClearEntries() {
			_soundEntries.Clear();
		}

		public void AddEntry(SoundEntry entry) {
			_soundEntries.Add(entry.EntryId, entry);
		}

		public bool TryGetEntry(int entryId, out SoundEntry entry) {
			return _soundEntries.TryGetValue(entryId, out entry);
		}


		#region Инициализация, хуки
		/// <summary>
		/// Works only from NotStarted. It resolves the current sound before starting the loop so
		/// the first pass already has an entry, and it logs if the runner did not reach Started.
		/// </summary>
		public async Task Activate() {
			if (RunnerStatus != RunnerStatus.NotStarted) {
				JoLog.Write(LogEventLevel.Information, 2, 5, () => $"{Label}: Activate is failed [1].", null, false);
				return;
			}
			
			Infr.ServerService.IsConnectedChanged.AddHandler(OnIsConnectedChanged);
			_eventBroker = Infr.TmEventBroker;
			if (_eventBroker != null) {
				_eventBroker.SoundDigestChanged += SoundDigestChanged;
			}
			
			ResolveAndApplyActualSound();
			await StartAsync();

			if (RunnerStatus != RunnerStatus.Started) {
				JoLog.Write(LogEventLevel.Information, 2, 5, () => $"{Label}: Activate is failed [2].", null, false);
			}
		}

		public async Task Deactivate() {
			if (RunnerStatus == RunnerStatus.NotStarted) {
				return;
			}
			
			Infr.ServerService.IsConnectedChanged.RemoveHandler(OnIsConnectedChanged);
			if (_eventBroker != null) {
				_eventBroker.SoundDigestChanged -= SoundDigestChanged;
				_eventBroker = null;
			}
			await StopAsync();
		}

		private void OnIsConnectedChanged(bool isConnected) {
			ResolveAndApplyActualSound();
		}

		/// <summary>
		/// Passes the new digest straight in so the broker is not queried again.
		/// </summary>
		private void SoundDigestChanged(object sender, EventArgs<TmEventImportances> e) {
			ResolveAndApplyActualSoundCore(e.Value);
		}
		#endregion Инициализация, хуки


		#region Приостановка и возобновление
		/// <summary>
		/// While paused the loop keeps running, but every pass returns at once; Resume wakes the
		/// loop so a pending sound plays again.
		/// </summary>
		public void Suspend() {
			if (_inPause || !CanSuspend) {
				return;
			}

			_inPause = true;
			StatusChanged?.Invoke(this, EventArgs.Empty);
		}
		
		public void Resume() {
			if (!_inPause) {
				return;
			}

			_inPause = false;
			StatusChanged?.Invoke(this, EventArgs.Empty);
			Awake();
		}
		#endregion Приостановка и возобновление


		#region Работа
		/// <inheritdoc/>
		protected override Task DoJobAsync(CancellationToken stopToken) {
			// Set before any early return, so only a pass that plays uses the entry's interval.
			SleepAfterJobInMilliseconds = -1;

			if (_inPause) {
				return Task.CompletedTask;
			}

			SoundEntry currEntry = ExtractEntryForExecute();
			if (IsNeedStop(stopToken)) {
				return Task.CompletedTask;
			}

			if (currEntry == null) {
				return Task.CompletedTask;
			}

			try {
				PlaySoundEntry(currEntry);
			} catch (Exception) {
			}
			
			// Example: an interval of 5000 plays the same ordered entry again about 5 seconds
			// later, unless a newer resolve has changed it.
			SleepAfterJobInMilliseconds = currEntry.RepeatIntervalInMs;
			return Task.CompletedTask;
		}

		private SoundEntry ExtractEntryForExecute() {
			var ctx = new CustomContext();
			ExecuteSynchronizedAction(ctx => {
				_executingEntry = _orderedEntry;
				ctx.Entry = _executingEntry;
			}, ctx);
			return ctx.Entry;
		}

		/// <summary>Опрашивает другие сервисы для выяснения приоритета сигнала звукового и выставляет соответствующий указатель.</summary>
		public void ResolveAndApplyActualSound() {
			ResolveAndApplyActualSoundCore(default);
		}

		/// <summary>
		/// Lost connection gives 1. Otherwise the first digest flag found in the order PKOffed 13,
		/// CAOffed 12, EAOffed 11, CallAttention 10 wins, so CAOffed with CallAttention gives 12.
		/// The digest comes from the argument, then the broker, then None. A service that is not
		/// started gives -1 and no sound.
		/// </summary>
		private void ResolveAndApplyActualSoundCore(TmEventImportances? optEventsDigest) {
			var entryId = -1;

			if (Infr.ServerService.IsStarted) {
				if (!Infr.ServerService.IsConnected) {
					entryId = 1;
				}

				if (entryId == -1) {
					var eventsDigest = optEventsDigest ?? _eventBroker?.GetSoundDigest()??TmEventImportances.None;
					if (eventsDigest != TmEventImportances.None) {
						if ((eventsDigest & TmEventImportances.PKOffed) != 0) {
							entryId = 13;
						} else if ((eventsDigest & TmEventImportances.CAOffed) != 0) {
							entryId = 12;
						} else if ((eventsDigest & TmEventImportances.EAOffed) != 0) {
							entryId = 11;
						} else if ((eventsDigest & TmEventImportances.CallAttention) != 0) {
							entryId = 10;
						}
					}
				}
			}

			SoundEntry entry = null;
			if (entryId > 0) {
				_soundEntries.TryGetValue(entryId, out entry);
				if (entry != null && entry.RepeatIntervalInMs <= 0) {
					entry = null;
				}
			}

			OrderExecute(entry);
		}

		/// <summary>
		/// Always stores the entry but wakes the loop only for a non-null entry other than the one
		/// executing. A null entry lets the current sleep expire, and the next pass then finds
		/// nothing to play.
		/// </summary>
		private void OrderExecute(SoundEntry entry) {
			ExecuteSynchronizedAction(ctx => {
				_orderedEntry = entry;
				if (ReferenceEquals(entry, _executingEntry))
					return;

				if (entry == null)
					return;

				AwakeUnsafe();
			}, entry);
		}
		#endregion Работа


		#region Воспроизведение
		/// <inheritdoc/>
		public void PlaySoundEntry(int entryId) {
			// An unknown id resolves to null, so nothing is played.
			SoundEntry entry = ResolveSoundEntry(entryId);
			PlaySoundEntry(entry);
		}

		private SoundEntry ResolveSoundEntry(int entryId) {
			if (!_soundEntries.TryGetValue(entryId, out SoundEntry entry)) {
				return null;
			}

			return entry;
		}

		/// <inheritdoc/>
		public void PlaySoundEntry(SoundEntry entry) {
			if (entry == null) {
				return;
			}

			// Without a local replica of the file, nothing is played.
			if (!Infr.DbFileService.EnsureReplicaFile(entry.FileId)) {
				return;
			}

			string soundLocation = Infr.DbFileService.GetReplicaFileFullPath(entry.FileId);
			// Queued on the thread pool; the single shared player is given the new location for
			// each play.
			ThreadPool.QueueUserWorkItem(PlaySoundHandler, soundLocation);
		}

		private void PlaySoundHandler(object state) {
			string soundLocation = (string) state;
			try {
				_soundPlayer.SoundLocation = soundLocation;
				_soundPlayer.Play();
			} catch (Exception) {
			}
		}
		#endregion Воспроизведение


		#region CustomContext
		/// <summary>
		/// Carries the entry out of the synchronized action to the caller.
		/// </summary>
		private class CustomContext {
			public SoundEntry Entry { get; set; }
		}
		#endregion CustomContext
	}
}
