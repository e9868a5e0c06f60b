/*
 * Keeps the currently selected telemetry tag and CIM resource, plus short histories of selected
 * analogs and statuses. Each public setter funnels into one base-typed setter (TmTag or
 * CimResource), which calls every narrower private setter with an `as` cast. A value therefore
 * updates all typed slots it fits and leaves the other slots unchanged. Each private setter
 * ignores null and unchanged values; otherwise it stores the value and raises its own change
 * event. Readers can get the live histories per kind, or a merged copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Shared creation policy gives one instance per composition container, so every importer sees
    /// the same selection and history.
    /// </summary>
    [Export(typeof(IAppClipboard))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AppClipboard : IAppClipboard
    {
        /// <summary>
        /// Capacity 10 is also the history limit: the setter drops the oldest entry before
        /// inserting once Count reaches Capacity, so the list never grows past it.
        /// </summary>
        private readonly List<TmAnalog> _tmAnalogHistory = new List<TmAnalog>(10);
        private TmAnalog _tmAnalog;
        private readonly List<TmStatus> _tmStatusHistory = new List<TmStatus>(10);
        private TmStatus _tmStatus;
        private TmTag _tmTag;

        private void SetTmTag(TmTag value)
        {
            // Null is ignored rather than clearing the selection, so the public setters cannot
            // reset a slot.
            if (value is null) return;
            if (ReferenceEquals(_tmTag, value)) return;
            _tmTag = value;
            // Fires before the typed setters run, so TmTagChanged handlers may still see the old
            // TmAnalog or TmStatus.
            TmTagChangedEvent.RaiseOnCurrentThread();
        }

        private void SetTmAnalog(TmAnalog value)
        {
            if (value == null) return;
            // A repeat of the current analog neither raises the event nor reorders the history.
            if (_tmAnalog == value) return;

            _tmAnalog = value;
            TmAnalogChangedEvent.RaiseOnCurrentThread();

            // Matching uses Equals, so an equal but distinct instance is moved to the front and
            // replaces the stored one.
            var ix = _tmAnalogHistory.FindIndex(it => it.Equals(value));

            // Most-recent-first: with history [A, B, C], selecting B gives [B, A, C]; selecting a
            // new D when 10 entries are held drops the last and puts D first.
            if (ix != -1)
            {
                _tmAnalogHistory.RemoveAt(ix);
                _tmAnalogHistory.Insert(0, value);
            }
            else
            {
                if (_tmAnalogHistory.Count == _tmAnalogHistory.Capacity) _tmAnalogHistory.RemoveAt(_tmAnalogHistory.Count - 1);
                _tmAnalogHistory.Insert(0, value);
            }
        }

        private void SetTmStatus(TmStatus value)
        {
            if (value == null) return;
            if (_tmStatus == value) return;

            _tmStatus = value;
            TmStatusChangedEvent.RaiseOnCurrentThread();

            var ix = _tmStatusHistory.FindIndex(it => it.Equals(value));

            if (ix != -1)
            {
                _tmStatusHistory.RemoveAt(ix);
                _tmStatusHistory.Insert(0, value);
            }
            else
            {
                if (_tmStatusHistory.Count == _tmStatusHistory.Capacity) _tmStatusHistory.RemoveAt(_tmStatusHistory.Count - 1);
                // _tmStatus was just set to value, so this inserts the new selection at the front.
                _tmStatusHistory.Insert(0, _tmStatus);
            }
        }

        private void SetCimResource(AppBaseNs.DataServices.CimResource value)
        {
            if (value == null) return;
            if (ReferenceEquals(_cimResource, value)) return;
            _cimResource = value;
            CimResourceChangedEvent.RaiseOnCurrentThread();
        }

        private void SetCimEquipment(AppBaseNs.DataServices.CimEquipment value)
        {
            if (value == null) return;
            if (ReferenceEquals(_cimEquipment, value)) return;
            _cimEquipment = value;
            CimEquipmentChangedEvent.RaiseOnCurrentThread();
        }

        private void SetCimConductingEquipment(AppBaseNs.DataServices.CimConductingEquipment value)
        {
            if (value == null) return;
            if (ReferenceEquals(_cimConductingEquipment, value)) return;
            _cimConductingEquipment = value;
            CimConductingEquipmentChangedEvent.RaiseOnCurrentThread();
        }

        private void SetCimTerminal(AppBaseNs.DataServices.CimTerminal value)
        {
            if (value == null) return;
            if (ReferenceEquals(_cimTerminal, value)) return;
            _cimTerminal = value;
            CimTerminalChangedEvent.RaiseOnCurrentThread();
        }

        public TmTag TmTag
        {
            get => _tmTag;
            set
            {
                SetTmTag(value);
                // The as-casts give null for a tag of the other kind, and the null guard then
                // keeps the previous analog or status. For example, setting a status leaves the
                // last analog selected.
                SetTmAnalog(value as TmAnalog);
                SetTmStatus(value as TmStatus);
            }
        }

        public TmAnalog TmAnalog
        {
            get => _tmAnalog;
            // Routed through TmTag so the base tag slot and its event follow every typed
            // assignment.
            set => TmTag = value;
        }

        public TmStatus TmStatus
        {
            get => _tmStatus;
            set => TmTag = value;
        }

        AppBaseNs.DataServices.CimResource _cimResource;
        public AppBaseNs.DataServices.CimResource CimResource
        {
            get => _cimResource;
            set
            {
                // Same cascade as TmTag: the base slot first, then every narrower CIM slot the
                // value can be cast to.
                SetCimResource(value);
                SetCimEquipment(value as AppBaseNs.DataServices.CimEquipment);
                SetCimConductingEquipment(value as AppBaseNs.DataServices.CimConductingEquipment);
                SetCimTerminal(value as AppBaseNs.DataServices.CimTerminal);
            }
        }

        AppBaseNs.DataServices.CimEquipment _cimEquipment;
        public AppBaseNs.DataServices.CimEquipment CimEquipment
        {
            get => _cimEquipment;
            set => CimResource = value;
        }

        AppBaseNs.DataServices.CimConductingEquipment _cimConductingEquipment;
        public AppBaseNs.DataServices.CimConductingEquipment CimConductingEquipment
        {
            get => _cimConductingEquipment;
            set => CimResource = value;
        }

        AppBaseNs.DataServices.CimTerminal _cimTerminal;
        public AppBaseNs.DataServices.CimTerminal CimTerminal
        {
            get => _cimTerminal;
            set => CimResource = value;
        }

        /// <summary>
        /// Returns the live list, so callers see later changes and must not change the selection
        /// while iterating it.
        /// </summary>
        public IReadOnlyCollection<TmStatus> GetStatusHistory() => _tmStatusHistory;

        public IReadOnlyCollection<TmAnalog> GetAnalogHistory() => _tmAnalogHistory;

        /// <summary>
        /// Statuses come first, then analogs. Union drops equal entries, and ToArray returns a
        /// snapshot that later selections do not change.
        /// </summary>
        public IReadOnlyCollection<TmTag> GetTagHistory() =>
                _tmStatusHistory.Cast<TmTag>()
                  .Union(_tmAnalogHistory)
                  .ToArray();

        public IReadOnlyCollection<TmTag> GetTagHistory(TmaType tmaType)
        {
            switch (tmaType)
            {
                // Unknown means both kinds, merged; values not listed here get an empty result.
                case TmaType.Unknown:
                    return GetTagHistory();
                case TmaType.Status:
                    // IReadOnlyCollection is covariant, so the typed list can be returned as a
                    // collection of TmTag directly.
                    return _tmStatusHistory;
                case TmaType.Analog:
                    return _tmAnalogHistory;
                default:
                    return Array.Empty<TmTag>();
            }
        }

        /// <summary>
        /// Yields statuses and then analogs with no deduplication, unlike GetTagHistory.
        /// </summary>
        private IEnumerator<TmTag> GetTagHistoryEnumerator()
        {
            foreach (var st in _tmStatusHistory)
            {
                yield return st;
            }

            foreach (var an in _tmAnalogHistory)
            {
                yield return an;
            }
        }

        /// <summary>
        /// The action runs once per history entry. Selecting a tag inside the action changes the
        /// list being walked, and the List enumerator then throws.
        /// </summary>
        private void IterateTagHistory(Action<TmTag> action)
        {
            var ie = GetTagHistoryEnumerator();
            while(ie.MoveNext()) action(ie.Current);
        }

        /// <summary>
        /// Each event is raised from the matching private setter only when its stored value
        /// actually changes.
        /// </summary>
        public EventHandlerCollection TmTagChangedEvent { get; } = new EventHandlerCollection();
        public EventHandlerCollection TmAnalogChangedEvent { get; } = new EventHandlerCollection();
        public EventHandlerCollection TmStatusChangedEvent { get; } = new EventHandlerCollection();

        public EventHandlerCollection CimResourceChangedEvent { get; } = new EventHandlerCollection();
        public EventHandlerCollection CimEquipmentChangedEvent { get; } = new EventHandlerCollection();
        public EventHandlerCollection CimConductingEquipmentChangedEvent { get; } = new EventHandlerCollection();
        public EventHandlerCollection CimTerminalChangedEvent { get; } = new EventHandlerCollection();
    }
}
