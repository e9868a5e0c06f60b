/*
 * Debug document with the same state table and JoLog topic editing as the application monitor,
 * without the event broker pause toggle. RefreshData rebuilds the value rows and topic rows on
 * every polling activation and on RefreshCommand, and resyncs the file output flag from JoLog. The
 * LogMonitorView is attached once and reused by GetView.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Documents.AppMonitor;

[ViewType(typeof(LogMonitorView))]
[Export(typeof(LogMonitorVm)), PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class LogMonitorVm : Document
{
    private readonly IShell _shell;
    private readonly InfrastructureNs.Infrastructure _infr;
    private bool _isOutputToFile;
    private LogMonitorView _view;

    #region Поля, свойства

    public ICommand RefreshCommand { get; }
    public ICommand ApplyCommand { get; }
    public ICommand AddTopicCommand { get; }
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Simple;

    public bool IsOutputToFile
    {
        get => _isOutputToFile;
        set
        {
            // Start and stop are not wrapped here, so an exception from JoLog leaves the setter
            // before the field changes.
            if (_isOutputToFile == value)
                return;

            if (value)
            {
                JoLog.OutputToFileStart();
            }
            else
            {
                JoLog.OutputToFileStop();
            }

            // The stored value is the state JoLog reports afterwards, so a start that did not open
            // the file leaves the toggle off.
            _isOutputToFile = JoLog.IsOutputToFileOpened; // Важный момент -- фиксируем state
            Refresh();
        }
    }

    public IObservableCollection<ValuePresentation> Values { get; } = new BindableCollection<ValuePresentation>();
    public IObservableCollection<IntegerInteger> ConsoleTopics { get; } = new BindableCollection<IntegerInteger>();

    #endregion


    [ImportingConstructor]
    public LogMonitorVm(IShell shell, IInfrastructure infr)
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
            // Apply clears every topic first, then registers rows that have Num1, with Num2
            // defaulting to 0: rows (5, 2) and (null, 1) give only EnsureTopic(5, 2).
            JoLog.ClearTopics();
            ConsoleTopics.Where(it => it.Num1.HasValue).ForEach(it => JoLog.EnsureTopic(it.Num1.Value, it.Num2 ?? 0));
        });

        AddTopicCommand = new RelayCommand(_ =>
        {
            ConsoleTopics.Add(new IntegerInteger());
        });
    }


    #region Реализация базовых методов

    protected override void OnViewAttached(object view, object context)
    {
        // A second, different view throws; a view of another type fails the null check.
        if (_view != null && view != _view)
            Throws.Error();

        _view = view as LogMonitorView;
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
        // Assigns the field without the setter so refreshing never starts or stops file output.
        _isOutputToFile = JoLog.IsOutputToFileOpened; // Важный момент -- фиксируем state

        Values.Clear();
        Values.Add(new ValuePresentation("Software", _infr.SoftwareTimestamp));
        Values.Add(new ValuePresentation("User ID", _infr.UserService.GetUserId()));
        Values.Add(new ValuePresentation("Local Ip", _infr.LocalIpAddress));
        Values.Add(new ValuePresentation(null, null));

        var iterationDt = _infr.ServerServiceInternal.ConnectionKeeperInternal.IterationDt;
        // Stale flag: an IterationDt 12 seconds old gives 12 > 10 and marks the row.
        Values.Add(new ValuePresentation("ConnectionKeeper.IterationDt", iterationDt, DateTime.Now.Subtract(iterationDt).TotalSeconds > 10));
        Values.Add(new ValuePresentation("ConnectionKeeper.WorkPoint", _infr.ServerServiceInternal.ConnectionKeeperInternal.WorkPoint));
        Values.Add(new ValuePresentation(null, null));

        iterationDt = _infr.TmEventBrokerInternal.IterationDt;
        Values.Add(new ValuePresentation("EventBroker.IterationDt", iterationDt, DateTime.Now.Subtract(iterationDt).TotalSeconds > 10));
        Values.Add(new ValuePresentation("EventBroker.WorkPoint", _infr.TmEventBrokerInternal.WorkPoint));
        Values.Add(new ValuePresentation("EventBroker.TailElix", _infr.TmEventBrokerInternal.TailElix));
        // Same label again, with the TailElix bytes as a base-16 string; a null TailElix passes
        // null to the converter.
        Values.Add(new ValuePresentation("EventBroker.TailElix", ConvertUtils.ToBase16String(_infr.TmEventBrokerInternal.TailElix?.ToByteArray(), true)));
        Values.Add(new ValuePresentation("EventBroker.ExecutingTaskStatus", _infr.TmEventBrokerInternal.ExecutingTaskStatus));

        // Sorted by key so rows appear in ascending topic order.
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
        // Forwards disposal to the view's OnDispose hook, which is empty in LogMonitorView.
        _view?.OnDispose();
    }

    #endregion
}
