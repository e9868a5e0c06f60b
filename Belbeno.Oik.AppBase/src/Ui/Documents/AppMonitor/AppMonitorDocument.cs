/*
 * Registers the application monitor as a singleton document and implements its view model, which
 * shows diagnostic values from the infrastructure and edits the logger's console topics. On
 * polling activation or the Refresh command, RefreshData rebuilds Values, re-reads the file-output
 * and pause states, reloads ConsoleTopics from JoLog and then refreshes the view. Apply writes the
 * edited topics back to JoLog. The view model binds to exactly one AppMonitorDocumentView, returns
 * it from GetView, and notifies it on load, refresh and disposal.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using System.Windows.Input;
using Tin.Core.Commands;
using Belbeno.Oik.Utils;
namespace AppBaseNs.Ui.Documents.AppMonitor;

using System.ComponentModel.Composition;
using Serilog.Events;

/// <summary>
/// The attribute on an otherwise empty TypeResolverBase subclass declares the document factory: its
/// id, view model type and display name.
/// </summary>
[SingletonDocument(FactoryId = nameof(AppMonitor), DocumentType = typeof(AppMonitorDocumentViewModel), FactoryName = @"Application Monitor")]
public sealed class DocumentRegistration : TypeResolverBase;

[Export(typeof (AppMonitorDocumentViewModel))]
[PartCreationPolicy(CreationPolicy.NonShared)]
sealed class AppMonitorDocumentViewModel : Document
{
	readonly IShell _shell;
	readonly InfrastructureNs.Infrastructure _infr;

	int _currentPid;
	public int CurrentPid { get { return _currentPid; } set { SetPropertyValue(ref _currentPid, value); } }

	public IObservableCollection<ValuePresentation> Values { get; } = new BindableCollection<ValuePresentation>();
	public IObservableCollection<IntegerInteger> ConsoleTopics { get; } = new BindableCollection<IntegerInteger>();

	public ICommand RefreshCommand { get; }
	public ICommand ApplyCommand { get; }
	public ICommand AddTopicCommand { get; }

	public override PollingStartApproach PollingStartApproach => PollingStartApproach.Simple;

	bool _isOutputToFile;
	public bool IsOutputToFile
	{
		get => _isOutputToFile;
		set
		{
			// Setting the current value again does nothing, so JoLog is started or stopped only on
			// a real change.
			if (_isOutputToFile == value) return;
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
			catch (Exception ex)
			{
				JoLog.Write(EnsureLogger, LogEventLevel.Error, ex, -1, -1, null, false);
			}

			// The field takes JoLog's reported state rather than the requested value. A start or
			// stop that throws is logged as an error, and the toggle then shows the real state
			// after Refresh.
			_isOutputToFile = JoLog.IsOutputToFileOpened;
			Refresh();
		}
	}

	bool _isPause;
	public bool IsPause
	{
		get => _isPause;
		set
		{
			if (_isPause == value) return;
			// The broker is paused or resumed first, and the field only mirrors it. RefreshData
			// re-reads the field from the broker.
			_infr.TmEventBrokerInternal.IsPause = value;
			_isPause = value;
		}
	}


	public int OikDebugLevel { get; set; } = 400;

	public int ClientMinMessagesDebugLevel { get; set; } = 5;

	public int SqlMessagesVerbosityGroup { get; set; } = 1;

	public int MagicNumber { get; set; } = default;

	[ImportingConstructor]
	public AppMonitorDocumentViewModel(IShell shell, IInfrastructure infr)
	{
		_shell = shell;
		// The parameter is cast to the concrete Infrastructure to reach its internal services. Any
		// other IInfrastructure implementation makes construction throw InvalidCastException.
		_infr = (InfrastructureNs.Infrastructure)infr;
		DisplayName = "Отладка";

		RefreshCommand = new RelayCommand(_ =>
		{
			RefreshData();
		});

		ApplyCommand = new RelayCommand(_ =>
		{
			// Apply replaces all topics: the registry is cleared, then each row with a Num1 is
			// registered with its Num2, or 0 when Num2 is empty. For example, rows (3, null) and
			// (null, 5) leave one topic, 3, with value 0.
			JoLog.ClearTopics();
			ConsoleTopics.Where(it => it.Num1 != null).ForEach(it =>
			{
				JoLog.EnsureTopic(it.Num1!.Value, it.Num2.GetValueOrDefault());
			});
		});

		AddTopicCommand = new RelayCommand(_ =>
		{
			ConsoleTopics.Add(new IntegerInteger());
		});
	}

	AppMonitorDocumentView? _view;

	protected override void OnViewAttached(object view, object context)
	{
		// A view model stays tied to its first view. Attaching the same view again is allowed, but
		// attaching a different one throws.
		if (_view is not null && view != _view)
			throw new SystemException("ERROR");
		_view = view as AppMonitorDocumentView;
		ArgumentNullException.ThrowIfNull(_view, nameof(_view));
	}

	protected override void OnViewLoaded(object view)
	{
		base.OnViewLoaded(view);

		_view.OnModelLoaded(this);
	}

	public override object GetView(object context = null!)
	{
		// Once a view has been attached it is returned; before that, the base lookup decides.
		return _view ?? base.GetView(context);
	}

	protected override void OnPollingActivated(bool isFirst) => RefreshData();

	void RefreshData()
	{
		{
			// The backing fields are assigned directly, bypassing the setters, so reading the
			// state does not start or stop file output or pause the broker.
			_isOutputToFile = JoLog.IsOutputToFileOpened;
			_isPause = _infr.TmEventBrokerInternal.IsPause;

			// Общее
			Values.Clear();
			Values.Add(new ValuePresentation("Software", _infr.SoftwareTimestamp));
			Values.Add(new ValuePresentation("User ID", _infr.UserService.GetUserId()));
			Values.Add(new ValuePresentation("Local Ip", _infr.LocalIpAddress));
			// Entries with a null caption and value split the list into groups.
			Values.Add(new ValuePresentation(null, null));

			// Connection Keeper
			{
				var iterationDt = _infr.ServerServiceInternal.ConnectionKeeperInternal.IterationDt;
				// The timestamp is marked as an alarm when it is more than 10 seconds older than
				// local now; for example, an IterationDt 12 s ago turns red and one 8 s ago does
				// not.
				Values.Add(new ValuePresentation("ConnectionKeeper.IterationDt", iterationDt, DateTime.Now.Subtract(iterationDt).TotalSeconds > 10));
				Values.Add(new ValuePresentation("ConnectionKeeper.WorkPoint", _infr.ServerServiceInternal.ConnectionKeeperInternal.WorkPoint));
				Values.Add(new ValuePresentation(null, null));
			}

			// TM-EVENT BROKER
			{
				var iterationDt = _infr.TmEventBrokerInternal.IterationDt;
				Values.Add(new ValuePresentation("EventBroker.IterationDt", iterationDt, DateTime.Now.Subtract(iterationDt).TotalSeconds > 10));
			}
			{
				Values.Add(new ValuePresentation("EventBroker.WorkPoint", _infr.TmEventBrokerInternal.WorkPoint));
			}
			{
				Values.Add(new ValuePresentation("EventBroker.TailElix", _infr.TmEventBrokerInternal.TailElix));
			}
			{
				// The same TailElix is shown a second time as a base-16 string of its bytes. A
				// null TailElix passes null to ConvertUtils.
				Values.Add(new ValuePresentation("EventBroker.TailElix", ConvertUtils.ToBase16String(_infr.TmEventBrokerInternal.TailElix?.ToByteArray(), true)));
			}
			{
				Values.Add(new ValuePresentation("EventBroker.ExecutingTaskStatus", _infr.TmEventBrokerInternal.ExecutingTaskStatus));
			}

			// Topics
			{
				// Topics are reloaded sorted by key, replacing the rows and discarding any edits
				// that were not applied.
				var topics = JoLog.GetTopics()
					.OrderBy(pair => pair.Key)
					.Select(pair => new IntegerInteger
					{
						Num1 = pair.Key,
						Num2 = pair.Value,
					})
					.ToArray();

				this.ConsoleTopics.Clear();
				this.ConsoleTopics.AddRange(topics);
			}
		}
		RefreshView();
		_view?.OnRefresh();
	}

	protected override void ReleaseManagedResources() => _view?.OnDispose();
}
