/*
 * Picks one alarm sound from the server connection state and the importance flags of
 * unacknowledged events in the hub's sound set, then hands the choice to a private FireItem that
 * plays it through a SoundPlayer. Activate subscribes to connection changes and to the set's
 * UnackedDigestChanged event, and both handlers re-run ResolveAndApplyActualSound. Sounds are
 * looked up by id in entries registered with AddEntry, and only entries with a positive repeat
 * interval can enable the item. Deactivate unsubscribes and disables the item.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.InfrastractureNs;
using AppBaseNs.Interfaces;

namespace AppBaseNs.TmServices
{
    public class SoundServiceXxx : ISoundServiceXxx
    {
        public Infrastructure Infr { get; }
        /// <summary>
        /// Sound entries keyed by sound id; AddEntry uses Dictionary.Add, so registering the same
        /// id twice throws until ClearEntries is called.
        /// </summary>
        private readonly Dictionary<int, SoundEntryXxx> _soundEntries = new Dictionary<int, SoundEntryXxx>();
        private readonly SoundPlayer _soundPlayer;
        private readonly FireItem _fireItem;
        private ITmEventSet _eventSet;

        public SoundServiceXxx(Infrastructure infr)
        {
            Infr = infr;
            _soundPlayer = new SoundPlayer();
            // Starts disabled, so nothing plays until ResolveAndApplyActualSound finds an entry.
            _fireItem = new FireItem(this) { IsDisabled = true };
        }

        public void ClearEntries() { _soundEntries.Clear(); }
        public void AddEntry(int entryId, SoundEntryXxx entry) { _soundEntries.Add(entryId, entry); }

        public void Activate()
        {
            Infr.ServerService.IsConnectedChangedEvent.AddHandler(OnIsConnectedChanged);
            _eventSet = Infr.TmEventHub.SoundSet;
            if (_eventSet != null)
                _eventSet.UnackedDigestChanged += _eventSet_UnackedDigestChanged;
            // Applies the current state right away instead of waiting for the first change event.
            // The set is whatever SoundSet the hub holds at this moment, so it is null if none was
            // chosen yet.
            ResolveAndApplyActualSound();
        }

        public void Deactivate()
        {
            Infr.ServerService.IsConnectedChangedEvent.RemoveHandler(OnIsConnectedChanged);
            if (_eventSet != null)
            {
                _eventSet.UnackedDigestChanged -= _eventSet_UnackedDigestChanged;
                _eventSet = null;
            }
            _fireItem.Update(it => it.IsDisabled = true);
        }

        private void OnIsConnectedChanged(bool isConnected, object a) { ResolveAndApplyActualSound(); }
        private void _eventSet_UnackedDigestChanged(object sender, Belbeno.Oik.Utils.EventArgs<TmEventImportances> e) { ResolveAndApplyActualSound(); }

        public void ResolveAndApplyActualSound()
        {
            var isConnected = Infr.ServerService.IsConnected;
            // With no set, the digest is zero and only the connection state can select a sound.
            var unackedDigest = _eventSet?.GetUnackedDigest() ?? default(TmEventImportances);
            var newSoundId = -1;

            // Losing the connection takes priority over every event importance.
            if (!isConnected)
                newSoundId = 1;
            if (newSoundId == -1 && unackedDigest != 0)
            {
                // The checks run from highest importance down and each one runs only while no id
                // is set, so the first match wins. For example, a digest of Major|Minor gives 12,
                // not 10.
                if ((unackedDigest & TmEventImportances.Important) != 0)
                    newSoundId = 13;
                if (newSoundId == -1)
                if ((unackedDigest & TmEventImportances.Major) != 0)
                    newSoundId = 12;
                if (newSoundId == -1)
                if ((unackedDigest & TmEventImportances.Average) != 0)
                    newSoundId = 11;
                if (newSoundId == -1)
                if ((unackedDigest & TmEventImportances.Minor) != 0)
                    newSoundId = 10;
            }

            SoundEntryXxx entry = null;
            if (newSoundId > 0)
            {
                _soundEntries.TryGetValue(newSoundId, out entry);
                // An entry with a zero or negative repeat interval is treated like a missing one
                // and leaves the item disabled.
                if (entry?.RepeatIntervalInMs <= 0)
                    entry = null;
            }
            _fireItem.Update(it =>
            {
                it.IsDisabled = entry == null;
                // The id is stored even when the item is disabled, so FireItem still sees changes
                // between ids.
                it.SoundId = newSoundId;
                if (entry != null)
                    it.RepeatIntervalInMs = entry.RepeatIntervalInMs;
            });
        }

        private SoundEntryXxx ResolveSoundEntry(int entryId)
        {
            if (!_soundEntries.TryGetValue(entryId, out var entry))
                return null;

            return entry;
        }

        public void PlaySoundEntry(int entryId)
        {
            var entry = ResolveSoundEntry(entryId);
            if (entry == null)
                return;

            // If the replica file for the entry cannot be ensured, nothing is played.
            if (!Infr.DbFileService.EnsureReplicaFile(entry.FileId))
                return;

            _soundPlayer.SoundLocation = Infr.DbFileService.GetReplicaFileFullPath(entry.FileId);
            _soundPlayer.Play();
        }

        private class FireItem : ItemBase
        {
            private readonly SoundServiceXxx _soundService;
            private int _readySoundId, _lastSoundId;

            public int SoundId { get; set; }

            public FireItem(SoundServiceXxx soundService) { _soundService = soundService; }
            /// <summary>
            /// Returns None for ids of zero or less, NewSettings when the id differs from the one
            /// played last, and LastSettings when it is the same. _readySoundId freezes the id that
            /// ExecuteAsyncCore will play.
            /// </summary>
            protected override SettingsType AnalyzeActualSettings()
            {
                _readySoundId = SoundId;
                if (_readySoundId <= 0)
                    return SettingsType.None;
                if (_readySoundId != _lastSoundId)
                    return SettingsType.NewSettings;
                return SettingsType.LastSettings;
            }

            protected override Task ExecuteAsyncCore()
            {
                _soundService.PlaySoundEntry(_readySoundId);
                // Recorded after playing, so the next analysis reports LastSettings for this id.
                _lastSoundId = _readySoundId;
                return Task.CompletedTask;
            }
        }
    }
}
