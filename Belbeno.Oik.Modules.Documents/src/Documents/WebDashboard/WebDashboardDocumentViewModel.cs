/*
 * View model for a document whose page content is fetched by GUID, handed to the view together
 * with a JavaScript bridge, and backed by lists of statuses and analogs. CanChangeDocIdAsync does
 * the whole load: it resets state, validates the key, fetches the DTO, waits for the view,
 * initializes the page, fills telemetry properties and then values, and finally raises
 * ContentLoadedEvent. Polling activation starts a background loop that refreshes values every
 * UpdateInterval milliseconds until deactivation stops it. TmStatuses and TmAnalogs are the state
 * shared by the load and the loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;

namespace Belbeno.Oik.Modules.Documents.Documents.WebDashboard {
    
    /// <summary>
    ///     Документ «Web-страница».
    /// </summary>
    [RegularDocument(
        FactoryId = FactoryIds.WebDashboard,
        IconKey = "|TabWebDashboard",
        FactoryName = "Web-страница",
        DocumentType = typeof(IWebDashboardDocument))]
    [Export(typeof(IWebDashboardDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class WebDashboardDocumentViewModel : Document, IWebDashboardDocument {
        /// <summary>
        /// Ties polling to content having loaded; ContentLoadedEvent is raised only at the
        /// successful end of CanChangeDocIdAsync.
        /// </summary>
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.AfterContentLoaded;

        /// <summary>
        /// Delay in milliseconds between loop refreshes, default 1000; the loop reads it on every
        /// iteration, so a change applies from the next wait.
        /// </summary>
        public int UpdateInterval {
            get => _updateInterval;
            set {
                if (_updateInterval == value) return;
                _updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }
        
        /// <summary>
        /// The same list instances are passed to every telemetry request; they start empty.
        /// </summary>
        public List<TmStatus> TmStatuses { get; } = new List<TmStatus>();
        public List<TmAnalog> TmAnalogs { get; } = new List<TmAnalog>();

        /// <summary>
        /// Stream over the DTO's content bytes, cleared at each load start and disposed on release.
        /// </summary>
        public MemoryStream WebSource {
            get => _webSource;
            private set {
                if (Equals(_webSource, value)) return;
                _webSource = value;
                OnPropertyChanged(nameof(WebSource));
            }
        }

        /// <summary>
        /// True from the start of a load until it either succeeds or fails.
        /// </summary>
        public bool IsBusy {
            get => _isBusy;
            set {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Null while loading or on success; otherwise holds the reason the last load failed.
        /// </summary>
        public string LoadErrorMessage {
            get => _loadErrorMessage;
            set {
                if (string.Equals(_loadErrorMessage, value)) return;
                _loadErrorMessage = value;
                OnPropertyChanged(nameof(LoadErrorMessage));
            }
        }
        
        /// <summary>
        /// Becomes true only after a load has fully succeeded.
        /// </summary>
        public bool IsContainerVisible {
            get => _isContainerVisible;
            private set {
                if (_isContainerVisible == value) return;
                _isContainerVisible = value;
                OnPropertyChanged(nameof(IsContainerVisible));
            }
        }
        
        private readonly IOikDataApi _api;

        private readonly IInfrastructure _infr;

        /// <summary>
        /// Created once and passed to the view on every page initialization.
        /// </summary>
        private readonly JavascriptBridge _javascriptBridge;

        /// <summary>
        /// Null if the loaded view does not implement IWebDashboardView.
        /// </summary>
        private IWebDashboardView _view;
        
        private int _updateInterval = 1000;

        /// <summary>
        /// Replaced with a new instance on each polling activation.
        /// </summary>
        private UpdateService _updateService;

        private MemoryStream _webSource;

        private bool _isBusy;

        private string _loadErrorMessage;

        private bool _isContainerVisible;

        [ImportingConstructor]
        public WebDashboardDocumentViewModel(IOikDataApi api, IInfrastructure infr) {
            _api = api;
            _infr = infr;

            _javascriptBridge = new JavascriptBridge(owner: this);

            DisplayName = "Web";
        }

        protected override void OnViewLoaded(object view) {
            base.OnViewLoaded(view);

            _view = view as IWebDashboardView;
        }

        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext) {
            // Reset first so that neither a failed load nor a repeated load keeps showing the
            // previous page or error.
            IsBusy = true;
            LoadErrorMessage = null;
            WebSource = null;
            IsContainerVisible = false;

            // Covers a null key as well, since a null Type never equals Guid.
            if (newId?.Type != VarKeyType.Guid) {
                IsBusy = false;
                LoadErrorMessage = "Ошибка: некорректный идентификатор документа";
                return false;
            }

            DocumentWebDashboardDto dto;
            try {
                // Any fetch failure is reported through LoadErrorMessage rather than thrown.
                dto = await DocumentHelper.Create(DocumentType.WebDashboard)
                    .GetDto<DocumentWebDashboardDto>(newId.GuidValue);
            } catch (Exception ex) {
                IsBusy = false;
                LoadErrorMessage = ex.Message;
                return false;
            }

            DisplayName = dto.Name;
            // Wraps dto.Content as a fixed-size stream for the view.
            WebSource = new MemoryStream(dto.Content);

            try {
                // The view is needed before the page can be initialized, because _view is only
                // assigned in OnViewLoaded.
                await WaitViewLoadedAsync();
                await _view.InitWebPage(WebSource, _javascriptBridge);

                // Properties and class data are loaded before current values. Duplicate addresses
                // in either list make ToDictionary throw, which fails the load with that
                // exception's message.
                await UpdateTelemetryInfo();
                await UpdateTelemetry();
            } catch (Exception ex) {
                IsBusy = false;
                LoadErrorMessage = ex.Message;
                return false;
            }

            IsBusy = false;
            IsContainerVisible = true;
            // Raised on the UI thread, after the visibility flags have been set.
            ContentLoadedEvent.RaiseOnUIThread();

            return true;
        }

        protected override void OnPollingActivated(bool isFirst) {
            // The start call is not awaited, so activation returns at once while the loop runs.
            _updateService = new UpdateService(owner: this);
            _updateService.StartAsync();

            _view.NotifyOfActivated();
        }

        protected override void OnPollingDeactivated(bool isLast) {
            // The view is notified before the loop is asked to stop.
            _view.NotifyOfDeactivated();
            _updateService.StopAsync();
        }

        private async Task UpdateTelemetry() {
            // Statuses and analogs are requested concurrently; if either request faults, the whole
            // refresh faults.
            await Task.WhenAll(
                _api.UpdateStatuses(TmStatuses),
                _api.UpdateAnalogs(TmAnalogs)
            );
        }

        private async Task UpdateTelemetryInfo() {
            await Task.WhenAll(
                _api.UpdateStatusesPropertiesAndClassData(TmStatuses.ToDictionary(t => t.TmAddr.ToTma())),
                _api.UpdateAnalogsPropertiesAndClassData(TmAnalogs.ToDictionary(t => t.TmAddr.ToTma()))
            );
        }

        public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetTmAnalogRetro(TmAnalog tmAnalog, string startTime,
            string endTime, int step) {
            // The time strings and step are passed through unchanged in the filter; the instant
            // variant below passes a null step.
            return await _api.GetAnalogRetro(tmAnalog, new TmAnalogRetroFilter(startTime, endTime, step));
        }

        public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetTmAnalogImpulseArchiveAverage(TmAnalog tmAnalog,
            string startTime, string endTime, int step) {
            return await _api.GetImpulseArchiveAverage(tmAnalog, new TmAnalogRetroFilter(startTime, endTime, step));
        }

        public async Task<IReadOnlyCollection<ITmAnalogRetro>>
            GetTmAnalogImpulseArchiveInstant(TmAnalog tmAnalog, string startTime, string endTime) {
            return await _api.GetImpulseArchiveInstant(tmAnalog,
                new TmAnalogRetroFilter(startTime, endTime, null));
        }

        public override void ApplyNormalDialogSize() {
            SetDefaultOverviewSize();
        }

        protected override void ReleaseManagedResources() {
            // Disposes only the stream currently held.
            WebSource?.Dispose();

            base.ReleaseManagedResources();
        }

        private class UpdateService : BackgroundService {
            private readonly WebDashboardDocumentViewModel _owner;

            public UpdateService(WebDashboardDocumentViewModel owner) {
                _owner = owner;
            }

            /// <summary>
            /// The token is checked before each refresh and also cancels the delay. In the delay
            /// case, Task.Delay throws a cancellation exception that ends the method, so at most
            /// the current refresh completes after a stop.
            /// </summary>
            protected override async Task ExecuteAsync(CancellationToken stoppingToken) {
                while (!stoppingToken.IsCancellationRequested) {
                    await _owner.UpdateTelemetry();
                    await Task.Delay(_owner.UpdateInterval, stoppingToken);
                }
            }
        }
    }
}
