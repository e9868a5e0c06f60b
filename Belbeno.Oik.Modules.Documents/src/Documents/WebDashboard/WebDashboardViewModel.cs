/*
 * Shows a stored web page as a document and keeps the status and analog lists it exposes updated
 * while the document is polled. CanChangeDocIdAsync resets the visible state and fetches the page
 * by its Guid key. It then waits for the view, hands it the page bytes and a JavaScript bridge,
 * and loads properties and class data before the first values. Polling activation starts a
 * background loop that refreshes values every UpdateInterval milliseconds, and deactivation stops
 * it. Retro and impulse archive queries go straight to the data API.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;

namespace Belbeno.Oik.Modules.Documents.Documents.WebDashboard;

[Export(typeof(IWebDashboard))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[RegularDocument(FactoryId = 702, DocumentType = typeof(IWebDashboard), FactoryName = "Web-страница",
    IconKey = "|TabWebDashboard")]
public sealed class WebDashboardViewModel : Document, IWebDashboard
{
    private readonly IOikDataApi _api;
    private readonly IInfrastructure _infr;
    /// <summary>
    /// The bridge holds this view model and reaches the view through InitWebPage together with the
    /// page stream.
    /// </summary>
    private readonly JavascriptBridge _javascriptBridge;
    private IWebDashboardView? _view;
    private UpdateService? _updateService;
    /// <summary>
    /// Milliseconds between refreshes in the background loop. The loop reads it on each pass, so a
    /// change takes effect at the next wait.
    /// </summary>
    private int _updateInterval = 1000;

    [ImportingConstructor]
    public WebDashboardViewModel(IOikDataApi api, IInfrastructure infr)
    {
        _api = api;
        _infr = infr;
        _javascriptBridge = new JavascriptBridge(this);
        DisplayName = "Web";
    }

    public int UpdateInterval
    {
        get => _updateInterval;
        set
        {
            if (_updateInterval == value) return;
            _updateInterval = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Nothing in this class adds entries. The telemetry calls act on whatever the lists hold when
    /// they run.
    /// </summary>
    public List<TmStatus> TmStatuses { get; } = [];
    public List<TmAnalog> TmAnalogs { get; } = [];

    public override PollingStartApproach PollingStartApproach => PollingStartApproach.FromDegreeOrder;

    private MemoryStream? _webSource;

    public MemoryStream? WebSource
    {
        get => _webSource;
        private set
        {
            // MemoryStream compares by reference here, so only a different instance raises the
            // notification.
            if (Equals(_webSource, value)) return;
            _webSource = value;
            OnPropertyChanged();
        }
    }

    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value) return;
            _isBusy = value;
            OnPropertyChanged();
        }
    }

    private string? _loadErrorMessage;

    public string? LoadErrorMessage
    {
        get => _loadErrorMessage;
        set
        {
            if (string.Equals(_loadErrorMessage, value, StringComparison.Ordinal)) return;
            _loadErrorMessage = value;
            OnPropertyChanged();
        }
    }

    private bool _isContainerVisible;

    public bool IsContainerVisible
    {
        get => _isContainerVisible;
        private set
        {
            if (_isContainerVisible == value) return;
            _isContainerVisible = value;
            OnPropertyChanged();
        }
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        // The as cast yields null when the view does not implement IWebDashboardView.
        _view = view as IWebDashboardView;
    }

    protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
    {
        // Clears everything left by an earlier document so no stale page or error shows while
        // loading.
        IsBusy = true;
        LoadErrorMessage = null;
        WebSource = null;
        IsContainerVisible = false;

        // Only Guid keys address web pages. A null key also fails here, because newId?.Type is
        // then null.
        if (newId?.Type != VarKeyType.Guid)
        {
            IsBusy = false;
            LoadErrorMessage = "Ошибка: некорректный идентификатор документа";
            return false;
        }

        DocumentWebDashboardDto documentData;
        try
        {
            documentData = await DocumentHelper.Create(DocumentType.WebPage)
                .GetDto<DocumentWebDashboardDto>(newId.GuidValue);
        }
        catch (Exception ex)
        {
            IsBusy = false;
            LoadErrorMessage = ex.Message;
            return false;
        }

        DisplayName = documentData.Name;
        WebSource = new MemoryStream(documentData.Content!);
        try
        {
            // InitWebPage needs the view, and the id can be set before the view has loaded.
            await this.WaitViewLoadedAsync();

            await _view!.InitWebPage(WebSource, _javascriptBridge);
            // Properties and class data come before values. ToDictionary throws on two entries
            // with the same address, which the catch below turns into a failed load.
            await UpdateTelemetryInfo();
            await UpdateTelemetry();
        }
        catch (Exception ex)
        {
            IsBusy = false;
            LoadErrorMessage = ex.Message;
            return false;
        }

        IsBusy = false;
        IsContainerVisible = true;

        // Raised only after the page and telemetry loaded without error.
        ContentLoadedEvent.RaiseOnUIThread();

        return true;
    }


    protected override void OnPollingActivated(bool isFirst)
    {
        // Each activation builds a fresh service. The previous one was stopped on deactivation.
        _updateService = new UpdateService(this);
        _ = _updateService.StartAsync();
        _view!.NotifyOfActivated();
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        _view!.NotifyOfDeactivated();
        // StopAsync is not awaited, so the loop may still finish an update after this returns.
        _ = _updateService!.StopAsync();
    }

    private async Task UpdateTelemetry()
    {
        // Both requests run concurrently, and this completes once both have finished.
        await Task.WhenAll(
            _api.UpdateStatuses(TmStatuses),
            _api.UpdateAnalogs(TmAnalogs)
        );
    }


    private async Task UpdateTelemetryInfo()
    {
        await Task.WhenAll(
            _api.UpdateStatusesPropertiesAndClassData(TmStatuses.ToDictionary(t => t.TmAddr.ToTma())),
            _api.UpdateAnalogsPropertiesAndClassData(TmAnalogs.ToDictionary(t => t.TmAddr.ToTma()))
        );
    }

    public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetTmAnalogRetro(TmAnalog tmAnalog, string startTime, string endTime,
        int step)
    {
        // The time strings and step go into the filter unchanged.
        return await _api.GetAnalogRetro(tmAnalog, new TmAnalogRetroFilter(startTime, endTime, step));
    }

    public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetTmAnalogImpulseArchiveAverage(TmAnalog tmAnalog, string startTime,
        string endTime, int step)
    {
        return await _api.GetImpulseArchiveAverage(tmAnalog, new TmAnalogRetroFilter(startTime, endTime, step));
    }

    public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetTmAnalogImpulseArchiveInstant(TmAnalog tmAnalog, string startTime,
        string endTime)
    {
        // The instant archive filter takes no step.
        return await _api.GetImpulseArchiveInstant(tmAnalog, new TmAnalogRetroFilter(startTime, endTime));
    }

    public override void ApplyNormalDialogSize()
    {
        SetDefaultOverviewSize();
    }

    protected override void ReleaseManagedResources()
    {
        // Disposes the stream that was handed to the view.
        WebSource?.Dispose();
        base.ReleaseManagedResources();
    }

    private class UpdateService(WebDashboardViewModel owner) : BackgroundService
    {
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Cancellation that arrives during the delay throws and ends the loop. During an
            // update, the flag is checked only after the update finishes. With an interval of 1000
            // and a 200 ms update, passes start about 1.2 s apart.
            while (!stoppingToken.IsCancellationRequested)
            {
                await owner.UpdateTelemetry();
                await Task.Delay(owner.UpdateInterval, stoppingToken);
            }
        }
    }
}
