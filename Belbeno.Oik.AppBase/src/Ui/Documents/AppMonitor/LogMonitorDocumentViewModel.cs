/*
 * Registers the log monitor as a singleton document and implements its view model, which lists the
 * same infrastructure diagnostics as the application monitor and edits JoLog's console topics, but
 * without a pause control. RefreshData runs on polling activation and by the Refresh command: it
 * rebuilds Values, re-reads the file-output state and reloads the topics, then refreshes the view.
 * Apply pushes the edited topics back to JoLog. The view model binds one LogMonitorDocumentView,
 * returns it from GetView, and informs it on load, refresh and disposal.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using System.Windows.Input;
using Tin.Core.Commands;
using Belbeno.Oik.Utils;
namespace AppBaseNs.Ui.Documents.AppMonitor;

using System.ComponentModel.Composition;

/// <summary>
/// The factory id is the name of the FactoryIds.LogMonitor member.
/// </summary>
[SingletonDocument(FactoryId = nameof(FactoryIds.LogMonitor), DocumentType = typeof (LogMonitorDocumentViewModel), FactoryName = @"Log Monitor")]
public sealed class DocumentRegistration2 : TypeResolverBase;

[Export(typeof (LogMonitorDocumentViewModel))]
[PartCreationPolicy(CreationPolicy.NonShared)]
sealed class LogMonitorDocumentViewModel : Document
{
	readonly IShell _shell;
	readonly InfrastructureNs.Infrastructure _infr;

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
			// Setting the current value again returns early, so JoLog is called only on a real
			// change.
			if (_isOutputToFile == value) return;
			if (value)
			{
				JoLog.OutputToFileStart();
			}
			else
			{
				JoLog.OutputToFileStop();
			}

			// The field takes JoLog's reported state rather than the requested value, so the
			// toggle shows whether file output is actually open.
			_isOutputToFile = JoLog.IsOutputToFileOpened;
			Refresh();
		}
	}

	[ImportingConstructor]
	public LogMonitorDocumentViewModel(IShell shell, IInfrastructure infr)
	{
		_shell = shell;
		// The parameter is cast to the concrete Infrastructure for its internal services; any
		// other implementation throws InvalidCastException.
		_infr = (InfrastructureNs.Infrastructure)infr;
		DisplayName = "Отладка";

		RefreshCommand = new RelayCommand(_ =>
		{
			RefreshData();
		});

		ApplyCommand = new RelayCommand(_ =>
		{
			// Apply clears every topic, then registers each row that has a Num1, using Num2 or 0.
			// For example, rows (7, 2) and (null, 1) leave only topic 7 with value 2.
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

	LogMonitorDocumentView? _view;

	protected override void OnViewAttached(object view, object context)
	{
		// Only one view may be attached: re-attaching the same view passes, but a different one
		// throws.
		if (_view is not null && view != _view)
			throw new SystemException("ERROR");
		_view = view as LogMonitorDocumentView;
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

	/// <summary>
	/// Every polling activation, the first included, reloads all data.
	/// </summary>
	protected override void OnPollingActivated(bool isFirst) => RefreshData();

	void RefreshData()
	{
		{
			// The backing field is assigned directly so that reading the state does not start or
			// stop file output through the setter.
			_isOutputToFile = JoLog.IsOutputToFileOpened;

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
				// local now; for example, 11 s ago turns red.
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
				// The same TailElix is shown again as a base-16 string of its bytes; a null
				// TailElix passes null to ConvertUtils.
				Values.Add(new ValuePresentation("EventBroker.TailElix", ConvertUtils.ToBase16String(_infr.TmEventBrokerInternal.TailElix?.ToByteArray(), true)));
			}
			{
				Values.Add(new ValuePresentation("EventBroker.ExecutingTaskStatus", _infr.TmEventBrokerInternal.ExecutingTaskStatus));
			}



			// Topics
			{
				// Topics are reloaded sorted by key, replacing the rows and dropping any edits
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
		// The view is notified after the model data has been rebuilt. The notification is skipped
		// when no view is attached.
		_view?.OnRefresh();
	}

	protected override void ReleaseManagedResources() => _view?.OnDispose();
}
