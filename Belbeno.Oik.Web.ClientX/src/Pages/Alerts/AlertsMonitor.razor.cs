/*
 * Runs an alerts page that loads alerts from the API into a Telerik grid, filters them in memory,
 * and lets the user acknowledge, remove or temporarily block tag events for an alert. On start it
 * restores a saved filter and reads the ack permission and the block-reason setting. It then loads
 * alerts once, subscribes to alert-change events through a handler built with a one-second span,
 * and starts a one-minute timer. Every refresh goes through Update, which replaces _alerts,
 * recomputes counters and button flags, and rebinds the grid. OnReadHandler applies the filter to
 * the list on each rebind. Dispose stops both refresh sources and stores the filter for the next
 * visit.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Alerts;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

namespace Belbeno.Oik.Web.ClientX.Pages.Alerts;

[Authorize]
public partial class AlertsMonitor : OikComponent, IDisposable
{
    /// <summary>
    /// One list is reused for the menu and rebuilt each time it opens, so it only ever holds
    /// entries for the alert that was clicked.
    /// </summary>
    private readonly List<ContextMenuItem> _contextMenuItems = new();

    private TelerikContextMenu<ContextMenuItem>? _contextMenu;
    private AlertsFilter _filter = new();
    private TelerikGrid<TmAlert>? _gridRef;
    private List<TmAlert>? _alerts;
    /// <summary>
    /// Indexed directly by alert.Importance, so importances must fall in 0..3; any other value
    /// throws inside Update and is shown as the load-error toast.
    /// </summary>
    private int[] _alertsCountByImportance = new int[4];
    private PeriodicTimer? _checkupTimer;
    /// <summary>
    /// Set by Dispose and checked after the first load, so a page closed while loading never
    /// subscribes or starts the timer.
    /// </summary>
    private bool _disposed;

    private bool _canAck;
    private bool _canAckAll;
    private bool _canRemoveAll;
    private bool _showBlockedTags;
    private bool _askForBlockReason;
    private int _statusCount;
    private int _analogCount;
    private readonly BoolPresentation _isActivePresentation = new()
        { TrueText = L.AlertsMonitor__Grid_IsActive, FalseText = L.AlertsMonitor__Grid_IsInactive };

    private readonly BoolPresentation _isUnackedPresentation = new()
        { TrueText = L.AlertsMonitor__Grid_IsUnacked, FalseText = L.AlertsMonitor__Grid_IsAcked };

    private AsyncThrottledBusEventHandler<AlertsChangedEvent> _alertsChangedHandler = null!;

    /// <summary>
    /// The menu appears 16 px right of and below the pointer, e.g. a click at (100, 200) shows it
    /// at (116, 216).
    /// </summary>
    private void OpenContextMenu(float menuX, float menuY, TmAlert alert)
    {
        BuildContextMenuForAlert(alert);
        _contextMenu?.ShowAsync(menuX + 16f, menuY + 16f);
    }

    /// <summary>
    /// Items without a command or a parameter do nothing.
    /// </summary>
    private static void HandleContextMenuCommand(ContextMenuItem item)
    {
        if (item is { CommandWithParameter: not null, Parameter: not null })
        {
            item.CommandWithParameter.Invoke(item.Parameter);
        }
    }

    /// <summary>
    /// Each entry carries the alert as its parameter, which the Block* handlers below unpack and
    /// check.
    /// </summary>
    private void BuildContextMenuForAlert(TmAlert alert)
    {
        _contextMenuItems.Clear();

        _contextMenuItems.Add(ContextMenuItem.Create(
            BlockForHour,
            alert,
            L.AlertsMonitor__ContextMenu_For1Hour));

        _contextMenuItems.Add(ContextMenuItem.Create(
            BlockFor3Hours,
            alert,
            L.AlertsMonitor__ContextMenu_For3Hours));

        _contextMenuItems.Add(ContextMenuItem.Create(
            BlockFor6Hours,
            alert,
            L.AlertsMonitor__ContextMenu_For6Hours));

        _contextMenuItems.Add(ContextMenuItem.Create(
            BlockFor12Hours,
            alert,
            L.AlertsMonitor__ContextMenu_For12Hours));

        _contextMenuItems.Add(ContextMenuItem.Create(
            BlockUntilEndTime,
            alert,
            L.AlertsMonitor__ContextMenu_UntilEndTime));
    }

    /// <summary>
    /// Runs as async void, so the menu does not wait for it; errors from the API call are caught in
    /// BlockTmTagEvents.
    /// </summary>
    private async void BlockForHour(object parameter)
    {
        if (parameter is not TmAlert alert)
        {
            return;
        }

        // 60 minutes; the handlers below use 180, 360 and 720 for 3, 6 and 12 hours.
        await BlockTmTagEventsForMinutes(alert, 60);
    }

    private async void BlockFor3Hours(object parameter)
    {
        if (parameter is not TmAlert alert)
        {
            return;
        }

        await BlockTmTagEventsForMinutes(alert, 180);
    }

    private async void BlockFor6Hours(object parameter)
    {
        if (parameter is not TmAlert alert)
        {
            return;
        }

        await BlockTmTagEventsForMinutes(alert, 360);
    }

    private async void BlockFor12Hours(object parameter)
    {
        if (parameter is not TmAlert alert)
        {
            return;
        }

        await BlockTmTagEventsForMinutes(alert, 720);
    }

    /// <summary>
    /// Asks the user for an explicit end time instead of a fixed span; cancelling the dialog blocks
    /// nothing.
    /// </summary>
    private async void BlockUntilEndTime(object parameter)
    {
        if (parameter is not TmAlert alert)
        {
            return;
        }

        (bool success, DateTime result) = await Infrastructure.PromptAsync(
            new PromptDateTimeDialogModel(
                L.AlertsMonitor__BlockedDialog_SpecifyBlockEndTime,
                "OK"));

        if (!success)
        {
            return;
        }

        await BlockTmTagEvents(alert, result);
    }

    [Inject] private IOikHttpApi Api { get; set; } = null!;
    [Inject] private IEventBus EventBus { get; set; } = null!;
    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject] private INavService NavService { get; set; } = null!;

    private AlertsGridSettings GridSettings => Infrastructure.GridSettings.Alerts;

    protected override async Task OnInitializedAsync()
    {
        // The saved filter object itself is reused, so later toggles change the instance that
        // SaveContext stores again.
        if (Infrastructure.AlertsMonitorContext != null)
        {
            _filter = Infrastructure.AlertsMonitorContext.Filter;
        }
        _canAck = Infrastructure.CanUser(UserPermissions.Alert_Ack);
        _askForBlockReason = Infrastructure.UserSettings.AlertsAskForTmTagBlockReason;
        await Update();

        if (_disposed)
        {
            return;
        }

        // The handler is created only after the first load has finished.
        _alertsChangedHandler = new AsyncThrottledBusEventHandler<AlertsChangedEvent>(Update, TimeSpan.FromSeconds(1));
        EventBus.Subscribe(_alertsChangedHandler);
        RunCheckupTimer();
    }

    /// <summary>
    /// The loop ends when Dispose disposes the timer, because WaitForNextTickAsync then returns
    /// false.
    /// </summary>
    private async void RunCheckupTimer()
    {
        _checkupTimer = new PeriodicTimer(TimeSpan.FromMinutes(1));
        while (await _checkupTimer.WaitForNextTickAsync())
        {
            await Update();
        }
    }

    /// <summary>
    /// Matches the handler's callback signature; the event's content is ignored and a full reload
    /// is done.
    /// </summary>
    private async Task Update(AlertsChangedEvent _)
    {
        await Update();
    }

    private async Task Update()
    {
        try
        {
            // Errors from the request or from counting are all shown as one load-error toast, and
            // the counters may then be partly filled.
            _alerts = await Api.GetAlerts();
            bool showAckAll = false;
            bool showRemoveAll = false;
            // A fresh array keeps counts from adding up across refreshes; e.g. two alerts of
            // importance 2 give [0, 0, 2, 0].
            _alertsCountByImportance = new int[4];
            _statusCount = 0;
            _analogCount = 0;

            foreach (TmAlert alert in _alerts)
            {
                if (alert.IsUnacked)
                {
                    showAckAll = true;
                }

                if (alert.CanRemove)
                {
                    showRemoveAll = true;
                }

                _alertsCountByImportance[alert.Importance]++;
                if (alert.HasTmStatus) _statusCount++;
                if (alert.HasTmAnalog) _analogCount++;
            }

            // Ack-all needs both at least one unacknowledged alert and the ack permission.
            _canAckAll = showAckAll && _canAck;
            _canRemoveAll = showRemoveAll;

            // Rebinding runs OnReadHandler again against the new list.
            _gridRef?.Rebind();
        }
        catch (Exception)
        {
            ShowToastError(L.AlertsMonitor__LoadError);
        }
    }

    private async Task OpenReportAll()
    {
        if (_alerts == null)
        {
            return;
        }

        await NavService.OpenReport(_alerts);
    }

    private void ShowBlockedTags()
    {
        _showBlockedTags = true;
    }

    private async Task AckAll()
    {
        // _alerts is not reloaded here; the grid changes only on the next Update.
        if (_alerts == null || !_canAckAll)
        {
            return;
        }

        try
        {
            await Api.AckAll();
            ShowToast(L.AlertsMonitor__Message_AckAll);
        }
        catch (Exception)
        {
            ShowToastError(L.AlertsMonitor__Message_AckAllError);
        }
    }

    private async Task RemoveAll()
    {
        if (_alerts == null || !_canRemoveAll)
        {
            return;
        }

        try
        {
            // Only alerts marked CanRemove are sent, e.g. 3 of 5 alerts gives one call with 3
            // alerts and a toast showing 3.
            List<TmAlert> removableAlerts = _alerts.Where(x => x.CanRemove).ToList();

            // When nothing is removable, no API call is made.
            if (removableAlerts.Count == 0)
            {
                ShowToast(L.AlertsMonitor__Message_RemoveAllAckedNothingToRemove);
                return;
            }

            await Api.RemoveAlerts(removableAlerts);
            ShowToast(string.Format(L.AlertsMonitor__Message_RemoveAllAckedResult, removableAlerts.Count));
        }
        catch (Exception)
        {
            ShowToastError(L.AlertsMonitor__Message_RemoveAllAckedError);
        }
    }

    private void OnRowRenderHandler(GridRowRenderEventArgs args)
    {
        if (args.Item is not TmAlert alert)
        {
            return;
        }

        // Acknowledged inactive rows are gray. Unacknowledged inactive rows get the importance
        // color at 10% opacity. Every active row gets it at 30%.
        if (!alert.IsUnacked && !alert.IsActive)
        {
            args.Class = "!bg-gray-500 !bg-opacity-10";
            return;
        }
        
        args.Class = $"{TmUtil.GetTmImportanceClass(alert.Importance)} {(alert is { IsUnacked: true, IsActive: false } ? "!bg-opacity-10" : "!bg-opacity-30")}";
    }

    private async Task Remove(TmAlert alert)
    {
        try
        {
            await Api.RemoveAlert(alert);
            ShowToast(L.Command_Issued);
        }
        catch (Exception e)
        {
            ShowToastError(string.Format(L.Command_Error, e.Message));
        }
    }

    private async Task Ack(TmAlert alert)
    {
        try
        {
            await Api.Ack(alert);
            ShowToast(L.Command_Issued);
        }
        catch (Exception e)
        {
            ShowToastError(string.Format(L.Command_Error, e.Message));
        }
    }

    private void Block(MouseEventArgs e, TmAlert alert)
    {
        OpenContextMenu((float)e.ClientX, (float)e.ClientY, alert);
    }

    /// <summary>
    /// Uses local time, e.g. at 14:00 with 180 minutes the block ends at 17:00.
    /// </summary>
    private async Task BlockTmTagEventsForMinutes(TmAlert alert, int minutesToBlock)
    {
        await BlockTmTagEvents(alert, DateTime.Now.AddMinutes(minutesToBlock));
    }

    private async Task BlockTmTagEvents(TmAlert alert, DateTime endBlockTime)
    {
        try
        {
            // Stays empty when the setting does not ask for a reason.
            string blockReason = string.Empty;
            
            if (_askForBlockReason)
            {
                (bool success, string result) = await Infrastructure.PromptAsync(
                    new PromptDialogModel(
                        L.AlertsMonitor__BlockedDialog_SpecifyReason,
                        "OK",
                        string.Empty));

                // Cancelling the reason dialog aborts the block without calling the API.
                if (!success)
                {
                    return;
                }

                blockReason = result;
            }

            await Api.BlockTagEventsTemporarily(alert.TmAddr, endBlockTime, blockReason);
            ShowToast(L.AlertsMonitor__Message_BlockTagEvents);
        }
        catch (Exception exception)
        {
            ShowToastError(string.Format(L.Command_Error, exception.Message));
        }
    }

    /// <summary>
    /// Called by the grid on each rebind; filtering, sorting and paging are done in memory over
    /// _alerts rather than on the server.
    /// </summary>
    private void OnReadHandler(GridReadEventArgs args)
    {
        // HACK for issue in Telerik.DataSource with filtration support for collections
        // https://feedback.telerik.com/blazor/1481917-filtering-is-broken-when-using-bind-data-with-list-of-objects
        args.Request.Filters.Add(new CompositeFilterDescriptor());

        // Any row with a status or with an analog passes this group, depending on which flags are
        // on.
        var visibilityFilter = new CompositeFilterDescriptor
        {
            FilterDescriptors = new FilterDescriptorCollection(),
            LogicalOperator = FilterCompositionLogicalOperator.Or
        };

        if (_filter.ShowHasTmStatus)
        {
            visibilityFilter.FilterDescriptors.Add(new FilterDescriptor
            {
                Member = nameof(TmAlert.HasTmStatus),
                MemberType = typeof(bool),
                Operator = FilterOperator.IsEqualTo,
                Value = true
            });
        }

        if (_filter.ShowHasTmAnalog)
        {
            visibilityFilter.FilterDescriptors.Add(new FilterDescriptor
            {
                Member = nameof(TmAlert.HasTmAnalog),
                MemberType = typeof(bool),
                Operator = FilterOperator.IsEqualTo,
                Value = true
            });
        }

        var importanceVisibilityFilter = new CompositeFilterDescriptor
        {
            FilterDescriptors = new FilterDescriptorCollection(),
            LogicalOperator = FilterCompositionLogicalOperator.Or
        };

        // Adds one equality test per importance the filter allows, joined by OR, so a row passes
        // if its importance is any allowed one.
        foreach (TmAlertImportance importance in Enum.GetValues<TmAlertImportance>())
        {
            if (!_filter.AllowedToShowImp(importance))
            {
                continue;
            }
            
            importanceVisibilityFilter.FilterDescriptors.Add(new FilterDescriptor
            {
                Member = nameof(TmAlert.Importance),
                MemberType = typeof(int),
                Operator = FilterOperator.IsEqualTo,
                Value = (int)importance
            });
        }

        // Both groups must match: a row needs an enabled type flag and an allowed importance.
        CompositeFilterDescriptor logicalFilter = new()
        {
            FilterDescriptors = new FilterDescriptorCollection
            {
                visibilityFilter,
                importanceVisibilityFilter
            },
            LogicalOperator = FilterCompositionLogicalOperator.And
        };
        
        args.Request.Filters.Add(logicalFilter);

        // ToDataSourceResult applies the whole request to the list, and Total is the count after
        // filtering, which drives the pager.
        DataSourceResult result = _alerts!.ToDataSourceResult(args.Request);
        args.Data = result.Data;
        args.Total = result.Total;
    }

    /// <summary>
    /// The importance selection is read from _filter in OnReadHandler, so a rebind is enough.
    /// </summary>
    private void OnImportanceFilterUpdated()
    {
        _gridRef?.Rebind();
    }

    private void ToggleShowTmStatuses()
    {
        // Each toggle changes the shared filter and rebinds at once so the grid reflects it.
        _filter.ShowHasTmStatus = !_filter.ShowHasTmStatus;
        _gridRef?.Rebind();
    }

    private void ToggleShowTmAnalogs()
    {
        _filter.ShowHasTmAnalog = !_filter.ShowHasTmAnalog;
        _gridRef?.Rebind();
    }

    private void ClearFilter()
    {
        _filter.Clear();
        _gridRef?.Rebind();
    }

    /// <summary>
    /// A new context wraps the current filter so the next OnInitializedAsync can restore it.
    /// </summary>
    private void SaveContext()
    {
        Infrastructure.AlertsMonitorContext = new AlertsMonitorContext { Filter = _filter };
    }

    public void Dispose()
    {
        // Set first so an initialization still awaiting its first Update returns early instead of
        // subscribing.
        _disposed = true;
        if (_alertsChangedHandler != null)
        {
            // Unsubscribed before the handler is disposed; the null check covers a page disposed
            // before subscribing.
            EventBus.Unsubscribe(_alertsChangedHandler);
        }
        _checkupTimer?.Dispose();
        _alertsChangedHandler?.Dispose();
        SaveContext();
    }
}
