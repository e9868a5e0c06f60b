/*
 * Takes the bindings of one scheme object and fills four observable lists from them, keeping only
 * the bindings that fit the chosen mode: status tags, analog tags, plain-text parameters and
 * document-like references. Callers call SetOwner before SetInput or any action, because the owner
 * is used for toasts, for telemetry refresh callbacks, for focusing and for opening documents, and
 * SetOwner also passes the owner on to both services. Each action method takes a tag or binding
 * row from the view and forwards its address or value to the shell or to one of the services. The
 * MEF export is non-shared, so each import gets its own instance with its own lists.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

#endregion

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    /// <summary>
    /// Wraps a mode value with a checkable flag for display; equality and hash use only Id, so an
    /// instance equals another wrapper or a raw mode value with the same Id.
    /// </summary>
    public class SchemeBindingMode(SchemeBindingsMode id) : PropertyChangedBase
    {
        public SchemeBindingsMode Id { get; } = id;

        public string Name => Id.GetDescription();

        private bool _isChecked;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // The guard skips the setter and notification when the value is unchanged.
                if (_isChecked == value) return;

                Set(ref _isChecked, value);
                NotifyOfPropertyChange(nameof(IsChecked));
            }
        }

        public override int GetHashCode() => Id.GetHashCode();

        /// <summary>
        /// Any other object type, including null, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            switch (obj)
            {
                case SchemeBindingMode mode:
                    return Equals(mode);
                case SchemeBindingsMode schemeBindingsMode:
                    return Equals(schemeBindingsMode);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The null-conditional access means a null argument is compared instead of throwing.
        /// </summary>
        public bool Equals(SchemeBindingMode other) => Id == other?.Id;

        public bool Equals(SchemeBindingsMode other) => Id == other;
    }

    [Export(typeof(ISchemeBindings))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeBindingsViewModel : Document, ISchemeBindings
    {
        private readonly IShell _shell;
        private readonly SchemeTmService _schemeTmService;
        private readonly ITmAnalogService _tmAnalogService;
        /// <summary>
        /// Set only by SetOwner; every member that reaches the owner depends on that call having
        /// been made first.
        /// </summary>
        private ISchemeDocument _owner;

        public override DialogOptions GetDialogOptions() => SchemeDialogOptions.Default;

        public IObservableCollection<TmStatus> Statuses { get; }

        public IObservableCollection<TmAnalog> Analogs { get; }

        /// <summary>
        /// Replacing the whole collection raises TechParams change notification; the constructor
        /// assigns through this setter too.
        /// </summary>
        private IObservableCollection<BindingNameValue> _techParams;

        public IObservableCollection<BindingNameValue> TechParams
        {
            get => _techParams;
            set
            {
                if (Equals(_techParams, value)) return;
                _techParams = value;
                OnPropertyChanged(nameof(TechParams));
            }
        }

        private IObservableCollection<BindingNameValue> _techDocuments;

        public IObservableCollection<BindingNameValue> TechDocuments
        {
            get => _techDocuments;
            set
            {
                if (Equals(_techDocuments, value)) return;
                _techDocuments = value;
                OnPropertyChanged(nameof(TechDocuments));
            }
        }

        /// <summary>
        /// The setter is private, so Mode changes only through SetInput.
        /// </summary>
        private SchemeBindingsMode _mode;

        public SchemeBindingsMode Mode
        {
            get => _mode;
            private set
            {
                if (_mode == value) return;
                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        [ImportingConstructor]
        public SchemeBindingsViewModel(
                IShell shell,
                SchemeTmService schemeTmService,
                ITmAnalogService tmAnalogService
        )
        {
            _shell = shell;
            _schemeTmService = schemeTmService;
            _tmAnalogService = tmAnalogService;

            Statuses = new BindableCollection<TmStatus>();
            Analogs = new BindableCollection<TmAnalog>();
            TechParams = new BindableCollection<BindingNameValue>();
            TechDocuments = new BindableCollection<BindingNameValue>();

            DisplayName = "Дополнительно";
        }

        public ISchemeBindings SetOwner(ISchemeDocument owner)
        {
            _owner = owner;

            // Both services receive the same owner; the cast on the next line throws
            // InvalidCastException if the owner is not a Document.
            _schemeTmService.SetOwner(owner);
            _tmAnalogService.SetOwner((Document)owner);

            return this;
        }

        /// <summary>
        /// Returns this so calls can be chained. Results are gathered in local lists first and
        /// added with one AddRange per collection, so bound views get one batch per list rather
        /// than one update per item.
        /// </summary>
        public ISchemeBindings SetInput(IEnumerable<TobBinding> bindings, SchemeBindingsMode mode)
        {
            Mode = mode;
            DisplayName = Mode.GetDescription();

            // Clearing happens before the null check, so a null input still updates the mode and
            // title but leaves all four lists empty.
            Statuses.Clear();
            Analogs.Clear();
            TechParams.Clear();
            TechDocuments.Clear();

            if (bindings == null) return this;

            List<TmStatus> statuses = [];
            List<TmAnalog> analogs = [];
            List<BindingNameValue> techParams = [];
            List<BindingNameValue> techDocs = [];

            foreach (var tobBinding in bindings)
            {
                // Bindings whose type does not fit the mode are dropped before any sorting.
                if (!tobBinding.BindingType.FitsTo(Mode))
                    continue;

                // The tag is checked before the binding type, so any binding carrying a status or
                // analog tag lands in those lists whatever its type, and continue keeps it out of
                // the text lists.
                if (tobBinding.TmTag is TmStatus tmStatus)
                {
                    statuses.Add(tmStatus);
                    continue;
                }

                if (tobBinding.TmTag is TmAnalog tmAnalog)
                {
                    analogs.Add(tmAnalog);
                    continue;
                }

                // String bindings become parameters and the listed document-like types become
                // document rows; a Line binding whose value is a GUID string, for example, ends up
                // in TechDocuments, where OpenDocumentInLocation parses that value. Types not
                // listed here are dropped.
                switch (tobBinding.BindingType)
                {
                    case TobBindingType.String:
                        techParams.Add(new BindingNameValue(tobBinding.Name, tobBinding.Value));
                        break;
                    case TobBindingType.DocTu:
                    case TobBindingType.DocCommon:
                    case TobBindingType.SpecialExecutiveDoc:
                    case TobBindingType.ProtectiveDoc:
                    case TobBindingType.TaskForAdmission:
                    case TobBindingType.Facility:
                    case TobBindingType.Line:
                    case TobBindingType.PowerUnit:
                    case TobBindingType.Affair:
                        techDocs.Add(new BindingNameValue(tobBinding.Name, tobBinding.Value));
                        break;
                }
            }

            Statuses.AddRange(statuses);
            Analogs.AddRange(analogs);
            TechParams.AddRange(techParams);
            TechDocuments.AddRange(techDocs);

            return this;
        }

        public void CopyNameToClipboard(TmTag tmTag)
        {
            Clipboard.SetText(tmTag.Name);
            _owner.ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
        }

        /// <summary>
        /// The address goes on the clipboard as a data object built by AppDataFormats, not as plain
        /// text, so a receiver that understands that format can read it as an address.
        /// </summary>
        public void CopyTmAddrToClipboard(TmTag tmTag)
        {
            var dataObject = AppDataFormats.CreateDataObject(tmTag.TmAddr);
            Clipboard.SetDataObject(dataObject);

            _owner.ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
        }

        /// <summary>
        /// The shell-based actions pass only the tag address, and each opens its result in a new
        /// tab.
        /// </summary>
        public async void AddToQuickList(TmTag tmTag) => await _shell.AddToQuickTmTagList(tmTag.TmAddr);

        public void OpenEventsArchive(TmTag tmTag) => _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);

        public void OpenChart(TmTag tmTag) => _shell.OpenChartInNewTab(tmTag.TmAddr);

        public async void OpenReport(TmTag tmTag) => await _shell.OpenReportInNewTab(tmTag.TmAddr);

        /// <summary>
        /// Manual status, analog and teleregulation actions are handed to the scheme service, which
        /// was given the owner in SetOwner.
        /// </summary>
        public async void SwitchStatusManually(TmStatus tmStatus) => await _schemeTmService.SwitchStatusManually(tmStatus);

        public async void OpenAlarms(TmAnalog tmAnalog)
        {
            // The callback refreshes the scheme's telemetry after the alarm settings change.
            await _tmAnalogService.OpenAlarms(tmAnalog, () => _owner.UpdateTelemetryInfo());
        }

        public async void SetAnalogManually(TmAnalog tmAnalog) => await _schemeTmService.SetAnalogManually(tmAnalog);

        public async void OpenAnalog(TmAnalog tmAnalog) => await _schemeTmService.OpenAnalog(tmAnalog);

        public async void UpdateAnalogTechParameters(TmAnalog tmAnalog)
        {
            // Uses the same telemetry refresh callback as OpenAlarms.
            await _tmAnalogService.UpdateAnalogTechParameters(tmAnalog, () => _owner.UpdateTelemetryInfo());
        }

        /// <summary>
        /// The dialog closes only if the owner managed to focus the address, so a tag that is not
        /// on the scheme leaves it open.
        /// </summary>
        public void OpenScheme(TmTag tmTag)
        {
            var isFocused = _owner.TryFocusOnTmAddr(tmTag.TmAddr);

            if (isFocused)
                TryClose(true);
        }

        /// <summary>
        /// The as-cast passes null for any tag that is not an analog.
        /// </summary>
        public async void TeleregulateByStepUp(TmTag tag) => await _schemeTmService.TeleregulateByStepUp(tag as TmAnalog);

        public async void TeleregulateByStepDown(TmTag tag) => await _schemeTmService.TeleregulateByStepDown(tag as TmAnalog);

        public async void TeleregulateByCode(TmTag tag) => await _schemeTmService.TeleregulateByCode(tag as TmAnalog);

        public async void TeleregulateByValue(TmTag tag) => await _schemeTmService.TeleregulateByValue(tag as TmAnalog);

        /// <summary>
        /// The binding value must parse as a GUID; otherwise an error toast is shown and nothing
        /// opens. The lookup uses DocumentType.None together with the owner's workspace holder and
        /// modal service. On success, this dialog closes only for the modal-window location, and
        /// other locations leave it open.
        /// </summary>
        public async void OpenDocumentInLocation(DocumentOpenLocation location, BindingNameValue binding)
        {
            if (!Guid.TryParse(binding.Value, out var documentId))
            {
                _owner.ShowToastError("Некорректный идентификатор документа");
                return;
            }

            var success = await TryOpenDocumentInLocation(
                    location, documentId, DocumentType.None,
                    _owner.TryGetWorkspaceHolder(),
                    _owner.PrepareModalService()
            );

            if (!success)
            {
                _owner.ShowToastError("Ошибка: документ не найден в базе");
                return;
            }

            if (location == DocumentOpenLocation.ModalWindow)
                TryClose(true);
        }
    }
}
