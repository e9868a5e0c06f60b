/*
 * Holds topology trace results as paths of equipment for a popup side document and shows a
 * filtered copy of them. SetTrace replaces the stored traces after filling each trace's equipment
 * info from the database and records the trace type. It then refreshes the header and the filtered
 * view and raises the infrastructure's traces-changed event; ClearTrace empties the traces and
 * notifies the same way. FilteredTraces is rebuilt from Traces on each read according to three
 * display flags, and each flag's setter re-notifies it. MEF exports the class as non-shared, so
 * each import gets its own instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Caliburn.Micro;

using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

using Tin.Core;

namespace AppBaseNs.Ui.SideDocuments.ModelTopologyTrace
{
    /// <summary>
    ///     Viewmodel для вывода трисировки с физической моделью на схеме
    /// </summary>
    [PopupDocument(FactoryId = "ModelTopologyTrace", DocumentType = typeof(IModelTopologyTraceDocument),
        FactoryName = "Маршрут до источника")]
    [Export(typeof(IModelTopologyTraceDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ModelTopologyTraceDocumentViewModel : Document, IModelTopologyTraceDocument
    {
        /// <summary>
        /// Unfiltered traces as passed to SetTrace; they are cleared or filled only under a lock on
        /// this collection.
        /// </summary>
        public BindableCollection<CimEquipmentTrace> Traces { get; } = new BindableCollection<CimEquipmentTrace>();

        public BindableCollection<CimEquipmentTrace> FilteredTraces
        {
            get
            {
                // Built afresh on every read, so each flag setter only has to raise a change for
                // this property; each copy holds only the Equipment that FilterEquipment keeps,
                // and Traces itself is left unchanged.
                return new BindableCollection<CimEquipmentTrace>(Traces.Select(tr =>
                    new CimEquipmentTrace
                    {
                        Equipment = tr.Equipment.Where(FilterEquipment).ToList()
                    }));
            }
        }

        private readonly IInfrastructure _infr;

        private TmTopologyTraceType _traceType;

        public TmTopologyTraceType TraceType
        {
            get => _traceType;
            set
            {
                SetPropertyValue(ref _traceType, value);
                NotifyOfPropertyChange(() => FilteredTraces);
            }
        }

        public bool ShowAll
        {
            get => _showAll;
            set
            {
                SetPropertyValue(ref _showAll, value);
                NotifyOfPropertyChange(() => FilteredTraces);
            }
        }

        /// <summary>
        /// Defaults to true, so nothing is filtered out until the view clears it.
        /// </summary>
        private bool _showAll = true;

        public bool ShowOnlyNamedAndSwitchItems
        {
            get => _showOnlyNamedAndSwitchItems;
            set
            {
                SetPropertyValue(ref _showOnlyNamedAndSwitchItems, value);
                NotifyOfPropertyChange(() => FilteredTraces);
            }
        }

        private bool _showOnlyNamedAndSwitchItems;

        public bool ShowOnlyNamedItems
        {
            get => _showOnlyNamedItems;
            set
            {
                SetPropertyValue(ref _showOnlyNamedItems, value);
                NotifyOfPropertyChange(() => FilteredTraces);
            }
        }

        private bool _showOnlyNamedItems;

        /// <summary>
        /// Reads the field, so the text changes only after the type is set and HeaderTitle is
        /// notified; for example, ByTm with 3 stored traces gives the voltage-source route count
        /// with 3.
        /// </summary>
        public string HeaderTitle => _traceType switch
        {
            TmTopologyTraceType.ByTm => $"Маршрутов до источника напряжения: {Traces.Count}",
            TmTopologyTraceType.ByCommonTm => $"Маршрутов до источника заземления: {Traces.Count}",
            TmTopologyTraceType.LostElement => "Смежный участок сети",
            _ => "Трассировка сети"
        };


        public ModelTopologyTraceDocumentViewModel(IInfrastructure infr)
        {
            _infr = infr;
            DisplayName = "Трассировка сети";
        }

        public async Task SetTrace(TmTopologyTraceType type, List<CimEquipmentTrace> traces)
        {
            // Clearing first means a null or empty input leaves no traces; the early return
            // refreshes header and view but keeps the previous TraceType.
            lock (Traces)
                Traces.Clear();

            if (traces.IsNullOrEmpty())
            {
                NotifyOfPropertyChange(() => HeaderTitle);
                NotifyOfPropertyChange(() => FilteredTraces);
                _infr.ModelTopologyTracesChanged.RaiseOnBackgroundThread();
                return;
            }

            // Equipment info is filled one trace at a time and awaited before the traces are
            // added, so Traces only receives entries after their update.
            foreach (var trace in traces)
                await _infr.DbService.UpdateCimEquipmentInfo(trace.Equipment);

            lock (Traces)
                Traces.AddRange(traces);

            // Set after the traces are added, so its FilteredTraces notification already sees
            // them.
            TraceType = type;

            NotifyOfPropertyChange(() => HeaderTitle);
            NotifyOfPropertyChange(() => FilteredTraces);
            // Raised on both paths, after the collection and the notifications are updated.
            _infr.ModelTopologyTracesChanged.RaiseOnBackgroundThread();
        }

        public async void OpenScheme(CimEquipmentInfo element)
        {
            // Opens the scheme for the element's Id in the active tab or a new one.
            await _infr.Shell.OpenSchemeInActiveOrNewTab(element.Id);
        }

        public void ClearTrace()
        {
            lock (Traces)
                Traces.Clear();

            NotifyOfPropertyChange(() => FilteredTraces);
            _infr.ModelTopologyTracesChanged.RaiseOnBackgroundThread();
        }

        /// <summary>
        /// ShowAll overrides both narrower flags. Otherwise the named-and-switch flag drops items
        /// that have neither Name nor TmStatusAddr, and the named-only flag drops items without
        /// Name. For example, an item with no Name but with TmStatusAddr set is kept under
        /// named-and-switch alone and dropped once named-only is also on.
        /// </summary>
        private bool FilterEquipment(CimEquipmentInfo eq)
        {
            if (ShowAll)
                return true;

            if (ShowOnlyNamedAndSwitchItems && string.IsNullOrEmpty(eq.Name) &&
                string.IsNullOrEmpty(eq.TmStatusAddr))
                return false;

            return !ShowOnlyNamedItems || !string.IsNullOrEmpty(eq.Name);
        }
    }
}
