/*
 * Debug document that shows runtime state of the infrastructure: build timestamp, user id, local
 * IP, the connection keeper and event broker heartbeats, and the JoLog console topics. RefreshData
 * rebuilds both collections each time polling activates the document or RefreshCommand runs. The
 * file output and pause toggles are forwarded to JoLog and the event broker, and their fields are
 * resynced from those sources on every refresh. The view is bound once and kept for reuse.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Serilog.Events;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Documents.AppMonitor
{
    [ViewType(typeof(AppMonitorView))]
    [Export(typeof(AppMonitorVm)), PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class AppMonitorVm : Document
    {
        private readonly IShell _shell;
        /// <summary>
        /// Held as the concrete Infrastructure type to reach its internal services; the constructor
        /// cast throws if any other IInfrastructure implementation is injected.
        /// </summary>
        private readonly InfrastructureNs.Infrastructure _infr;
        private int _currentPid;
        private bool _isOutputToFile;
        private bool _isPause;
        private AppMonitorView _view;

        #region Поля, свойства

        public int CurrentPid
        {
            get => _currentPid;
            set => this.SetPropertyValue(ref _currentPid, value);
        }

        public ICommand RefreshCommand { get; }
        public ICommand ApplyCommand { get; }
        public ICommand AddTopicCommand { get; }
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.Simple;

        public bool IsOutputToFile
        {
            get => _isOutputToFile;
            set
            {
                if (_isOutputToFile == value)
                    return;

                // Failures in start or stop are logged at Error level and not rethrown.
                try
                {
                    if (value)
                    {
                        JoLog.OutputToFileStart();
                    }
                    else
                    {
                        JoLog.OutputToFileStop();
                    }
                }
                catch (System.Exception error)
                {
                    JoLog.Write(EnsureLogger, LogEventLevel.Error, error, -1, -1, null, false);
                }

                // The field takes the state read back from JoLog, not the requested value, so if
                // starting failed the toggle shows off after Refresh.
                _isOutputToFile = JoLog.IsOutputToFileOpened; // Важный момент -- фиксируем state
                Refresh();
            }
        }

        public bool IsPause
        {
            get => _isPause;
            set
            {
                if (_isPause == value)
                    return;

                // The broker is updated before the field, so a throwing broker setter leaves the
                // field unchanged.
                _infr.TmEventBrokerInternal.IsPause = value;
                _isPause = value;
            }
        }

        public IObservableCollection<ValuePresentation> Values { get; } = new BindableCollection<ValuePresentation>();
        public IObservableCollection<IntegerInteger> ConsoleTopics { get; } = new BindableCollection<IntegerInteger>();

        public int MagicNumber { get; set; }

        public int OikDebugLevel { get; set; } = 400;
        public int ClientMinMessagesDebugLevel { get; set; } = 5;
        public int SqlMessagesVerbosityGroup { get; set; } = 1;

        #endregion


        [ImportingConstructor]
        public AppMonitorVm(IShell shell, IInfrastructure infr)
        {
            _shell = shell;
            _infr = (InfrastructureNs.Infrastructure)infr;

            DisplayName = "Отладка";

            RefreshCommand = new RelayCommand(_ =>
            {
                RefreshData();
            });

            ApplyCommand = new RelayCommand(_ =>
            {
                // Replaces all JoLog topics with the table rows: rows without Num1 are skipped and
                // a missing Num2 becomes 0, e.g. rows (3, null) and (null, 7) give only
                // EnsureTopic(3, 0).
                JoLog.ClearTopics();
                ConsoleTopics.Where(it => it.Num1.HasValue).ForEach(it => JoLog.EnsureTopic(it.Num1.Value, it.Num2 ?? 0));
            });

            AddTopicCommand = new RelayCommand(_ =>
            {
                // Adds an empty row; it has no effect until ApplyCommand runs and is dropped there
                // unless Num1 is filled.
                ConsoleTopics.Add(new IntegerInteger());
            });
        }


        #region Реализация базовых методов

        protected override void OnViewAttached(object view, object context)
        {
            // Only one view may ever be attached; a different second view is an error, and a view
            // that is not an AppMonitorView fails the null check.
            if (_view != null && view != _view)
                Throws.Error();

            _view = view as AppMonitorView;
            Requires.Reference.NotNull(_view, nameof(_view));
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view.OnModelLoaded(this);
        }

        public override object GetView(object context = null)
        {
            return _view ?? base.GetView(context);
        }
        protected override void OnPollingActivated(bool isFirst)
        {
            RefreshData();
        }

        #endregion

        #region Обновление данных

        private void RefreshData()
        {
            // Writes the backing fields directly so refreshing does not start, stop or pause
            // anything.
            _isOutputToFile = JoLog.IsOutputToFileOpened; // Важный момент -- фиксируем state
            _isPause = _infr.TmEventBrokerInternal.IsPause;

            Values.Clear();
            Values.Add(new ValuePresentation("Software", _infr.SoftwareTimestamp));
            Values.Add(new ValuePresentation("User ID", _infr.UserService.GetUserId()));
            Values.Add(new ValuePresentation("Local Ip", _infr.LocalIpAddress));
            // A row whose name and value are both null sits between groups.
            Values.Add(new ValuePresentation(null, null));

            var iterationDt = _infr.ServerServiceInternal.ConnectionKeeperInternal.IterationDt;
            // The last argument marks a stale heartbeat: an IterationDt 15 seconds ago gives 15 >
            // 10 and sets it, while 8 seconds ago does not.
            Values.Add(new ValuePresentation("ConnectionKeeper.IterationDt", iterationDt, DateTime.Now.Subtract(iterationDt).TotalSeconds > 10));
            Values.Add(new ValuePresentation("ConnectionKeeper.WorkPoint", _infr.ServerServiceInternal.ConnectionKeeperInternal.WorkPoint));
            Values.Add(new ValuePresentation(null, null));

            iterationDt = _infr.TmEventBrokerInternal.IterationDt;
            Values.Add(new ValuePresentation("EventBroker.IterationDt", iterationDt, DateTime.Now.Subtract(iterationDt).TotalSeconds > 10));
            Values.Add(new ValuePresentation("EventBroker.WorkPoint", _infr.TmEventBrokerInternal.WorkPoint));
            Values.Add(new ValuePresentation("EventBroker.TailElix", _infr.TmEventBrokerInternal.TailElix));
            // Second row with the same label shows the TailElix bytes as a base-16 string; a null
            // TailElix passes null to the converter.
            Values.Add(new ValuePresentation("EventBroker.TailElix", ConvertUtils.ToBase16String(_infr.TmEventBrokerInternal.TailElix?.ToByteArray(), true)));
            Values.Add(new ValuePresentation("EventBroker.ExecutingTaskStatus", _infr.TmEventBrokerInternal.ExecutingTaskStatus));

            // Topics are listed by ascending key so the table order is stable between refreshes.
            var topics = JoLog.GetTopics()
                .OrderBy(pair => pair.Key)
                .Select(pair => new IntegerInteger() { Num1 = pair.Key, Num2 = pair.Value })
                .ToArray();

            ConsoleTopics.Clear();
            ConsoleTopics.AddRange(topics);

            RefreshView();
            _view?.OnRefresh();
        }

        protected override void ReleaseManagedResources()
        {
            // Lets the view release its own resources when the document is disposed.
            _view?.OnDispose();
        }

        #endregion
    }
}
