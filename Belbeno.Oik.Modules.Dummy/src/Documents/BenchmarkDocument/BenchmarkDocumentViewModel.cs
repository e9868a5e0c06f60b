/*
 * Measures how long calls to the data API take and shows the results as a time-stamped log. Each
 * Run method wraps one API call between StartBenchmark and StopBenchmark, which share one
 * stopwatch and the current API preference, then appends a timing line and a summary of the result
 * to LogItems. Many methods repeat the call once per entry in ApiTypes so each backend is timed
 * separately, while the rest use the default preference. RunAll awaits the runs one after another,
 * so no two of them use the stopwatch at the same time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Dummy.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Dummy.Documents.BenchmarkDocument
{
    /// <summary>
    /// Export with NonShared creation gives every import of IBenchmarkDocument its own instance,
    /// with its own tag lists, stopwatch and log.
    /// </summary>
    [RegularDocument(FactoryId = 100003,
        DocumentType = typeof(IBenchmarkDocument),
        FactoryName = "Benchmark")]
    [Export(typeof(IBenchmarkDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class BenchmarkDocumentViewModel : Document, IBenchmarkDocument
    {
        #region Константы

        /// <summary>
        /// Backends that each per-API benchmark loops over, in this order; adding an entry adds one
        /// timing line to every such run.
        /// </summary>
        private static readonly List<DataApiPreference> ApiTypes = new List<DataApiPreference>
        {
            DataApiPreference.OikDataApi,
            DataApiPreference.OikDataServer,
        };

        #endregion

        #region Поля

        private readonly IInfrastructure _infr;
        private readonly IOikDataApi _api;

        /// <summary>
        /// Tag lists reused by the list benchmarks: each pass hands the same objects to the API and
        /// then logs elements 0 and 4.
        /// </summary>
        private readonly List<TmStatus> _statusList;
        private readonly List<TmAnalog> _analogList;
        private readonly List<TmTechObject> _techObjectsList;

        /// <summary>
        /// Shared by StartBenchmark and StopBenchmark, so each Start must be followed by its own
        /// Stop before the next Start, or timings and API labels get mixed between runs.
        /// </summary>
        private readonly Stopwatch _stopwatch;
        /// <summary>
        /// Set by StartBenchmark and read by StopBenchmark to choose between the labelled and
        /// unlabelled log formats.
        /// </summary>
        private DataApiPreference _currentApiType;

        #endregion

        #region Свойства

        /// <summary>
        /// Bound log shown by the document; only Log adds to it and only ClearLogItems empties it.
        /// </summary>
        public IObservableCollection<LogItem> LogItems { get; }

        #endregion

        #region Конструктор

        [ImportingConstructor]
        public BenchmarkDocumentViewModel(IOikDataApi api, IInfrastructure infr)
        {
            _api = api;
            _infr = infr;
            DisplayName = "Benchmark";
            _statusList = new List<TmStatus>();
            _analogList = new List<TmAnalog>();
            _techObjectsList = new List<TmTechObject>();
            LogItems = new BindableCollection<LogItem>();

            // Builds 500 statuses and 500 analogs: each of the 100 passes adds the five addresses
            // ending 1 to 5, so index 0 holds the first address and index 4 the fifth, which are
            // the elements the list runs log.
            for (int i = 0; i < 100; i++)
            {
                _statusList.Add(new TmStatus(20, 1, 1));
                _statusList.Add(new TmStatus(20, 1, 2));
                _statusList.Add(new TmStatus(20, 1, 3));
                _statusList.Add(new TmStatus(20, 1, 4));
                _statusList.Add(new TmStatus(20, 1, 5));

                _analogList.Add(new TmAnalog(20, 1, 1));
                _analogList.Add(new TmAnalog(20, 1, 2));
                _analogList.Add(new TmAnalog(20, 1, 3));
                _analogList.Add(new TmAnalog(20, 1, 4));
                _analogList.Add(new TmAnalog(20, 1, 5));
            }
            _techObjectsList.Add(new TmTechObject(38, 7, 110));
            _techObjectsList.Add(new TmTechObject(38, 28, 191));
            _techObjectsList.Add(new TmTechObject(ushort.MaxValue, 65010, 502));

            _stopwatch = new Stopwatch();
            // Started without awaiting, so the constructor returns at once and the timing lines
            // for each backend join the log as the calls complete.
            RunServerTime();
        }

        #endregion

        #region Методы

        /// <summary>
        /// Runs the benchmarks below in sequence, awaiting each one so the shared stopwatch never
        /// serves two runs at once; the prompting runs pause the sequence for user input.
        /// </summary>
        public async void RunAll()
        {
            await RunServerTime();
            await RunServerTimeString();

            await RunUpdateStatusProps();
            await RunUpdateAnalogProps();
            await RunUpdateStatusListProps();
            await RunUpdateAnalogListProps();

            await RunUpdateStatus();
            await RunUpdateAnalog();
            await RunUpdateStatusList();
            await RunUpdateAnalogList();

            await RunRetro();

            await RunImpulseArchiveInstant();
            await RunImpulseArchiveAverage();

            await RunTmsChannelList();
            await RunTmsRtuList();
            await RunTmsStatusList();
            await RunTmsAnalogList();
            await RunPresentAps();
            await RunUnackedAps();
            await RunPresentAlarms();
            await RunHasPresentAps();
            await RunHasPresentAlarms();
            await RunArchiveEventsSmall();
            await RunArchiveEventsBig();
            await RunCurrentElix();
        }

        public async Task RunRetro()
        {
            // Cancelling either the begin or the end prompt ends the run before anything is timed;
            // the text is passed on as entered, with the suggested dd.MM.yyyy HH:mm form as the
            // default.
            if (!_infr.WindowModalService.TryPrompt(out string begin, "Начало", "OK",
                    DateTime.Now.StartOfDay().ToString("dd.MM.yyyy HH:mm")))
                return;

            if (!_infr.WindowModalService.TryPrompt(out string end, "Конец", "OK",
                    DateTime.Now.StartOfDay().AddDays(1).ToString("dd.MM.yyyy HH:mm")))
                return;

            int step = 0;
            // Cancelling keeps step at 0, and text that int.TryParse rejects also leaves it at 0.
            if (_infr.WindowModalService.TryPrompt(out string strstep, "Шаг", "OK", "0"))
                int.TryParse(strstep, out step);

            var addr = new TmAddr(20, 1, 1);
            // The timed span covers the awaited call and the ToList over its result, but not the
            // logging.
            StartBenchmark();
            var retro = (await _api.GetAnalogRetro(addr, begin, end, step)).ToList();
            StopBenchmark();

            Log($"Points = {retro.Count}");
            // ElementAtOrDefault logs the default value instead of throwing when fewer than two
            // points came back.
            Log($"First = {retro.ElementAtOrDefault(0)}");
            Log($"Second = {retro.ElementAtOrDefault(1)}");
        }

        /// <summary>
        /// Same flow as RunRetro, but the suggested range is the last hour and there is no step
        /// prompt.
        /// </summary>
        public async Task RunImpulseArchiveInstant()
        {
            if (!_infr.WindowModalService.TryPrompt(out string begin, "Начало", "OK",
                    DateTime.Now.AddHours(-1).ToString("dd.MM.yyyy HH:mm")))
                return;

            if (!_infr.WindowModalService.TryPrompt(out string end, "Конец", "OK", DateTime.Now.ToString("dd.MM.yyyy HH:mm")))
                return;
            
            var addr = new TmAddr(20, 1, 1);
            StartBenchmark();
            var retro = (await _api.GetImpulseArchiveInstant(addr, begin, end)).ToList();
            StopBenchmark();

            Log($"Points = {retro.Count}");
            Log($"First = {retro.ElementAtOrDefault(0)}");
            Log($"Second = {retro.ElementAtOrDefault(1)}");
        }

        /// <summary>
        /// Same three prompts as RunRetro, with step falling back to 0 the same way.
        /// </summary>
        public async Task RunImpulseArchiveAverage()
        {
            if (!_infr.WindowModalService.TryPrompt(out string begin, "Начало", "OK",
                    DateTime.Now.StartOfDay().ToString("dd.MM.yyyy HH:mm")))
                return;

            if (!_infr.WindowModalService.TryPrompt(out string end, "Конец", "OK",
                    DateTime.Now.StartOfDay().AddDays(1).ToString("dd.MM.yyyy HH:mm")))
                return;

            int step = 0;
            if (_infr.WindowModalService.TryPrompt(out string strstep, "Шаг", "OK", "0"))
                int.TryParse(strstep, out step);

            var addr = new TmAddr(20, 1, 1);
            StartBenchmark();
            var retro = (await _api.GetImpulseArchiveAverage(addr, begin, end, step)).ToList();
            StopBenchmark();

            Log($"Points = {retro.Count}");
            Log($"First = {retro.ElementAtOrDefault(0)}");
            Log($"Second = {retro.ElementAtOrDefault(1)}");
        }

        /// <summary>
        /// With two entries in ApiTypes this writes two timing lines, each followed by the time
        /// that backend returned.
        /// </summary>
        public async Task RunServerTime()
        {
            foreach (var apiType in ApiTypes)
            {
                // StopBenchmark then logs, for example, "DataApi: RunServerTime (OikDataApi) =
                // 12ms", taking the method name from CallerMemberName.
                StartBenchmark(apiType);
                var value = await _api.GetSystemTime(apiType);
                StopBenchmark();
                Log(value.ToString());
            }
        }

        public async Task RunServerTimeString()
        {
            foreach (var apiType in ApiTypes)
            {
                StartBenchmark(apiType);
                var value = await _api.GetSystemTimeString(apiType);
                StopBenchmark();
                Log(value);
            }
        }

        public async Task RunUpdateStatusProps()
        {
            foreach (var apiType in ApiTypes)
            {
                // A fresh status is created for each backend, so the second backend does not start
                // from what the first one filled in.
                var status = new TmStatus(20, 1, 1);
                StartBenchmark(apiType);
                await _api.UpdateTagPropertiesAndClassData(status, apiType);
                StopBenchmark();
                Log(status);
            }
        }

        public async Task RunUpdateAnalogProps()
        {
            foreach (var apiType in ApiTypes)
            {
                var analog = new TmAnalog(20, 1, 1);
                StartBenchmark(apiType);
                await _api.UpdateTagPropertiesAndClassData(analog, apiType);
                StopBenchmark();
                Log(analog);
            }
        }

        public async Task RunUpdateStatusListProps()
        {
            foreach (var apiType in ApiTypes)
            {
                StartBenchmark(apiType);
                // Both backends receive the same 500 objects, so the second pass gets them in the
                // state the first pass left them.
                await _api.UpdateTagsPropertiesAndClassData(_statusList, apiType);
                StopBenchmark();
                Log(_statusList[0]);
                Log(_statusList[4]);
            }
        }

        public async Task RunUpdateAnalogListProps()
        {
            foreach (var apiType in ApiTypes)
            {
                StartBenchmark(apiType);
                await _api.UpdateTagsPropertiesAndClassData(_analogList, apiType);
                StopBenchmark();
                Log(_analogList[0]);
                Log(_analogList[4]);
            }
        }

        public async Task RunUpdateStatus()
        {
            foreach (var apiType in ApiTypes)
            {
                var status = new TmStatus(20, 1, 1);
                StartBenchmark(apiType);
                await _api.UpdateStatus(status, apiType);
                StopBenchmark();
                Log(status);
            }
        }

        public async Task RunUpdateAnalog()
        {
            foreach (var apiType in ApiTypes)
            {
                var analog = new TmAnalog(20, 1, 1);
                StartBenchmark(apiType);
                await _api.UpdateAnalog(analog, apiType);
                StopBenchmark();
                Log(analog);
            }
        }

        /// <summary>
        /// Same pattern as the property runs but through UpdateStatuses, again on the shared list.
        /// </summary>
        public async Task RunUpdateStatusList()
        {
            foreach (var apiType in ApiTypes)
            {
                StartBenchmark(apiType);
                await _api.UpdateStatuses(_statusList, apiType);
                StopBenchmark();
                Log(_statusList[0]);
                Log(_statusList[4]);
            }
        }

        public async Task RunUpdateAnalogList()
        {
            foreach (var apiType in ApiTypes)
            {
                StartBenchmark(apiType);
                await _api.UpdateAnalogs(_analogList, apiType);
                StopBenchmark();
                Log(_analogList[0]);
                Log(_analogList[4]);
            }
        }

        public async Task RunTmsChannelList()
        {
            foreach (var apiType in ApiTypes)
            {
                StartBenchmark(apiType);
                var channels = await _api.GetTmsChannels(apiType);
                StopBenchmark();
                Log($"Count = {channels.ToList().Count}");
            }
        }

        public async Task RunTmsRtuList()
        {
            foreach (var apiType in ApiTypes)
            {
                StartBenchmark(apiType);
                var channels = await _api.GetTmsRtus(100, apiType);
                StopBenchmark();
                Log($"Count = {channels.ToList().Count}");
            }
        }

        public async Task RunTmsStatusList()
        {
            // Uses the default preference, so StopBenchmark writes the timing line without an API
            // label.
            StartBenchmark();
            var list = await _api.GetTmsStatuses(100, 1);
            StopBenchmark();
            Log($"Count = {list.ToList().Count}");
        }

        public async Task RunTmsAnalogList()
        {
            StartBenchmark();
            var list = await _api.GetTmsAnalogs(100, 1);
            StopBenchmark();
            Log($"Count = {list.ToList().Count}");
        }

        public async Task RunPresentAps()
        {
            StartBenchmark();
            var list = await _api.GetPresentAps();
            StopBenchmark();
            // Entries are logged only after the timer stops, so logging cost stays out of the
            // measured time.
            list.ForEach(x => Log(x));
        }

        public async Task RunUnackedAps()
        {
            StartBenchmark();
            var list = await _api.GetUnackedAps();
            StopBenchmark();
            list.ForEach(x => Log(x));
        }

        public async Task RunPresentAlarms()
        {
            StartBenchmark();
            var list = await _api.GetPresentAlarms();
            StopBenchmark();
            list.ForEach(x => Log(x));
        }

        public async Task RunHasPresentAps()
        {
            StartBenchmark();
            var list = await _api.HasPresentAps();
            StopBenchmark();
            Log(list.ToString());
        }

        public async Task RunHasPresentAlarms()
        {
            StartBenchmark();
            var list = await _api.HasPresentAlarms();
            StopBenchmark();
            Log(list.ToString());
        }

        public async Task RunArchiveEventsSmall()
        {
            StartBenchmark();
            // Shorter fixed range; the count is logged first, then every event.
            var list = (await _api.GetEventsArchive(new TmEventFilter("09.10.2018", "10.10.2018",
                TmEventTypes.All, TmEventImportances.All))).ToList();
            StopBenchmark();
            Log(list.Count().ToString());
            list.ForEach(e => Log(e));
        }

        public async Task RunArchiveEventsBig()
        {
            StartBenchmark();
            // Longer fixed range; only the count is logged, and Count() enumerates the result
            // after the timer has stopped.
            var list = await _api.GetEventsArchive(new TmEventFilter("01.12.2017", "10.10.2018",
                TmEventTypes.All, TmEventImportances.All));
            StopBenchmark();
            Log(list.Count().ToString());
        }

        public async Task RunCurrentElix()
        {
            StartBenchmark();
            var e = await _api.GetCurrentEventsElix();
            StopBenchmark();
            Log(e.ToString());
            // Logs the returned value, then its byte array as hyphen-separated hex pairs from
            // BitConverter.ToString.
            Log(System.BitConverter.ToString(e.ToByteArray()));
        }
        
        /// <summary>
        /// Not called by RunAll; passes the three tech objects to the API and logs each one
        /// afterwards.
        /// </summary>
        public async Task RunUpdateTechObj()
        {
            StartBenchmark();
            await _api.UpdateTechObjects(_techObjectsList);
            StopBenchmark();
            Log(_techObjectsList[0]);
            Log(_techObjectsList[1]);
            Log(_techObjectsList[2]);
        }

        public void ClearLogItems()
        {
            LogItems.Clear();
        }

        /// <summary>
        /// Default marks a run with no backend choice; Restart resets the stopwatch and starts it
        /// in one step.
        /// </summary>
        private void StartBenchmark(DataApiPreference currentApiType = DataApiPreference.Default)
        {
            _currentApiType = currentApiType;
            _stopwatch.Restart();
        }

        /// <summary>
        /// CallerMemberName supplies the calling method's name, which for an async method is the
        /// method's own name; the API label is left out when the preference is Default.
        /// </summary>
        private void StopBenchmark([CallerMemberName] string callerMethod = "")
        {
            _stopwatch.Stop();
            if(_currentApiType == DataApiPreference.Default)
                Log($"DataApi: {callerMethod} = {_stopwatch.ElapsedMilliseconds}ms");
            else
                Log($"DataApi: {callerMethod} ({_currentApiType}) = {_stopwatch.ElapsedMilliseconds}ms");
        }

        private void Log(string text)
        {
            LogItems.Add(new LogItem(text));
        }

        /// <summary>
        /// Sends tags, events and other objects through ToString into the string overload.
        /// </summary>
        private void Log(object text)
        {
            Log(text.ToString());
        }

        #endregion
    }
}
