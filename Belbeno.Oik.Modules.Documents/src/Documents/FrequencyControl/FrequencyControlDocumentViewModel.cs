/*
 * Drives the ОПРЧ document. The user builds an ordered list of analog telemetry series and picks a
 * time range. BuildChart then fetches archived slices for each series and runs up to three
 * criteria checks, whose text piles up in resultAnalysis as one entry per series. The first series
 * is treated as frequency and the rest as other measurements; the later analyses compare each
 * later series with it. Params is a list of settings read by position inside the analyses. A usual
 * cycle is: CustomizeImpl restores the saved context, OnPollingActivated applies the saved
 * interval, StartRequest runs BuildChart, and the report, result and zip-export actions then read
 * the points and the analysis text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Path = System.Windows.Shapes.Path;
using System.ComponentModel.Composition;
using System.Windows.Input;
using AppBaseNs.ShellServices;
using ContextMenuNs = AppBaseNs.UiBlocks.ContextMenuNs;
using Newtonsoft.Json;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
  [RegularDocument(
    FactoryId = FactoryIds.FrequencyControl,
    DocumentType = typeof(IFrequencyControlDocument),
    FactoryName = "ОПРЧ",
    IconKey = "|TabReport")]
  [Export(typeof(IFrequencyControlDocument))]
  [PartCreationPolicy(CreationPolicy.NonShared)]

  public partial class FrequencyControlDocumentViewModel : Document, IFrequencyControlDocument
  {
    private readonly IInfrastructure _infr;
    private readonly IOikDataApi _api;
    private readonly IShell _shell;
    private FrequencyControlDocumentView _view;
    /// <summary>
    /// Last applied time-span choice. It is saved in the context and applied again the first time
    /// polling is activated.
    /// </summary>
    private ChartTimeSpan _interval;
    private readonly Timer _requestTimer;
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Regular;
    /// <summary>
    /// Display names given to series by position: the n-th name goes to the n-th series added.
    /// </summary>
    private List<string> _specialNames = new List<string>();
    public override bool UseCustomization => true;

    public override Type SerializableContextType => typeof(FrequencyControlContext);

    private int progress;
    public int Progress
    {
      get => progress;
      set
      {
        if (progress == value)
          return;
        progress = value;
        OnPropertyChanged(VmProps.Progress);
      }
    }

    private bool calcExist;
    public bool CalcExist
    {
      get => calcExist;
      set
      {
        if (calcExist == value)
          return;
        calcExist = value;
        OnPropertyChanged(VmProps.CalcExist);
      }
    }

    public DateTime _actualDateStart = DateTime.Today; /// Дата начала среза
    /// <summary>
    /// Keeps the range at most two days wide by pulling the end back to start + 2 days. It never
    /// moves the end when start lands after end; BuildChart rejects that case.
    /// </summary>
    public DateTime ActualDateStart
    {
      get => _actualDateStart;
      set
      {
        if (value == _actualDateStart)
          return;
        _actualDateStart = value;
        OnPropertyChanged(VmProps.ActualDateStart);
        ///Если конец и начало среза отличаются больше, чем на 2 дня
        if ((_actualDateEnd - value).TotalDays > 2)
          ActualDateEnd = _actualDateStart.AddDays(2);
      }
    }
    public DateTime _actualDateEnd = DateTime.Now; /// Дата конца среза
    /// <summary>
    /// Mirrors the start setter: if end - start exceeds two days, start becomes end - 2 days.
    /// Example: start 01.01 00:00 and end set to 05.01 00:00 gives start 03.01 00:00.
    /// </summary>
    public DateTime ActualDateEnd
    {
      get => _actualDateEnd;
      set
      {
        if (value == _actualDateEnd)
          return;
        _actualDateEnd = value;
        OnPropertyChanged(VmProps.ActualDateEnd);
        ///Если конец и начало среза отличаются больше, чем на 2 дня
        if ((value - _actualDateStart).TotalDays > 2)
          ActualDateStart = _actualDateEnd.AddDays(-2);
      }
    }

    private bool enableChangeChart;
    public bool EnableChangeChart
    {
      get => enableChangeChart;
      set
      {
        if (enableChangeChart == value) return;
        enableChangeChart = value;
        OnPropertyChanged(VmProps.EnableChangeChart);
      }
    }

    private FrequencyControlResult controlResult;
    public FrequencyControlResult ControlResult
    {
      get => controlResult;
      set
      {
        if (Equals(controlResult, value))
          return;
        controlResult = value;
        OnPropertyChanged(VmProps.ControlResult);
      }
    }

    private List<string> _resultAnalysis = new List<string>();
    /// <summary>
    /// One text block per analysed series, in SeriesList order. AnalizeByCriteria1 opens each entry
    /// and criteria 2 and 3 append to the last one. The report and result windows look entries up
    /// by series index.
    /// </summary>
    private List<string> resultAnalysis
    {
      get => _resultAnalysis;
      set
      {
        if (Equals(_resultAnalysis, value))
          return;
        _resultAnalysis = value;
        OnPropertyChanged(VmProps.resultAnalysis);
      }
    }

    private Visibility multiChartVisible;
    public Visibility MultiChartVisible
    {
      get => multiChartVisible;
      set
      {
        if (multiChartVisible == value)
          return;
        multiChartVisible = value;
        OnPropertyChanged(VmProps.MultiChartVisible);
      }
    }
    private Visibility singleChartVisible;
    public Visibility SingleChartVisible
    {
      get => singleChartVisible;
      set
      {
        if (singleChartVisible == value)
          return;
        singleChartVisible = value;
        OnPropertyChanged(VmProps.SingleChartVisible);
      }
    }
    
    private bool isBusy;
    public bool IsBusy
    {
      get => isBusy;
      set
      {
        if (isBusy == value)
          return;
        isBusy = value;
        OnPropertyChanged(VmProps.IsBusy);
      }
    }
    /// <summary>
    /// Backs the export item returned by CollectToolMenu.
    /// </summary>
    private ICommand ExportToCSVCommand { get; }

    private bool isButtonStopVisible;
    public bool IsButtonStopVisible
    {
      get => isButtonStopVisible;
      set
      {
        if (isButtonStopVisible == value)
          return;
        isButtonStopVisible = value;
        OnPropertyChanged(VmProps.IsButtonStopVisible);
      }
    }

    /// <summary>
    /// SeriesList's setter raises this property's change, so it is re-read when the collection is
    /// replaced.
    /// </summary>
    public bool IsSingleSeries => SeriesList.Count < 2;


    private Series selectedSeries;
    public Series SelectedSeries
    {
      get => selectedSeries;
      set
      {
        if (Equals(selectedSeries, value))
          return;
        selectedSeries = value;
        OnPropertyChanged(VmProps.SelectedSeries);
      }
    }

    private IObservableCollection<Series> seriesList;
    public IObservableCollection<Series> SeriesList
    {
      get => seriesList;
      set
      {
        if (Equals(seriesList, value))
          return;
        seriesList = value;
        OnPropertyChanged(VmProps.IsSingleSeries);
        OnPropertyChanged(VmProps.SeriesList);
      }
    }

    private IObservableCollection<KeyValueParameter> @params;
    public IObservableCollection<KeyValueParameter> Params
    {
      get => @params;
      set
      {
        if (Equals(@params, value))
          return;
        @params = value;
        OnPropertyChanged(VmProps.Params);
      }
    }
    
    public bool SimpleGraphEnable => true;
    [ImportingConstructor]
    public FrequencyControlDocumentViewModel(IInfrastructure infr, IOikDataApi api, IShell shell)
    {
      _infr = infr;
      _api = api;
      _shell = shell;
      DisplayName = "ОПРЧ";

      SeriesList = new BindableCollection<Series>();
      Params = new BindableCollection<KeyValueParameter>();

      IsButtonStopVisible = false;
      EnableChangeChart = true;
      SingleChartVisible = Visibility.Collapsed;
      MultiChartVisible = Visibility.Visible;
      _interval = ChartTimeSpan.Today;

      ControlResult = new FrequencyControlResult();
      ExportToCSVCommand = new RelayCommand(_ => ExportToCSV());
    }
    protected override void OnViewLoaded(object view)
    {
      _view = view as FrequencyControlDocumentView;
      base.OnViewLoaded(view);
    }
    /// <summary>
    /// With no series there is nothing to restore, so no context is produced. Otherwise the series
    /// are stored by address in their current order, which keeps the first series first on reload.
    /// </summary>
    protected override object CreateSerializationDocumentContext()
    {
      if (SeriesList.Count == 0)
        return null;
      return new FrequencyControlContext
      {
        DisplayName = DisplayName,
        ChartTimeSpan = _interval,
        TmAddrList = SeriesList.Select(srs => srs.TmTag.TmAddr).ToList(),
        SpecialNames = _specialNames,
        ParamList = Params.ToList()
      };
    }
    /// <summary>
    /// Restores the state saved by CreateSerializationDocumentContext. A missing time span falls
    /// back to Day. Saved params are appended to the current Params. Series are added on the UI
    /// thread because SeriesList is a bound collection.
    /// </summary>
    protected override void CustomizeImpl(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
    {
      if (documentContext is FrequencyControlContext context)
      {
        DisplayName = context.DisplayName ?? "ОПРЧ";
        _interval = context.ChartTimeSpan ?? ChartTimeSpan.Day;
        _specialNames = context.SpecialNames;

        if (!context.ParamList.IsNullOrEmpty())
          Params.AddRange(context.ParamList.ToList());

        Execute.OnUIThread(() =>
        {
          AddSeriesFromAddrList(context.TmAddrList);
        });
      }
    }
    /// <summary>
    /// Runs only on the first activation, applying either the restored interval or the
    /// constructor's Today.
    /// </summary>
    protected override void OnPollingActivated(bool isFirst)
    {
      if (!isFirst)
        return;
      //Установить временной интервал по переданному значению
      SetInterval(_interval);
    }
    /// <summary>
    /// The first series serves as the reference for the others and cannot be hidden.
    /// </summary>
    public void ToggleSeriesVisibility(Series series)
    {
      if (!ReferenceEquals(series, SeriesList[0]))
        series.IsVisible = !series.IsVisible;
    }
    /// <summary>
    /// Replaces all series. Each add is awaited in turn so the saved order is kept, and with it
    /// which series is first, the IsNotFrequency flags and the positional special names.
    /// </summary>
    private async void AddSeriesFromAddrList(List<TmAddr> addrList)
    {
      if (addrList.IsNullOrEmpty())
        return;
      SeriesList.Clear();
      foreach (var addr in addrList)
        await AddSeries(addr, true);
    }
    /// <summary>
    /// Adds one analog series with its properties and class data loaded. Duplicates by address are
    /// refused, and so are non-analog tags. The name is taken from _specialNames at the new series'
    /// index. Only the first series added to an empty list gets IsNotFrequency = false.
    /// </summary>
    private async Task<bool> AddSeries(TmAddr addr, bool isInBatch = false)
    {
      if (SeriesList.Any(series => series.TmTag.TmAddr.Equals(addr)))
      {
        if (!isInBatch)
          ShowToast("Параметр с таким адресом уже существует");
        return false;
      }
      var tmTag = TmTag.Create(addr);
      if (tmTag is not TmAnalog tmAnalog)
      {
        if (isInBatch)
          ShowToastError("Можно добавить только измерение");
        return false;
      }
      await _api.UpdateTagPropertiesAndClassData(tmAnalog);         
      var name = !_specialNames.IsNullOrEmpty() ? _specialNames.ElementAtOrDefault(SeriesList.Count) : "";
      bool isNotFrequency = SeriesList.Count > 0;
      SeriesList.Add(new Series(tmAnalog, name) { IsNotFrequency = isNotFrequency });
      return true;
    }
    /// <summary>
    /// Prompts for an analog address, adds it, and selects the new series only when the add
    /// succeeded.
    /// </summary>
    public async void AddTmTag()
    {
      TmAddr tmAddr = null;
      if (!await _infr.WindowModalService.TryPromptTmAddrAsync(result => tmAddr = result, TmType.Analog, "Введите адрес параметра", "Добавить серию"))
        return;
      if (!await AddSeries(tmAddr))
        return;
      if (SeriesList.Count > 0)
        SelectedSeries = SeriesList.Last();
    }
    /// <summary>
    /// Reads a telemetry address from the clipboard text and adds it the same way as a prompted
    /// one.
    /// </summary>
    public async void AddTmTagFromClipboard()
    {
      if (!TmAddr.TryParse(Clipboard.GetText(), out TmAddr tmAddr))
      {
        ShowToast("Буфер обмена не содержит ТМ-адрес");
        return;
      }
      await AddSeries(tmAddr);
    }
    /// <summary>
    /// Points are cleared and bindings refreshed before removal, so no chart still draws the
    /// series' data.
    /// </summary>
    public void DeleteSeries(Series series)
    {
      series.Points.Clear();
      Refresh();
      SeriesList.Remove(series);
    }

    /// <summary>
    /// Copies the current range bounds onto every series, writing only values that differ.
    /// </summary>
    private void UpdateBorders()
    {
      foreach (Series series in SeriesList)
      {
        if (series.DateEnd.CompareTo(_actualDateEnd) != 0)
          series.DateEnd = _actualDateEnd;
        if (series.DateStart.CompareTo(_actualDateStart) != 0)
          series.DateStart = _actualDateStart;
      }
    }
    /// <summary>
    /// Maps a preset onto start/end bounds through SetNewRange. Rolling presets end at now with
    /// seconds stripped. Calendar presets snap to the hour, day or month start. ThreeDays, Week and
    /// Month start at midnight. The ActualDateStart setter then trims anything over two days: Week
    /// sets end = now, then start = today - 7 days, which pulls end to today - 5 days.
    /// </summary>
    public void SetInterval(ChartTimeSpan interval)
    {
      var now = DateTime.Now.StripSeconds();
      var today = DateTime.Today;
      switch (interval)
      {
        case ChartTimeSpan.TwoMinute:
          SetNewRange(now.AddMinutes(-1), now);
          break;
        case ChartTimeSpan.TenMinute:
          SetNewRange(now.AddMinutes(-5), now);
          break;
        case ChartTimeSpan.HalfHour:
          SetNewRange(now.AddMinutes(-30), now);
          break;
        case ChartTimeSpan.Hour:
          SetNewRange(now.AddMinutes(-60), now);
          break;
        case ChartTimeSpan.SixHours:
          SetNewRange(now.AddHours(-6), now);
          break;
        case ChartTimeSpan.Day:
          SetNewRange(now.AddDays(-1), now);
          break;
        case ChartTimeSpan.ThreeDays:
          SetNewRange(today.AddDays(-3), now);
          break;
        case ChartTimeSpan.Week:
          SetNewRange(today.AddDays(-7), now);
          break;
        case ChartTimeSpan.Month:
          SetNewRange(today.AddMonths(-1), now);
          break;
        case ChartTimeSpan.CurrentHour:
          var startCurrHour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
          SetNewRange(startCurrHour, startCurrHour.AddHours(1));
          break;
        case ChartTimeSpan.PreviousHour:
          var pastDateHour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(-1);
          SetNewRange(pastDateHour, pastDateHour.AddHours(1));
          break;
        case ChartTimeSpan.Today:
          SetNewRange(today, today.AddDays(1));
          break;
        case ChartTimeSpan.Yesterday:
          SetNewRange(today.AddDays(-1), today);
          break;
        case ChartTimeSpan.CurrentMonth:
          var startCurrMon = new DateTime(today.Year, today.Month, 1);
          SetNewRange(startCurrMon, startCurrMon.AddMonths(1));
          break;
        case ChartTimeSpan.PreviousMonth:
          var startLastMon = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
          SetNewRange(startLastMon, startLastMon.AddMonths(1));
          break;
      }
      // The preset is stored even when SetNewRange changes nothing, so it is what gets serialized.
      _interval = interval;
    }
    /// <summary>
    /// Applies a range with milliseconds stripped and pushes it to every series.
    /// </summary>
    private void SetNewRange(DateTime start, DateTime end)
    {
      DateTime startDate = start.StripMilliSeconds();
      DateTime endDate = end.StripMilliSeconds();
      // & binds tighter than ||, so this returns on an inverted range, or when both bounds already
      // match.
      if (startDate.CompareTo(endDate) > 0 || startDate.CompareTo(_actualDateStart) == 0 & endDate.CompareTo(_actualDateEnd) == 0)
        return;
      // End is set before start, so the start setter's two-day clamp has the last word and the
      // final range starts exactly at startDate.
      ActualDateEnd = endDate;
      ActualDateStart = startDate;
      UpdateBorders();
    }

    /// <summary>
    /// Fire-and-forget entry point for the UI. Exceptions from BuildChart are not observed by any
    /// caller.
    /// </summary>
    public async void StartRequest()
    {
      await BuildChart();
    }

    public void ChangeSeries(SelectionChangedEventArgs e)
    {
    }

    private void ClearSeries()
    {
      if (SeriesList.Count > 0)
      {
        foreach (var item in SeriesList)
            ClearPoints(item);
      }
    }

    /// <summary>
    /// Resets one series before a new analysis: its points and every criteria and result text.
    /// </summary>
    private void ClearPoints(Series series)
    {
      if (series.Points.Count > 0)
        series.Points.Clear();
      series.Criteria1 = string.Empty;
      series.Criteria2 = string.Empty;
      series.Criteria3 = string.Empty;
      series.AnalysisResult = string.Empty;
    }

    /// <summary>
    /// Locks the range and deletion controls for the run, clears old points, and fills the report
    /// header with the name, range and params. The params go in as "key  value" lines in list
    /// order.
    /// </summary>
    private void BeforeRequest()
    {
      EnableChangeChart = false;
      IsBusy = true;
      Refresh();

      // Запрет удаление ТМ-параметров
      foreach (var item in SeriesList)
        item.IsDeleteEnable = false;

      // Очистка данных
      ClearSeries();

      ControlResult.DisplayName = DisplayName;
      ControlResult.Interval = _actualDateStart.ToString() + " - " + _actualDateEnd.ToString();
      string parameters = string.Empty;
      foreach (var item in Params)
        parameters += item.Key + "  " + item.Value + Environment.NewLine;
      ControlResult.ParamList = parameters;
      ControlResult.MeasurementAnalysis = string.Empty;
      // Emptied so the new run's entries line up with series indexes from zero.
      resultAnalysis.Clear();
    }

    /// <summary>
    /// Undoes BeforeRequest's locks; BuildChart calls it from finally, so it also runs after early
    /// returns.
    /// </summary>
    private void AfterRequest()
    {
      IsBusy = false;
      EnableChangeChart = true;

      // Разрешение удаление ТМ-параметров
      foreach (var item in SeriesList)
        item.IsDeleteEnable = true;

      Refresh();
    }

    private DateTime _requestDateStart;
    private DateTime _requestDateEnd;
    DateTime buildChartTime;

    /// <summary>
    /// For each analog series in order: fetch slices for the range, keep the reliable points, then
    /// run the three criteria. A params check that fails stops the whole loop, and later series
    /// keep no points and no analysis entry.
    /// </summary>
    private async Task BuildChart()
    {
      try
      {
        ///Если введён недопустимый срез
        if (_actualDateStart.CompareTo(_actualDateEnd) > 0)
        {
          ShowToastError("Некорректно введен временной интервал!");
          return;
        }

        BeforeRequest();

        Refresh();

        IReadOnlyCollection<ITmAnalogRetro> data = null;
        // The range is snapshotted here. AnalizeByCriteria1 sizes its missing-seconds count from
        // these copies.
        _requestDateStart = _actualDateStart;
        _requestDateEnd = _actualDateEnd;
        DateTime tempDateStart = _requestDateStart;
        DateTime tempDateEnd = _requestDateEnd;
        // Upper bound for CSV export, which never writes seconds after the moment the chart was
        // built.
        buildChartTime = DateTime.Now.StripMilliSeconds();
        foreach (var item in SeriesList)
        {
          if (item.TmTag is TmAnalog tmAnalog)
          {
            // Each series is cleared again right after its fetch, so only this run's points remain
            // on it.
            data = await _api.GetImpulseArchiveSlices(tmAnalog, new TmAnalogRetroFilter(tempDateStart, tempDateEnd, 1));
            ClearPoints(item);
            if (!data.IsNullOrEmpty())
            {
              int pointsCount = 0;

              // The first series must have a parsable Params[2] and later series a parsable
              // Params[8], and the list must be long enough for that index. Otherwise the run
              // stops with an error.
              bool isParseOK = true;
              float criteria1;
              // Проверка корректности введёных данных
              if (SeriesList.IndexOf(item) == 0)
                isParseOK = Params.Count > 2 && float.TryParse(Params[2].Value, out criteria1) && isParseOK;
              else
                isParseOK = Params.Count > 8 && float.TryParse(Params[8].Value, out criteria1) && isParseOK;

              if (!isParseOK)
              {
                ShowToastError("Один или несколько парметров указаны некорректно!");
                return;
              }
              foreach (var point in data)
              {
                // Unreliable slices are dropped, so they count as missing seconds in criterion 1.
                if (point.IsUnreliable)
                  continue;
                pointsCount++;
                item.Points.Add(new ChartPointW(point.Time, point.Value));
              }
            }

            // Анализ данных.
            AnalizeByCriteria1(item);
            // Order matters: criterion 1 adds this series' resultAnalysis entry, and criteria 2
            // and 3 append to resultAnalysis[Count - 1].
            AnalizeByCriteria2(item);
            AnalizeByCriteria3(item);
          }
        }
      }
      finally
      {
        AfterRequest();
      }
    }

    /// <summary>
    /// Criterion «Непредоставление информации», run first on each series: it opens the series' entry
    /// in resultAnalysis. A second is counted as not provided when its point is missing, lies outside
    /// the allowed range (frequency Params[1]..Params[2], power Params[7]..Params[8]) or repeats the
    /// previous value more times in a row than allowed (Params[5] frequency, Params[6] power). A total
    /// of Params[9] seconds or more is a breach.
    /// </summary>
    private void AnalizeByCriteria1(Series series)
    {
      // The entry is added before any early return, so every analysed series gets exactly one
      // entry.
      resultAnalysis.Add(series.Name + " (" + series.DisplayAddr + ")" + Environment.NewLine);
      if (series.Points.IsNullOrEmpty())
      {
        series.AnalysisResult = "Нет данных";
        resultAnalysis[resultAnalysis.Count - 1] += Environment.NewLine +
                    "Критерий «Непредоставление информации»" + Environment.NewLine +
                    series.AnalysisResult + Environment.NewLine;
        return;
      }
      // Starting verdict. Criteria 2 and 3 replace it only while it is still this exact text, so
      // "Нет данных" survives.
      series.AnalysisResult = "Нарушений нет";

      // Index 0 picks the frequency limits Params[1], [2] and [5]; other series use Params[7], [8]
      // and [6]. Params[9] is the shared threshold.
      bool isFrequency = SeriesList.IndexOf(series) == 0;
      double minValue = 0, maxValue = 0, minTotalSeconds = 0;
      int maxRepeats = 0;
      bool isParseOK = Params.Count > 9 &&
        double.TryParse(Params[isFrequency ? 1 : 7].Value, out minValue) &&
        double.TryParse(Params[isFrequency ? 2 : 8].Value, out maxValue) &&
        int.TryParse(Params[isFrequency ? 5 : 6].Value, out maxRepeats) &&
        double.TryParse(Params[9].Value, out minTotalSeconds);
      if (!isParseOK)
      {
        ShowToastError("Один или несколько парметров указаны некорректно!");
        return;
      }

      // Seconds of the requested range that have no reliable point.
      double missingSeconds = (_requestDateEnd - _requestDateStart).TotalSeconds - series.Points.Count;
      // Each point is taken as one second of data, so every count below is in seconds.
      int outOfRangeCount = 0, repeatedCount = 0, repeats = 0;
      for (int i = 0; i < series.Points.Count; i++)
      {
        var value = series.Points[i].Value;
        if (value < minValue || value > maxValue)
          outOfRangeCount++;
        // The run counter restarts on any change. A value held over 6 consecutive points gives
        // repeats 0,1,2,3,4,5; with maxRepeats = 3 that adds 2 seconds.
        repeats = i > 0 && value == series.Points[i - 1].Value ? repeats + 1 : 0;
        if (repeats > maxRepeats)
          repeatedCount++;
      }
      // Extra points cannot give a negative missing count. Example: a 3600 s range with 3500
      // points is 100 s missing; add 20 out of range and 2 repeated for 122 s. With Params[9] = 60
      // that is a breach.
      double totalSeconds = Math.Max(0, missingSeconds) + outOfRangeCount + repeatedCount;

      string result = "Критерий «Непредоставление информации»" + Environment.NewLine;
      if (totalSeconds >= minTotalSeconds)
      {
        series.Criteria1 = "• Суммарное время непредоставления информации: " + totalSeconds.ToString("0") + " сек";
        series.AnalysisResult = "Есть нарушение";
        series.IsBreach = true;
        result += "Обнаружено" + Environment.NewLine +
            "Суммарное время непредоставления информации " + totalSeconds.ToString("0") + " сек" + Environment.NewLine +
            "Отсутствие данных " + Math.Max(0, missingSeconds).ToString("0") + " сек" + Environment.NewLine +
            "Выход за допустимые пределы " + outOfRangeCount + " сек" + Environment.NewLine +
            "Повторяющиеся значения " + repeatedCount + " сек";
      }
      else
      {
        series.Criteria1 = string.Empty;
        result += "Не обнаружено";
      }
      resultAnalysis[resultAnalysis.Count - 1] += Environment.NewLine + result + Environment.NewLine;
    }

    /// <summary>
    /// Criterion «Наличие колебательного процесса». Each non-first series is smoothed, a slower
    /// trend is subtracted, and sliding blocks are scanned for an autocorrelation pattern typical
    /// of oscillation. The ten period bands run from 5 s up to 600 s. The scan stops at the first
    /// band that yields any events.
    /// </summary>
    private void AnalizeByCriteria2(Series series)
    {
      if (series.Points.IsNullOrEmpty())
      {
        series.AnalysisResult = "Нет данных";
        resultAnalysis[resultAnalysis.Count - 1] += Environment.NewLine +
                    "Критерий «Наличие колебательного процесса»" + Environment.NewLine +
                    series.AnalysisResult + Environment.NewLine;
        return;
      }
      // Критерий 2
      if (SeriesList.IndexOf(series) == 0)
        return;

      float criteria1 = 0;
      float criteria2 = 0;
      bool isParseOK = Params.Count > 13;
      if (isParseOK)
        isParseOK = float.TryParse(Params[12].Value, out criteria1) && float.TryParse(Params[13].Value, out criteria2);

      if (!isParseOK)
      {
        ShowToastError("Один или несколько парметров указаны некорректно!");
        return;
      }

      // Params[12] is a percentage. It scales the block's peak smoothed level into a minimum
      // amplitude. Params[13] is the threshold for the combined ACF measure.
      var criteria3 = criteria1 / 100d;
      List<string> fluctuations = new List<string>();
      /// Копирование серии, без точек с аномально большими (меньшими) значениями
      Series copySeries = new Series(null, "");
      foreach (var point in series.Points)
        if (Math.Abs(point.Value) < 1e12)
          copySeries.Points.Add(point);

      // Adjacent bands share their edges: band i covers periodFrom[i]..periodTo[i]. All window
      // sizes below come from these values.
      double[] periodFrom = new double[] { 5, 8.1, 13, 21, 33.9, 54.8, 88.4, 143, 230, 372 };
      double[] periodTo = new double[] { 8.1, 13, 21, 33.9, 54.8, 88.4, 143, 230, 372, 600 };
      /// Количество значений, для момента анализирования
      int count = copySeries.Points.Count;
      /// Количество найденных колебаний
      int countFluctuations = 0;
      /// Признак должен ли точек в серии быть достаточно для полноценного анализа серии
      bool isCopySeriesHaveEnoughValues = count >= 2400;
      // The scan needs at least 2400 points; below that the result is "Недостаточно данных".
      if (isCopySeriesHaveEnoughValues)
      {
        // Band 0 as a worked case: window = 5/4 = 1, bias = 8*4 = 32, arrayWindow = (int)40.5 =
        // 40, step = 5. ACF lags run 0..8, the trough is searched at lags 2..3 and the peak at
        // lags 5..7.
        for (int i = 0; i < 10; i++)
        {
          /// Ширина окна в точках
          int window = (int)periodFrom[i] / 4;
          /// Смещение окна в точках
          int bias = (int)periodTo[i] * 4;
          /// Смещение окна без окна
          int countBias = count - window;
          /// Смещение окна с окном
          int countBiasWithWindow = count - bias;
          /// массив без смещения
          double[] timeSeriesWithoutBias = new double[countBias];
          /// Рассчёт массива без смещения
          for (int j = 0; j < countBias; j++)
          {
            // Short moving average of window points starting at j.
            double sum = 0;
            for (int k = j; k < window + j; k++)
              sum += copySeries.Points[k].Value;
            sum /= window;
            timeSeriesWithoutBias[j] = sum;
          }

          /// массив со смещением
          double[] timeSeriesWithBias = new double[countBiasWithWindow];
          /// Рассчёт массива со смещением
          for (int j = 0; j < countBiasWithWindow; j++)
          {
            // Long moving average of bias points. The gap between the two averages, held in
            // firstCriteria, removes slow drift.
            double sum = 0;
            for (int k = j; k < bias + j; k++)
              sum += copySeries.Points[k].Value;
            sum /= bias;
            timeSeriesWithBias[j] = sum;
          }
          /// Количество точек при рассчёте максимальной амплитуды
          int countMaxAmplitude = Math.Min(countBias, countBiasWithWindow);
          /// Массив рассчётных значений для критерия 2
          double[] firstCriteria = new double[countMaxAmplitude];
          /// Рассчёт массива рассчётных значений для критерия 2
          for (int j = 0; j < countMaxAmplitude; j++)
            firstCriteria[j] = timeSeriesWithoutBias[j] - timeSeriesWithBias[j];

          /// Рассчёт максимального значения амплитуды
          double maxValue = 0;
          // Peak absolute short-average level. Multiplied by Params[12] / 100, it is the amplitude
          // a block must exceed.
          for (int j = 0; j < countMaxAmplitude; j++)
          {
            double temp = Math.Abs(timeSeriesWithoutBias[j]);
            if (maxValue < temp)
              maxValue = temp;
          }
          /// Разрешение на добавления инфо об колебании
          bool isAdd = false;
          /// Дата начала колебания
          DateTime start = DateTime.MinValue;
          /// Дата конца колебания
          DateTime end = DateTime.MinValue;
          /// Макс амплитуда колебания
          double sumAmpl = 0;
          /// Период колебания
          int periodValue = 0;
          /// Мера колебания
          double sumMera = 0;
          // Blocks are arrayWindow points (five long periods) wide and advance by periodFrom[i]
          // points, so they overlap.
          int arrayWindow = (int)(5 * periodTo[i]);
          int lengthLessPeriodDoubled = (int)periodFrom[i];
          int lengthMorePeriodDoubled = (int)periodTo[i];
          int iterationWindow = firstCriteria.Length - arrayWindow;
          for (int blockStart = 0; blockStart < iterationWindow;)
          {
            double AverageMinuteValue = 0;
            for (int j = blockStart; j < arrayWindow + blockStart; j++)
              AverageMinuteValue += timeSeriesWithoutBias[j];
            AverageMinuteValue = AverageMinuteValue / arrayWindow;

            double dispersion = 0;
            for (int j = blockStart; j < arrayWindow + blockStart; j++)
              dispersion += Math.Pow(timeSeriesWithoutBias[j] - AverageMinuteValue, 2);

            // For a sinusoid, sqrt(2 * variance) equals its amplitude, so this estimates the
            // block's swing.
            double dispersionValue = Math.Sqrt(2 * (dispersion / arrayWindow));
            double sum = 0;
            for (int j = blockStart; j < arrayWindow + blockStart; j++)
              sum += Math.Pow(firstCriteria[j], 2);
            double div = sum;

            // An all-zero block has no autocorrelation and is skipped, and it cannot open or close
            // an event.
            if (div != 0)
            {
              // Lag-0 normalised autocorrelation of the de-trended block. Each lag sums pairs
              // inside the block only.
              float[] acfCalculated = new float[lengthMorePeriodDoubled + 1];
              for (int lag = 0; lag <= lengthMorePeriodDoubled; lag++)
              {
                double valueSum = 0;
                for (int pointIndex = blockStart; pointIndex < arrayWindow - lag + blockStart; pointIndex++)
                  valueSum += firstCriteria[pointIndex] * firstCriteria[pointIndex + lag];
                acfCalculated[lag] = (float)(valueSum / div);
              }

              // Поиск минимули в диапазоне
              int lagFrom = (int)(0.5 * periodFrom[i]);
              // The same variable is reused for search limits. It ends back at (int)periodTo[i],
              // its value for the next block.
              lengthMorePeriodDoubled = (int)(0.5 * periodTo[i]);
              double minValue = double.MaxValue;
              for (int j = lagFrom; j < lengthMorePeriodDoubled; j++)
              {
                var item = acfCalculated[j];
                if (minValue > item)
                  minValue = item;
              }

              // Поиск максимуля в диапазоне
              lagFrom = (int)periodFrom[i];
              // The peak is searched over one full period range, the trough over half of it, as an
              // oscillation at period p shows a negative ACF near p/2 and a positive one near p.
              lengthMorePeriodDoubled = (int)periodTo[i];
              int peakLag = 0;
              double maxAcfValue = double.MinValue;
              for (int j = lagFrom; j < lengthMorePeriodDoubled; j++)
              {
                var item = acfCalculated[j];
                if (maxAcfValue < item)
                {
                  maxAcfValue = item;
                  peakLag = j;
                }
              }

              // Weighted combination of trough depth and peak height, compared with Params[13].
              double value = ((-1.1086) * minValue) + (1.7473 * maxAcfValue);
              // Maps the block to a timestamp near its middle, shifted back by one step. For band
              // 0 at blockStart 0 that is point 15.
              int indexCopySeries = (blockStart + arrayWindow / 2) - lengthLessPeriodDoubled;
              if (indexCopySeries >= 0 && indexCopySeries < copySeries.Points.Count)
              {
                DateTime time = copySeries.Points[indexCopySeries].Time;
                // All must hold: a strong measure, a negative trough, a positive peak, enough
                // amplitude, and a peak lag strictly inside the band.
                bool isFluctuation = value > criteria2 && minValue < 0 && maxAcfValue > 0 && dispersionValue > criteria3 * maxValue && peakLag > periodFrom[i] && peakLag < periodTo[i];
                if (isFluctuation)
                {
                  if (!isAdd)
                  {
                    start = time;
                    periodValue = peakLag;
                    sumMera = value;
                  }
                  if (sumAmpl < dispersionValue)
                    sumAmpl = dispersionValue;
                  isAdd = true;
                }
                // An event closes on the first non-matching block, or on the last block of the
                // scan. Its start, period and measure come from the first matching block and its
                // amplitude is the largest seen.
                if (!isFluctuation || blockStart + lengthLessPeriodDoubled >= iterationWindow)
                {
                  if (isAdd)
                  {
                    end = time;
                    countFluctuations++;
                    fluctuations.Add(countFluctuations.ToString() + ". " + start.ToString() + " - " + end.ToString() + " (Амплитуда " + sumAmpl.ToString("0.0#") + ", Период " + periodValue.ToString() + ", Мера " + sumMera.ToString("0.0#") + ")");

                    isAdd = false;
                    sumAmpl = 0;
                    periodValue = 0;
                    sumMera = 0;
                  }
                }
              }
            }
            // Advances by periodFrom[i] points, whether or not the block was analysed.
            blockStart += lengthLessPeriodDoubled;
          }
          /// Если колебания найдены, прерываем прогон по периодам
          if (countFluctuations > 0)
            break;
        }
      }

      // Without enough data no events are counted, so the text reads "Недостаточно данных" rather
      // than "no oscillation".
      series.Criteria2 = string.Empty;

      string result = "Критерий «Наличие колебательного процесса»" + Environment.NewLine;
      if (countFluctuations > 0)
      {
        series.Criteria2 = "• Количество выявленных колебаний: " + countFluctuations.ToString();
        if (series.AnalysisResult == "Нарушений нет")
          series.AnalysisResult = "Есть нарушение!";
        series.IsBreach = true;
        result += "Количество выявленных колебаний: " + countFluctuations.ToString() + Environment.NewLine +
            string.Join(Environment.NewLine, fluctuations);
      }
      else
      {
        if (!isCopySeriesHaveEnoughValues)
        {
          result += "Недостаточно данных";
          series.Criteria2 = "• Недостаточно данных";
        }
        else
          result += "Колебаний не выявлено";
      }
      result += Environment.NewLine;
      result = Environment.NewLine + result;

      resultAnalysis[resultAnalysis.Count - 1] += result;
    }

    /// <summary>
    /// Criterion «Отсутствие адекватной реакции». At the first point where the first series'
    /// deviation from criteria4 (50) exceeds Params[16], it compares the response this series
    /// should have made with the change it actually made over criteria6 points, and flags a breach
    /// when the smallest average shortfall is too large.
    /// </summary>
    private void AnalizeByCriteria3(Series series)
    {
      if (series.Points.IsNullOrEmpty())
      {
        series.AnalysisResult = "Нет данных";
        resultAnalysis[resultAnalysis.Count - 1] += Environment.NewLine +
                    "Критерий «Отсутствие адекватной реакции»" + Environment.NewLine +
                    series.AnalysisResult + Environment.NewLine;
        return;
      }
      // Критерий 3
      if (SeriesList.Count < 2)
        return;

      if (SeriesList.IndexOf(series) == 0)
        return;

      // Params map: [16] → criteria1 deviation threshold, [17] → criteria5 percent, [18] →
      // criteria6 window in points, [19] → criteria7 percent, [20] → criteria2 scale. All five are
      // needed.
      double criteria1 = 0;
      double criteria2 = 0;
      double criteria4 = 50;
      double criteria5 = 0;
      int criteria6 = 0;
      double criteria7 = 0;

      bool isParseOK = Params.Count > 20;
      if (isParseOK)
        isParseOK =
          double.TryParse(Params[16].Value, out criteria1) &&
          double.TryParse(Params[17].Value, out criteria5) &&
          int.TryParse(Params[18].Value, out criteria6) &&
          double.TryParse(Params[19].Value, out criteria7) &&
          double.TryParse(Params[20].Value, out criteria2);

      if (!isParseOK)
      {
        ShowToastError("Один или несколько парметров указаны некорректно!");
        return;
      }
      /// перевод % --> кол-во
      criteria5 *= 0.01;

      // Named SeriesPower, but it is SeriesList[0], the first series whose deviation from 50
      // starts each check.
      Series SeriesPower = SeriesList[0];
      Series copySeries = new Series(null, "");
      /// Копирование серии, без точек с аномально большими (меньшими) значениями
      foreach (var point in series.Points)
        if (Math.Abs(point.Value) < 1e12)
          copySeries.Points.Add(point);

      // Both series are walked by the same index, so only their common length is usable.
      int minCount = Math.Min(copySeries.Points.Count, SeriesPower.Points.Count);
      // Any window below 32 becomes 31. The data minimum is then five windows, for example 155
      // points.
      if (criteria6 < 32)
        criteria6 = 31;

      bool isCopySeriesHaveEnoughValues = minCount >= criteria6 * 5;
      bool breachFound = false;
      string breachDetails = string.Empty;
      if (isCopySeriesHaveEnoughValues)
      {
        /// Поиск критерия
        for (int i = 0; i < minCount; i++)
        {
          // Scans for the first point whose deviation from 50 exceeds the threshold; each hit
          // starts one evaluation.
          if (Math.Abs(SeriesPower.Points[i].Value - criteria4) > criteria1)
          {
            DateTime timeStart = SeriesPower.Points[i].Time;
            DateTime timleEnd = timeStart.AddMinutes(1);

            // Stops when a full minute after the hit no longer fits before the first series' last
            // point, or when the window would run past the data.
            if (timleEnd > SeriesPower.Points.Last().Time.AddSeconds(-1))
              break;
            if (i + criteria6 >= minCount)
              break;
            /// Рассчёт мощности и дефицита
            float firstPower = copySeries.Points[i].Value;
            // For each delay 0..30 points, the shortfall of actual response against required
            // response is summed from that delay on and averaged. A longer delay leaves fewer
            // points in the sum.
            double deficit = 0;
            double[] criteria3Deficit = new double[31];
            for (int deficitStep = 0; deficitStep <= 30; deficitStep++)
            {
              deficit = 0;
              for (int calcStep = 0; calcStep <= criteria6; calcStep++)
              {
                // Required response. Example: deviation 0.2, criteria2 = 100, criteria5 = 0.05:
                // 0.2 * 100 / (50 * 0.05) = 8.
                double Ardeltaf = Math.Abs(SeriesPower.Points[i + calcStep].Value - criteria4) * criteria2 / (criteria4 * criteria5);
                // Actual response: absolute change from this series' value at the hit point.
                float APd = Math.Abs(copySeries.Points[i + calcStep].Value - firstPower);

                if (calcStep >= deficitStep)
                {
                  double sum = 0;

                  // Only a response smaller than required adds; with required 8 and actual 3 the
                  // shortfall is 5.
                  if (Ardeltaf > 0)
                  {
                    sum = Math.Max(Ardeltaf - APd, 0);
                  }

                  if (Ardeltaf < 0)
                  {
                    sum = Math.Max(-Ardeltaf + APd, 0);
                  }

                  if (Ardeltaf != 0)
                  {
                    deficit += sum;
                  }
                }
              }
              /// средний дефицит
              criteria3Deficit[deficitStep] = deficit / (criteria6 - deficitStep);
            }

            /// Поиск минимального среднего для момента точки
            double minAverge = double.MaxValue;
            for (int arrayStep = 0; arrayStep < criteria3Deficit.Length; arrayStep++)
              if (criteria3Deficit[arrayStep] < minAverge)
                minAverge = criteria3Deficit[arrayStep];

            // Moves past the evaluated window so the next hit is searched after it.
            i += criteria6;

            /// Если средний дефицит выше установленого значения, сообщаем о найденом нарушении
            if (minAverge > criteria7 * criteria2 * 0.01)
            {
              // The first window whose best (smallest) average shortfall exceeds criteria7% of
              // criteria2 ends the scan as a breach. Example: criteria7 = 1, criteria2 = 100 gives
              // a limit of 1.
              breachDetails = "Минимальный средний дефицит мощности " + minAverge.ToString("0.0###") + " МВт" + Environment.NewLine +
              "на интервале " + timeStart.ToString() + " - " + timleEnd.ToString();
              breachFound = true;
              break;
            }
          }
        }
      }

      series.Criteria3 = string.Empty;

      string result = "Критерий «Отсутствие адекватной реакции»" + Environment.NewLine;
      // "Not enough data" takes priority, and the verdict changes only while it still reads
      // "Нарушений нет".
      if (!isCopySeriesHaveEnoughValues)
      {
        result += "Недостаточно данных";
        series.Criteria3 = "• Недостаточно данных";
      }
      else if (breachFound)
      {
        series.Criteria3 = "• Обнаружено";
        if (series.AnalysisResult == "Нарушений нет")
          series.AnalysisResult = "Есть нарушение";
        series.IsBreach = true;
        result += "Обнаружено" + Environment.NewLine + breachDetails;
      }
      else
        result += "Не обнаружено";
      result += Environment.NewLine;
      result = Environment.NewLine + result;

      resultAnalysis[resultAnalysis.Count - 1] += result;
    }

    /// <summary>
    /// Writes one CSV per visible non-first series into a scratch folder named after the chosen zip
    /// without its extension. It then zips that folder and removes it. Each row is a second in the
    /// range, capped at buildChartTime.
    /// </summary>
    public void ExportToCSV()
    {
      var stamp = _actualDateStart.ToString("yyyyMMdd.HHmmss");
      var fileNameMask = DisplayName + "." + stamp;
      if (!_infr.TryGetSaveFileName("zip", "Zip|*.zip", fileNameMask, out var fileName))
        return;
      IsBusy = true;
      try
      {
        var dirInfo = Directory.CreateDirectory(fileName.Remove(fileName.LastIndexOf('.')));

        // One builder per series after the first. A builder left null, for a hidden series,
        // produces no file.
        var builders = new StringBuilder[SeriesList.Count - 1];
        // One read cursor per series. Points are assumed to be in time order, and each cursor
        // moves forward only when a point's time equals the current second.
        var indexes = Enumerable.Repeat(0, SeriesList.Count).ToArray();
        var tick = _actualDateStart;
        var currentTime = tick;
        double timeInSecToExport = (_actualDateEnd - tick).TotalSeconds;
        // Seconds after the chart was built are not exported, as no data was fetched for them.
        if (_actualDateEnd > buildChartTime)
        {
          timeInSecToExport = (buildChartTime - tick).TotalSeconds;
        }
        for (int x = 0; x < timeInSecToExport; x++)
        {
          currentTime = tick.AddSeconds(x);
          var valR = 0.0;
          // A series with no points left gives its last value; a series with no points at all
          // gives 0. A missing second repeats the previous point, or 0 before the first.
          if ((SeriesList[0].Points.Count - 1) <= indexes[0])
          {
            if (SeriesList[0].Points.Count > 0)
              valR = SeriesList[0].Points[SeriesList[0].Points.Count - 1].Value;
          }
          else
          {
            if (DateTime.Compare(SeriesList[0].Points[indexes[0]].Time, currentTime) == 0)
            {
              valR = SeriesList[0].Points[indexes[0]].Value;
              indexes[0]++;
            }
            else if (indexes[0] > 0)
              valR = SeriesList[0].Points[indexes[0] - 1].Value;
          }
          // Every row pairs the first series' value at this second with one other series' value.
          for (int i = 1; i < SeriesList.Count; i++)
          {
            if (!SeriesList[i].IsVisible)
              continue;
            var valY = 0.0;
            if ((SeriesList[i].Points.Count - 1) <= indexes[i])
            {
              if (SeriesList[i].Points.Count > 0)
                valY = SeriesList[i].Points[SeriesList[i].Points.Count - 1].Value;
            }
            else
            {
              if (DateTime.Compare(SeriesList[i].Points[indexes[i]].Time, currentTime) == 0)
              {
                valY = SeriesList[i].Points[indexes[i]].Value;
                indexes[i]++;
              }
              else if (indexes[i] > 0)
                valY = SeriesList[i].Points[indexes[i] - 1].Value;
            }
            // Time is written in UTC. Values use invariant en-US decimal points, three places for
            // the first series and two for the rest.
            var str = string.Format("{0};{1};{2}", currentTime.ToUniversalTime().ToString("dd.MM.yyyy HH:mm:ss"),
              valR.ToString("0.000", System.Globalization.CultureInfo.GetCultureInfo("en-US")),
              valY.ToString("0.00", System.Globalization.CultureInfo.GetCultureInfo("en-US"))
            );
            if (builders[i - 1] == null)
              builders[i - 1] = new StringBuilder();
            builders[i - 1].AppendLine(str);
          }
        }

        for (int i = 0; i < SeriesList.Count - 1; i++)
        {
          if (builders[i] == null) continue;
          // File names join the document name, the series name and the range-start stamp. Hidden
          // series are skipped by the null check.
          File.WriteAllText(dirInfo.FullName + "\\" + DisplayName + "." + SeriesList[i + 1].Name + "." + stamp + ".csv",
            builders[i].ToString());
        }

        // Only the zip is kept; the CSVs and scratch folder are deleted after it is written.
        System.IO.Compression.ZipFile.CreateFromDirectory(dirInfo.FullName, fileName);
        ShowToast($"Файл успешно сохранён ({fileName})");
        foreach (var fi in dirInfo.GetFiles())
          fi.Delete();
        dirInfo.Delete();
      }
      catch (Exception e)
      {
        ShowToastError(e.Message);
      }
      IsBusy = false;
    }

    /// <summary>
    /// Opens a chart tab over the same range. A non-first series is shown together with the first
    /// series; the first series is shown alone.
    /// </summary>
    public void OpenChart(Series item)
    {
      var tmAddrList = new List<TmAddr>();

      if (SeriesList.IndexOf(item) != 0)
        tmAddrList.Add(SeriesList[0].TmTag.TmAddr);
      tmAddrList.Add(item.TmTag.TmAddr);
      _shell.OpenChartInNewTab(tmAddrList, ActualDateStart, ActualDateEnd, ChartSourceType.FrequencyControl);
    }
    
    /// <summary>
    /// Collects the analysis of visible series into the report, looked up by series index. Series
    /// with no entry are left out.
    /// </summary>
    public async void OpenReport()
    {
      if (ControlResult != null)
      {
        ControlResult.MeasurementAnalysis = string.Empty;
        foreach (var item in SeriesList)
        {
          int index = SeriesList.IndexOf(item);
          if (item.IsVisible && resultAnalysis.Count > index)
            ControlResult.MeasurementAnalysis += resultAnalysis[index] + Environment.NewLine;
        }
        await _shell.OpenReportInNewTab(ControlResult);
      }
    }
    
    /// <summary>
    /// Shows one series' analysis text. It reports an error when the series is not in the list or
    /// has no entry from the last run.
    /// </summary>
    public async void OpenResult(Series item)
    {
      int index = SeriesList.IndexOf(item);
      if (index < 0)
      {
        ShowToastError("Ошибка получения результата");
        return;
      }
      var str = resultAnalysis.ElementAtOrDefault(index);
      if (string.IsNullOrEmpty(str))
      {
        ShowToastError("Ошибка получения результата");
        return;
      }        
      await GetRelevantModalService().ShowAsync(_infr.MakeDocumentByIoC<IFrequencyControlParameterResult>().SetOwner(this).SetContent(str));
    }
    /// <summary>
    /// Same as OpenResult, but joins the entries of all visible series into one window.
    /// </summary>
    public async void OpenResultAll()
    {
      string result = string.Empty;
      foreach (var item in SeriesList)
      {
        int index = SeriesList.IndexOf(item);
        if (item.IsVisible && resultAnalysis.Count > index)
          result += resultAnalysis[index] + Environment.NewLine;
      }
      await GetRelevantModalService().ShowAsync(_infr.MakeDocumentByIoC<IFrequencyControlParameterResult>().SetOwner(this).SetContent(result));
    }
    protected override ICustomTools CreateToolsForExportToWorkspaceBar()
    {
      return new FrequencyControlTools(this);
    }
    /// <summary>
    /// The export item is enabled only when at least one series exists.
    /// </summary>
    public override IList<ContextMenuNs.ItemBase> CollectToolMenu()
    {
      var menu = new List<ContextMenuNs.ItemBase>();
      menu.Add(new ContextMenuNs.CommandItem { DisplayName = "Экспорт в формате ОПРЧ", Command = ExportToCSVCommand, BelbenoGlyph = 'b', IsEnabled = SeriesList.Count > 0 });
      return menu;
    }
  }
}
