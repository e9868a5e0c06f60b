/*
 * Shows a filtered archive of TM events for the connection named by PipeName. SetParametersAsync
 * spots a change of pipe name, drops the old connection and sets a flag. OnParametersSetAsync then
 * opens the new connection and caches it. Master service state events from the event bus open or
 * drop the same connection. ReadLog queries the archive with the current filter and sorts the
 * results newest first. Dispose unsubscribes and releases the connection.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor;

namespace Belbeno.Oik.Webadmin.Components;

public partial class TmEventLog : OikComponent
{
    [Inject] public required IEventBus EventBus { get; set; }

    [Parameter] public string PipeName { get; set; } = string.Empty;

    private ITmsConnection? _tmsConn;

    /// <summary>
    /// Defaults are 200 records, from midnight today up to the moment the component was created;
    /// EndTime is set once here and is not refreshed.
    /// </summary>
    private LogFilterData _filterData = new()
    {
        MaxRecords = 200,
        StartTime = DateTime.Today,
        EndTime = DateTime.Now,
    };

    private TmEventTypes _selectedType = TmEventTypes.All;

    private IEnumerable<TmEvent> _events = [];
    
    private bool _isLoading;
    /// <summary>
    /// Set when the pipe name changes and cleared after one reconnect, so the connection is opened
    /// only once base has stored the new PipeName.
    /// </summary>
    private bool _connectNeeded;

    /// <summary>
    /// Options for the type selector; the first entry, All, matches the initial _selectedType.
    /// </summary>
    private readonly List<TextValueItem<TmEventTypes>> _typesList =
    [
        new()
        {
            Text  = L.TmEventLog__TmEventType_Any,
            Value = TmEventTypes.All,
        },
        new()
        {
            Text  = L.TmEventLog__TmEventType_StatusChange,
            Value = TmEventTypes.StatusChange,
        },
        new()
        {
            Text  = L.TmEventLog__TmEventType_Alarms,
            Value = TmEventTypes.Alarms,
        },
        new()
        {
            Text  = L.TmEventLog__TmEventType_Control,
            Value = TmEventTypes.Control,
        },
        new()
        {
            Text  = L.TmEventLog__TmEventType_Ack,
            Value = TmEventTypes.Ack,
        },
        new()
        {
            Text  = L.TmEventLog__TmEventType_ManualStatusSet,
            Value = TmEventTypes.ManualStatusSet,
        },
        new()
        {
            Text  = L.TmEventLog__TmEventType_ManualAnalogSet,
            Value = TmEventTypes.ManualAnalogSet,
        },
        new()
        {
            Text  = L.TmEventLog__TmEventType_Extended,
            Value = TmEventTypes.Extended,
        },
        new()
        {
            Text  = L.TmEventLog__TmEventType_FlagsChange,
            Value = TmEventTypes.FlagsChange,
        },
    ];

    private class TmEventTypePresentation
    {
        public TmEventTypes Value { get; init; }
        
        public string Text { get; init; } = string.Empty;
    }
    
    private readonly BoolPresentation _isUnackedPresentation = new()
    {
        TrueText  = L.TmEventLog__BoolFilter_Acked_TrueText,
        FalseText = L.TmEventLog__BoolFilter_Acked_FalseText,
    };
    
    
    
    /// <summary>
    /// The old connection must be removed before base.SetParametersAsync overwrites PipeName,
    /// because the removal is keyed by the old name.
    /// </summary>
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        // An absent parameter yields null, which never equals the current string, so it takes the
        // reconnect path.
        var newPipeName = parameters.GetValueOrDefault<string>(nameof(PipeName));
        
        if (newPipeName == PipeName)
        {
            await base.SetParametersAsync(parameters);
            
            return;
        }
        
        OikConn.RemoveTmsConnection(PipeName);
        _connectNeeded = true;
            
        await base.SetParametersAsync(parameters);
    }

    protected override async Task OnParametersSetAsync()
    {
        if (_connectNeeded)
        {
            await OikConn.AddTmsConnection(PipeName);
            _connectNeeded = false;
        }
            
        // Fetched again on every parameter set, even when the name is unchanged.
        _tmsConn = OikConn.GetTmsConnection(PipeName);
    }
    
    protected override void OnInitialized()
    {
        EventBus.Subscribe<MasterServiceStateChanged>(OnMasterServiceStateChanged);
    }
    
    
    private async Task ReadLog()
    {
        if (_tmsConn is null) return;
        
        var filter = new TmEventFilter(_filterData.StartTime, _filterData.EndTime, _selectedType)
        {
            OutputLimit = _filterData.MaxRecords,
        };

        _isLoading = true;

        // A null result is treated as failure: the list is cleared, loading ends and an error
        // toast is shown.
        if (await _tmsConn.TmsApi.GetEventsArchive(filter) is not { } values)
        {
            _events = [];
            _isLoading = false;
            PopupService.ShowToastError(L.TmEventLog__Error_FailedToLoad);

            return;
        }

        // OrderByDescending is deferred, so the sort runs when the list is enumerated for display.
        _events = values.OrderByDescending(x => x.Time);
        _isLoading = false;
    }

    private async Task OnMasterServiceStateChanged(MasterServiceStateChanged ci)
    {
        if (OikConn.MasterServiceIsRunning)
        {
            await OikConn.AddTmsConnection(PipeName);
            _tmsConn = OikConn.GetTmsConnection(PipeName);
        }
        else
        {
            OikConn.RemoveTmsConnection(PipeName);
            _tmsConn = null;
        }

        // InvokeAsync is used because the event may arrive outside the renderer's synchronization
        // context.
        await InvokeAsync(StateHasChanged);
    }
    
    protected override void Dispose(bool disposing)
    {
        EventBus.Unsubscribe<MasterServiceStateChanged>(OnMasterServiceStateChanged);
        // Releases the connection under whatever pipe name is current at disposal.
        OikConn.RemoveTmsConnection(PipeName);
    }
    /// <summary>
    /// There is no asynchronous resource to release.
    /// </summary>
    protected override ValueTask DisposeAsyncCore() => ValueTask.CompletedTask;
}
