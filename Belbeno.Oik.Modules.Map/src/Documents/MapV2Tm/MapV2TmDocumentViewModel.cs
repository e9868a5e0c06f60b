/*
 * Holds three telemetry tag lists (statuses, analogs, accums), each paired with a display toggle
 * that is bound to the view. SetInput replaces all three lists, sorting each one by TmAddr, and
 * then moves the toggle away from a list that came in empty. The context actions hand each tag's
 * address to the shell or to the analog service. Clipboard, map-focus and scheme actions
 * dereference the owner with the null-forgiving operator, so SetOwner must be called with a
 * non-null map before any of them runs.
 */
#nullable enable
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Clipboard = System.Windows.Clipboard;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2Tm
{
    /// <summary>
    /// NonShared makes MEF build a new instance for each import, so every map gets its own
    /// telemetry document and its own lists.
    /// </summary>
    [RegularDocument(FactoryId = FactoryIds.MapV2TmDocument, DocumentType = typeof(IMapV2TmDocument), FactoryName = "Телеметрия карты")]
    [Export(typeof(IMapV2TmDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MapV2TmDocumentViewModel : Document, IMapV2TmDocument
    {
        private readonly IShell _shell;
        private readonly ITmAnalogService _tmAnalogService;
        private IMapV2Document? _owner;

        [ImportingConstructor]
        public MapV2TmDocumentViewModel(IShell shell, IInfrastructure infr, ITmAnalogService tmAnalogService)
        {
            _shell = shell;
            _tmAnalogService = tmAnalogService;
            // The analog service is given this document as its owner during construction, before
            // any analog action can reach it.
            _tmAnalogService.SetOwner(this);
            DisplayName = "Телеметрия карты";
            // The setting is read only once; the property has no setter, so a later change to the
            // user setting does not reach an open document.
            IsTmAddrVisible = infr.DataContext.GetUserSettings().IsTablesTmAddrVisible;
        }

        public IObservableCollection<TmStatus> Statuses { get; } = new BindableCollection<TmStatus>();
        public IObservableCollection<TmAnalog> Analogs { get; } = new BindableCollection<TmAnalog>();
        public IObservableCollection<TmAccum> Accums { get; } = new BindableCollection<TmAccum>();

        /// <summary>
        /// Statuses is the only toggle that starts true. The toggles are independent flags, and
        /// ToggleToNonEmptyTags only ever sets one to true and never clears another.
        /// </summary>
        private bool _displayStatusesToggled = true;
        public bool DisplayStatusesToggled
        {
            get => _displayStatusesToggled;
            set
            {
                // The equality guard stops PropertyChanged from firing when a binding writes back
                // the value the property already holds.
                if (_displayStatusesToggled == value)
                {
                    return;
                }

                _displayStatusesToggled = value;
                OnPropertyChanged(nameof(DisplayStatusesToggled));
            }
        }

        private bool _displayAnalogsToggled;
        public bool DisplayAnalogsToggled
        {
            get => _displayAnalogsToggled;
            set
            {
                if (_displayAnalogsToggled == value)
                {
                    return;
                }

                _displayAnalogsToggled = value;
                OnPropertyChanged(nameof(DisplayAnalogsToggled));
            }
        }

        private bool _displayAccumsToggled;
        public bool DisplayAccumsToggled
        {
            get => _displayAccumsToggled;
            set
            {
                if (_displayAccumsToggled == value)
                {
                    return;
                }

                _displayAccumsToggled = value;
                OnPropertyChanged(nameof(DisplayAccumsToggled));
            }
        }

        public bool IsTmAddrVisible { get; }

        /// <summary>
        /// Returns this so calls can chain, as in SetOwner(map).SetInput(s, a, c).
        /// </summary>
        public IMapV2TmDocument SetOwner(IMapV2Document? owner)
        {
            _owner = owner;
            return this;
        }

        /// <summary>
        /// The caller's lists are only read. OrderBy copies them into the bindable collections in
        /// ascending TmAddr order, so the view always shows address order whatever the input order.
        /// </summary>
        public IMapV2TmDocument SetInput(List<TmStatus> statuses, List<TmAnalog> analogs, List<TmAccum> accums)
        {
            Statuses.Clear();
            Statuses.AddRange(statuses.OrderBy(x => x.TmAddr));
            Analogs.Clear();
            Analogs.AddRange(analogs.OrderBy(x => x.TmAddr));
            Accums.Clear();
            Accums.AddRange(accums.OrderBy(x => x.TmAddr));

            // This runs after all three collections are refilled, so it sees the new counts.
            ToggleToNonEmptyTags();

            return this;
        }

        /// <summary>
        /// Only the first branch whose toggle is set and whose list is empty runs, and it tries the
        /// other lists in a fixed order. Example: statuses toggled, 0 statuses, 3 analogs, 5 accums
        /// gives DisplayAnalogsToggled = true. If all three lists are empty, nothing changes.
        /// </summary>
        private void ToggleToNonEmptyTags()
        {
            if (DisplayStatusesToggled && Statuses.Count == 0)
            {
                if (Analogs.Count > 0)
                {
                    DisplayAnalogsToggled = true;
                }
                else if (Accums.Count > 0)
                {
                    DisplayAccumsToggled = true;
                }
            }
            else if (DisplayAnalogsToggled && Analogs.Count == 0)
            {
                if (Statuses.Count > 0)
                {
                    DisplayStatusesToggled = true;
                }
                else if (Accums.Count > 0)
                {
                    DisplayAccumsToggled = true;
                }
            }
            else if (DisplayAccumsToggled && Accums.Count == 0)
            {
                if (Statuses.Count > 0)
                {
                    DisplayStatusesToggled = true;
                }
                else if (Analogs.Count > 0)
                {
                    DisplayAnalogsToggled = true;
                }
            }
        }

        public void CopyNameToClipboard(TmTag tmTag)
        {
            Clipboard.SetText(tmTag.Name);
            _owner!.ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
        }

        public void CopyTmAddrToClipboard(TmTag tmTag)
        {
            // The address goes in as an application data object from AppDataFormats rather than as
            // plain text.
            Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
            _owner!.ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
        }

        /// <summary>
        /// These handlers are async void, so a fault in the awaited task never returns to the
        /// caller that invoked the action.
        /// </summary>
        public async void OpenAlarms(TmAnalog tmAnalog) =>
            await _tmAnalogService.OpenAlarms(tmAnalog);

        public async void UpdateAnalogTechParameters(TmAnalog tmAnalog) =>
            await _tmAnalogService.UpdateAnalogTechParameters(tmAnalog);

        public async void AddToQuickList(TmTag tmTag) =>
            await _shell.AddToQuickTmTagList(tmTag.TmAddr);

        public void OpenEventsArchive(TmTag tmTag) =>
            _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);

        public void OpenChart(TmTag tmTag) =>
            _shell.OpenChartInNewTab(tmTag.TmAddr);

        public async void OpenReport(TmTag tmTag) =>
            await _shell.OpenReportInNewTab(tmTag.TmAddr);

        public void OpenMap(TmTag tmTag)
        {
            if (!_owner!.TryFocusOnTmAddr(tmTag.TmAddr))
            {
                // This toast is raised by this document itself, not through the owner as in the
                // clipboard actions.
                ShowToast("ТМ-адрес не найден на карте");
            }
        }

        /// <summary>
        /// The base overload also receives the owner's workspace holder and a modal service
        /// prepared by the owner.
        /// </summary>
        public override async void OpenSchemeInLocation(DocumentOpenLocation location, TmTag tmTag) =>
            await OpenSchemeInLocation(location, tmTag.TmAddr, _owner!.TryGetWorkspaceHolder(), _owner.PrepareModalService());
    }
}
