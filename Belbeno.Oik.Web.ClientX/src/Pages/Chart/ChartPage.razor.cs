/*
 * Shows a page that charts the archive history of chosen analog telemetry points over a time
 * range. On start the page builds its analog list from the comma-separated route value and takes
 * its options from any saved chart context. Refresh fetches archive slices for each analog into
 * Series, choosing the slice size from the length of the range. Tree add and remove events change
 * the list and rewrite the URL. The tracking slice type repeats Refresh on a timer, and Dispose
 * saves the options for the next visit.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Charts;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;


namespace Belbeno.Oik.Web.ClientX.Pages.Chart;

[Authorize]
[Authorize(Policy = "Retro")]
[Route("/chart")]
[Route("/chart/{tmString}")]
public partial class ChartPage : OikPage, IDisposable
{
    /// <summary>
    /// Comma-separated telemetry addresses from the route. It is parsed only once, in
    /// OnInitialized; later changes reach the list through tag events and URL rewrites.
    /// </summary>
    [Parameter]
    public string TmString { get; set; } = string.Empty;

    [Inject] private IOikHttpApi Api { get; set; } = null!;

    [Inject] private IEventBus EventBus { get; set; } = null!;

    [Inject] private INavService NavService { get; set; } = null!;

    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;

    private readonly List<ContextMenuItem> _extraContextMenuItems = new List<ContextMenuItem>();
    private ChartPageOptions _chartPageOptions = new ChartPageOptions();
    /// <summary>
    /// Limits the telemetry tree to analog tags and sets its add and remove button labels for chart
    /// series.
    /// </summary>
    private readonly TmTreeOptions _treeOptions = new TmTreeOptions()
    {
        TagsToShow = ShowTmTags.AnalogOnly,
        AddButtonText = L.Chart_AddSeries,
        RemoveButtonText = L.Chart_RemoveSeries
    };

    /// <summary>
    /// Analogs being charted. Their order sets both the order of the series and the order of
    /// addresses in the URL.
    /// </summary>
    private readonly List<TmAnalog> _analogs = new List<TmAnalog>();

    private const int _trackingInterval = 10;
    
    /// <summary>
    /// Busy flag. During tracking it is raised only before the first fetch, so later timer ticks
    /// refresh without showing it.
    /// </summary>
    private bool _isBusy;
    private bool _changeTime = false;
    /// <summary>
    /// True while Refresh is running; the tracking loop skips ticks while it is set, so fetches do
    /// not overlap.
    /// </summary>
    private bool _request = false;

    /// <summary>
    /// The last range the pickers applied, compared against the options to detect a real change.
    /// </summary>
    private DateTime _startTime;
    private DateTime _endTime;

    private TelerikDateTimePicker<DateTime>? DateTimePickerStartRef { get; set; } = null!;

    private PeriodicTimer? _trackingTimer;

    protected override void OnInitialized()
    {
        SetTitleAndIcon(L.Nav_Chart, PageIcon.Chart);
        EventBus.Subscribe<TmTreeAddTagEvent>(OnAddTag);
        EventBus.Subscribe<TmTreeRemoveTagEvent>(OnRemoveTag);
        // Each part of the route value is parsed; parts that fail to parse are dropped silently,
        // and each non-analog address shows its own error toast. For example, two analog addresses
        // and one other address give two analogs and one toast.
        if (TmString != null)
        {
            var tmValues = new List<TmAnalog>();
            var tmStrings = TmString.Split(',');

            foreach (var str in tmStrings)
            {
                if (TmAddr.TryParse(str, out var addr))
                {
                    if (addr.Type != TmType.Analog)
                    {
                        ShowToastError(L.Chart_OnlyTIT);
                        continue;
                    }

                    tmValues.Add(new TmAnalog(addr));
                }
            }

            _analogs.AddRange(tmValues);
        }

        // Options saved by a previous Dispose are reused, so the range and slice type survive
        // navigation.
        if (Infrastructure.ChartContext != null)
        {
            _chartPageOptions = Infrastructure.ChartContext.PageOptions;
        }

        _startTime = _chartPageOptions.StartTime;
        _endTime = _chartPageOptions.EndTime;
        Refresh();
    }

    /// <summary>
    /// Refreshes only when a change was armed by an earlier call and the range differs from the
    /// snapshot. The snapshot is then updated and the flag armed, so the next change, or the end
    /// picker closing, can apply it.
    /// </summary>
    private async Task OnChangeTime()
    {
        if (_changeTime && (DateTime.Compare(_startTime, _chartPageOptions.StartTime) != 0 || DateTime.Compare(_endTime, _chartPageOptions.EndTime) != 0))
        {
            await Refresh();
        }

        _startTime = _chartPageOptions.StartTime;
        _endTime = _chartPageOptions.EndTime;
        _changeTime = true;
        Console.WriteLine("OnChange " + _changeTime);


    }

    /// <summary>
    /// Disarms the pending change and opens the start picker through its reference.
    /// </summary>
    private void OnCloseTimeStart()
    {
        _changeTime = false;
        DateTimePickerStartRef?.Open();
    }

    private void OnOpenTime()
    {
        _changeTime = false;
    }

    /// <summary>
    /// Applies an armed range change once, when the end picker closes.
    /// </summary>
    private async Task OnCloseTimeEnd()
    {
        if (_changeTime)
        {
            _changeTime = false;
            await Refresh();
        }

    }

    private async Task OnStepForward()
    {
        _chartPageOptions.StepForward();
        await Refresh();
    }

    private async Task OnStepBackwards()
    {
        _chartPageOptions.StepBackwards();
        await Refresh();
    }

    /// <summary>
    /// Any running timer is disposed first. Disposing it makes its pending WaitForNextTickAsync
    /// return false, which ends the old loop, so only one loop ever runs.
    /// </summary>
    private async void OnSliceTypeChange(SliceType newType)
    {
        _chartPageOptions.SelectedSliceType = newType;
        if (newType == SliceType.Tracking)
        {
            _trackingTimer?.Dispose();
            RunTrackingTimer();
        }
        else
        {
            _trackingTimer?.Dispose();
            await Refresh();
        }
    }

    /// <summary>
    /// Refreshes immediately and then every 2 seconds until the timer is disposed.
    /// </summary>
    private async void RunTrackingTimer()
    {
        var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(2000));
        _trackingTimer = timer;
        _isBusy = true;
        await Refresh();
        while (await timer.WaitForNextTickAsync())
        {
            if(_request == false)
                await Refresh();
        }
    }

    private void OnPresentationTypeChange(PresentationType newType)
    {
        _chartPageOptions.PresentationType = newType;
    }

    private List<AnalogSeriesInfo>? Series { get; set; }

    private async Task Refresh()
    {
        // With no addresses in the route there is nothing to fetch; only the plain title is set.
        if (TmString == string.Empty)
        {
            SetTitle(L.Nav_Chart);
            return;
        }

        // Shows an error toast and leaves the series unchanged when the range is inverted.
        if (_chartPageOptions.StartTime > _chartPageOptions.EndTime)
        {
            ShowToastError("Некорректные временные рамки");
            return;
        }
        

        try
        {
            _request = true;
            // Tracking always uses a moving window from ten minutes ago to twenty seconds ahead,
            // whatever range is stored.
            if (_chartPageOptions.SelectedSliceType == SliceType.Tracking)
            {
                var now = DateTime.Now;
                _chartPageOptions.StartTime = now.AddMinutes(-10);
                _chartPageOptions.EndTime = now.AddSeconds(20);
            }
            if (_chartPageOptions.SelectedSliceType != SliceType.Tracking)
                _isBusy = true;

            // Empties the points of the current series before fetching, so the old lists are not
            // shown while the new data loads.
            if (Series?.Count > 0)
            {
                foreach (var series in Series)
                {
                    series.Points?.Clear();
                }
            }

            // Runs before the loop that reads each analog's Name, Unit and Precision.
            await Api.UpdateTelemetryInfo(new List<TmStatus>(), _analogs.ToList(), new List<TmAccum>());

            var newSeries = new List<AnalogSeriesInfo>();

            var slice = 1;

            const int minutesPerDay = 1440;
            const int minutesPerHour = 60;

            // The span is truncated to whole minutes and picks the slice value from the bands
            // below. For example, a 4-hour range is 240 minutes, which falls in the ≤360 band and
            // gives 15. The tracking window of 10 minutes 20 seconds gives 1.
            var timeDifference = (int)(_chartPageOptions.EndTime - _chartPageOptions.StartTime).TotalMinutes;

            if (timeDifference <= minutesPerHour)
            {
                slice = 1;
            }
            else if (timeDifference <= minutesPerHour * 3)
            {
                slice = 5;
            }
            else if (timeDifference <= minutesPerHour * 6)
            {
                slice = 15;
            }
            else if (timeDifference <= minutesPerHour * 12)
            {
                slice = 30;
            }
            else if (timeDifference <= minutesPerDay)
            {
                slice = 60;
            }
            else if (timeDifference <= minutesPerDay * 7)
            {
                slice = 60*5;
            }
            else if (timeDifference <= minutesPerDay * 14)
            {
                slice = 60 * 15;
            }
            else if (timeDifference <= minutesPerDay * 31)
            {
                slice = 60*30;
            }
            else
            {
                slice = 60*60;
            }

            foreach (var analog in _analogs)
            {
                var analogSeries = new AnalogSeriesInfo
                {
                    AnalogName = analog.Name,
                    AnalogUnit = analog.Unit,
                    Precision = analog.Precision
                };

                var analogImpulseArchives = await Api.GetImpulseArchiveSlices(analog.TmAddr.ToShortString() ?? "", _chartPageOptions.StartTime, new DateTime?(_chartPageOptions.EndTime), slice);



                analogSeries.Points = analogImpulseArchives;
                // In tracking mode the latest value and unit are appended to the series name. With
                // no points, Last() throws, the catch below logs the error, and Series keeps its
                // previous value.
                if (_chartPageOptions.SelectedSliceType == SliceType.Tracking)
                    analogSeries.AnalogName += " " + analogSeries.Points.Last().Value + " " + analogSeries.AnalogUnit;
                newSeries.Add(analogSeries);
            }
            _isBusy = false;
            _request = false;
            // Series is replaced as a whole only after every analog has been fetched.
            Series = newSeries;

            string extraText = string.Join(", ", _analogs.Select(x => x.Name));
            // The postfix is added only when more than one analog is charted; the names follow in
            // list order.
            SetTitle(L.Chart_Title + (_analogs.Count > 1 ? L.Chart_Title_postfix : " ") + " " + extraText);
            EventBus.Publish(new ChartUpdateEvent());
            StateHasChanged();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
        finally
        {
            _isBusy = false;
            _request = false;
        }
    }

    /// <summary>
    /// Tags that are not analogs leave the list unchanged, but the URL is still rewritten and the
    /// page refreshed.
    /// </summary>
    private async void OnAddTag(TmTreeAddTagEvent args)
    {
        if (args.TmTag is TmAnalog analog)
            _analogs.Add(analog);

        UpdateNavigationState();
        await Refresh();
    }

    private async void OnRemoveTag(TmTreeRemoveTagEvent args)
    {
        if (args.TmTag is TmAnalog analog)
            _analogs.Remove(analog);

        UpdateNavigationState();
        await Refresh();
    }

    private async Task OnClear()
    {
        _analogs.Clear();

        UpdateNavigationState();
        await Refresh();
    }

    /// <summary>
    /// Encodes the list into the route. For example, two analogs give "/chart/a1,a2" using each
    /// address's URL string, and an empty list gives "/chart".
    /// </summary>
    private void UpdateNavigationState()
    {
        string analogs = string.Join(",", _analogs.Select(x => x.TmAddr.ToUrlString()));
        NavService.OpenUri($"/chart{(analogs == string.Empty ? "" : "/")}{analogs}");
    }

    //when page is disposed, we unsubscribe in order to avoid memory leaks
    public void Dispose()
    {
        EventBus.Unsubscribe<TmTreeAddTagEvent>(OnAddTag);
        EventBus.Unsubscribe<TmTreeRemoveTagEvent>(OnRemoveTag);
        _trackingTimer?.Dispose();
        // Nothing is saved when the route had no addresses. Only PageOptions is read back in
        // OnInitialized.
        if (TmString.IsNullOrEmpty())
            return;

        Infrastructure.ChartContext = new ChartContext
        {
            TmString = TmString,
            PageOptions = _chartPageOptions
        };
    }

    /// <summary>
    /// Going back to the single chart type restores multi mode if it was last on.
    /// </summary>
    private void OnSetTypeChart()
    {
        _chartPageOptions.PresentationType = PresentationType.Chart;
        if (_lastChartModeIsMulti)
        {
            _chartMultiMode = true;
        }
        else
        {
            _lastChartModeIsMulti = false;
        }
    }

    /// <summary>
    /// Toggles multi mode and remembers the new choice for OnSetTypeChart.
    /// </summary>
    private void OnSetTypeMultiChart(ChangeEventArgs args)
    {
        _chartMultiMode = !_chartMultiMode;
        _lastChartModeIsMulti = _chartMultiMode;
    }

    private async void OnRefresh()
    {
        UpdateNavigationState();
        await Refresh();
    }

    private bool _chartMultiMode;
    private TelerikContextMenu<ContextMenuItem> _extraContextMenu = null!;

    private bool _lastChartModeIsMulti = false;

    /// <summary>
    /// Runs the item's command, if it has one.
    /// </summary>
    private static void HandleExtraContextMenuCommand(ContextMenuItem item)
    {
        item.Command?.Invoke();
    }
}
