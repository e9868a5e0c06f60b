/*
 * Lists the telemetry-bound statuses and analog parameters of a scheme document for one binding
 * mode, and forwards per-tag user commands to the shell, the scheme telemetry service and the
 * analog service. SetOwner must be called first: it stores the owning scheme document and hands it
 * to both services, and most commands later use that owner for toasts, telemetry refresh or
 * focusing. SetInput then sets the mode, renames the tab and refills Statuses and Analogs from the
 * bindings that fit that mode. Both setup methods return the instance so they can be chained.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.CimSchemeModel;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Xml.Serialization;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.Services;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimScheme
{
    /// <summary>
    /// Because of the NonShared policy MEF creates a new instance for each import, so every owner
    /// gets its own lists and mode.
    /// </summary>
    [Export(typeof(ICimSchemeBindings))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class CimSchemeBindingsViewModel : Document, ICimSchemeBindings
    {
        private readonly IShell _shell;
        private readonly SchemeTmService _schemeTmService;
        private readonly ITmAnalogService _tmAnalogService;

        /// <summary>
        /// Null until SetOwner runs, so commands that use it must come after that call.
        /// </summary>
        private ICimSchemeDocument _owner;
        private CimSchemeBindingsMode mode;

        public override DialogOptions GetDialogOptions()
        {
            return SchemeDialogOptions.Default;
        }

        public IObservableCollection<TmStatus> Statuses { get; }

        public IObservableCollection<TmAnalog> Analogs { get; }

        /// <summary>
        /// Set only through SetInput, and the setter raises a change notification only when the
        /// value actually differs.
        /// </summary>
        public CimSchemeBindingsMode Mode
        {
            get
            {
                return mode;
            }
            private set
            {
                if (mode == value)
                    return;
                mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        [ImportingConstructor]
        public CimSchemeBindingsViewModel(IShell shell, SchemeTmService schemeTmService,
            ITmAnalogService tmAnalogService)
        {
            _shell = shell;
            _schemeTmService = schemeTmService;
            _tmAnalogService = tmAnalogService;
            Statuses = new BindableCollection<TmStatus>();
            Analogs = new BindableCollection<TmAnalog>();
            DisplayName = "Дополнительно";
        }

        public ICimSchemeBindings SetOwner(ICimSchemeDocument owner)
        {
            _owner = owner;
            _schemeTmService.SetOwner(_owner);
            // The owner must also be a Document, since this cast throws InvalidCastException
            // otherwise.
            _tmAnalogService.SetOwner((Document)_owner);
            return this;
        }

        public ICimSchemeBindings SetInput(IEnumerable<CimBinding> bindings, CimSchemeBindingsMode mode)
        {
            // Mode is assigned before filtering because each binding is tested against it through
            // FitsTo.
            Mode = mode;
            DisplayName = Mode.GetDescription();

            // чистка статусов и аналоговых параметров
            Statuses.Clear();
            Analogs.Clear();

            // bindings - связанные с телеметрией объекты
            if (bindings == null)
                return this;

            // создание списков связанных с телеметрией СС и аналоговых параметров
            var statusesList = new List<TmStatus>();
            // Matches are gathered in plain lists first so each observable collection receives
            // them in one AddRange call rather than one add per tag.
            var analogsList = new List<TmAnalog>();

            // Example: with two fitting status bindings, one fitting analog binding and one
            // binding that does not fit, Statuses ends with two items and Analogs with one; a
            // fitting tag that is neither a TmStatus nor a TmAnalog is dropped.
            foreach (var binding in bindings)
            {
                if (binding.BindingType.FitsTo(Mode))
                {
                    if (binding.TmTag is TmStatus status)
                        statusesList.Add(status);
                    else if (binding.TmTag is TmAnalog analog)
                        analogsList.Add(analog);
                }
            }

            // заполнение выпадающих ListView списков СС и аналоговых параметров

            Statuses.AddRange(statusesList);
            Analogs.AddRange(analogsList);



            return this;
        }

        public void CopyNameToClipboard(TmTag tmTag)
        {
            Clipboard.SetText(tmTag.Name);
            _owner.ShowToast($"Наименование \"{tmTag.Name}\" скопировано в буфер обмена");
        }

        public void CopyTmAddrToClipboard(TmTag tmTag)
        {
            // The address is wrapped in an application data object instead of plain text, unlike
            // the name copy above.
            Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmTag.TmAddr));
            _owner.ShowToast($"Адрес {tmTag.TmAddr} скопирован в буфер обмена");
        }

        public async void AddToQuickList(TmTag tmTag)
        {
            await _shell.AddToQuickTmTagList(tmTag.TmAddr);
        }

        public void OpenEventsArchive(TmTag tmTag)
        {
            _shell.OpenEventsArchiveInNewTab(tmTag.TmAddr);
        }

        public void OpenChart(TmTag tmTag)
        {
            _shell.OpenChartInNewTab(tmTag.TmAddr);
        }

        public async void OpenReport(TmTag tmTag)
        {
            await _shell.OpenReportInNewTab(tmTag.TmAddr);
        }

        public async void SwitchStatusManually(TmStatus tmStatus)
        {
            await _schemeTmService.SwitchStatusManually(tmStatus);
        }

        public async void OpenAlarms(TmAnalog tmAnalog)
        {
            // The callback lets the analog service make the owner refresh its telemetry display;
            // when it runs is up to the service.
            await _tmAnalogService.OpenAlarms(tmAnalog, () => _owner.UpdateTelemetryInfo());
        }

        public async void UpdateAnalogTechParameters(TmAnalog tmAnalog)
        {
            await _tmAnalogService.UpdateAnalogTechParameters(
                tmAnalog, () => _owner.UpdateTelemetryInfo());
        }

        public async void SetAnalogManually(TmAnalog tmAnalog)
        {
            await _schemeTmService.SetAnalogManually(tmAnalog);
        }

        public async void OpenAnalog(TmAnalog tmAnalog)
        {
            await _schemeTmService.OpenAnalog(tmAnalog);
        }

        public void OpenScheme(TmTag tmTag)
        {
            // The dialog closes only when the owner found and focused the address; otherwise it
            // stays open.
            if (_owner.TryFocusOnTmAddr(tmTag.TmAddr))
                TryClose(true);
        }

        public async void TeleregulateByStepUp(TmTag tag)
        {
            // A tag that is not a TmAnalog reaches the service as null; the same holds for the
            // other three teleregulation commands.
            await _schemeTmService.TeleregulateByStepUp(tag as TmAnalog);
        }

        public async void TeleregulateByStepDown(TmTag tag)
        {
            await _schemeTmService.TeleregulateByStepDown(tag as TmAnalog);
        }

        public async void TeleregulateByCode(TmTag tag)
        {
            await _schemeTmService.TeleregulateByCode(tag as TmAnalog);
        }

        public async void TeleregulateByValue(TmTag tag)
        {
            await _schemeTmService.TeleregulateByValue(tag as TmAnalog);
        }

        public async void OpenDocumentInNewTab(BindingNameValue binding)
        {
            // Value must parse as a GUID, otherwise an error toast is shown and nothing opens;
            // this method reports through the owner's toast, while the two below use this
            // document's own ShowToastError.
            if (!Guid.TryParse(binding.Value, out var globalDocId))
            {
                _owner.ShowToastError("Некорректный идентификатор документа");
                return;
            }

            // A false result from the shell means no document with that identifier was found.
            var result = await _shell.OpenDocumentInNewTab(globalDocId);
            if (!result)
                _owner.ShowToastError("Ошибка: документ не найден в базе");
        }

        public async void OpenDocumentInOverview(BindingNameValue binding)
        {
            if (!Guid.TryParse(binding.Value, out var globalDocId))
            {
                ShowToastError("Некорректный идентификатор документа");
                return;
            }
            var result = await _shell.OpenDocumentInOverview(_owner.PrepareModalService(), globalDocId);
            if (!result)
                ShowToastError("Ошибка: документ не найден в базе");
        }

        public async void OpenDocumentWithGlobalDocId(BindingNameValue binding)
        {
            if (!Guid.TryParse(binding.Value, out var globalDocId))
            {
                ShowToastError("Некорректный идентификатор документа");
                return;
            }
            var result = await _shell.OpenDocumentWithGlobalDocId(globalDocId);
            if (!result)
                ShowToastError("Ошибка: документ не найден в базе");
        }
    }
}
