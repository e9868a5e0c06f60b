/*
 * Base view model for widgets that show one analog signal: it binds the signal from a document
 * key, polls its value while the widget is active, and decides whether a click opens a graph
 * report. CanChangeDocIdAsync turns an accepted key into a TmAnalog and loads its properties.
 * UpdateConfigProperties is called by derived classes after Config changes, and it sets the
 * command targets and HasAction. On activation an UpdateService loop calls Update about once a
 * second, refreshing the value and the tooltip, and deactivation stops it.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;

namespace Belbeno.Oik.Modules.TmBrowser.Widgets.TmAnalogWidget
{
	public abstract class TmAnalogBaseWidgetViewModel : OpenDocumentButton
	{
		private readonly IOikDataApi _api;
		private UpdateService? _updateService;

		#region Params
		/// <summary>
		/// Pause in milliseconds after each refresh finishes, so polls run once per second plus the
		/// time the request takes.
		/// </summary>
		private const int UpdateInterval = 1000;
		#endregion

		#region Props
		public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.DisplayReadAndChange;
		public override KeyInputMethod DocIdInputMethod => KeyInputMethod.Compact;
		public override PollingStartApproach PollingStartApproach => PollingStartApproach.ActivationOnly;

		private TmAnalog? _tmAnalog;

		public TmAnalog? TmAnalog
		{
			get => _tmAnalog;
			set
			{
				if (_tmAnalog == value)
				{
					return;
				}

				_tmAnalog = value;
				OnPropertyChanged(nameof(TmAnalog));
			}
		}

		private TmAnalogWidgetSettings? _config;

		public TmAnalogWidgetSettings? Config
		{
			get => _config;
			set
			{
				if (Equals(_config, value))
				{
					return;
				}

				_config = value;
				OnPropertyChanged(nameof(Config));
			}
		}

		private bool _hasAction;

		public bool HasAction
		{
			get => _hasAction;
			private set
			{
				if (_hasAction == value)
				{
					return;
				}

				_hasAction = value;
				// Cursor is computed from HasAction, so its change is raised here as well;
				// otherwise the bound cursor would stay stale.
				OnPropertyChanged(nameof(Cursor));
				OnPropertyChanged(nameof(HasAction));
			}
		}

		public override Cursor? Cursor => HasAction ? Cursors.Hand : null;
		#endregion

		#region ctor
		[ImportingConstructor]
		protected TmAnalogBaseWidgetViewModel(IOikDataApi api)
		{
			_api = api;
		}
		#endregion

		#region Widget Manager Interface Impl
		protected override void OnPollingActivated(bool isFirst)
		{
			_updateService = new UpdateService(this);
			_updateService.StartAsync();
		}

		protected override void OnPollingDeactivated(bool isLast)
		{
			_updateService!.StopAsync();
		}

		protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
		{
			// Accepted keys must be non-null, parse as an address and have the Analog type. Any
			// other key returns false and leaves TmAnalog and TargetDocId untouched.
			if (!VarKey.IsNull(newId) && newId.TryAsTma(out var addr))
			{
				if (addr.Type == TmaType.Analog)
				{
					TmAnalog = new TmAnalog(addr.Ch, addr.Rtu, addr.Point);

					// The signal's properties are loaded before TargetDocId is set, so the key is
					// recorded only once its signal is filled.
					await _api.UpdateTagPropertiesAndClassData(TmAnalog);

					TargetDocId = newId;

					return true;
				}
			}

			return false;
		}
		#endregion

		#region Command Impl
		protected override void ExecuteCoreMain(object? parameter)
		{
			// A click does nothing unless the configuration selects the simple graph report, and a
			// null Config counts as no action.
			if (Config?.ClickCommand == TmAnalogWidgetClickCommand.SimpleGraphReport)
			{
				base.ExecuteCoreMain(null);
			}
		}

		protected override void ExecuteCoreAlt1(object? parameter)
		{
			if (Config?.ClickCommand == TmAnalogWidgetClickCommand.SimpleGraphReport)
			{
				base.ExecuteCoreAlt1(null);
			}
		}
		#endregion

		#region Virtual members
		protected virtual void UpdateConfigProperties()
		{
			if (Config?.ClickCommand == TmAnalogWidgetClickCommand.SimpleGraphReport)
			{
				// Redirects the commands to VarKeys.SimpleGraph with the current DocId; the else
				// branch clears both targets.
				OverrideCommandTargets(VarKeys.SimpleGraph, DocId);
				HasAction = true;
			}
			else
			{
				OverrideCommandTargets(null, null);
				HasAction = false;
			}
		}
		#endregion

		#region Update Impl
		private async Task Update()
		{
			// Nothing is refreshed until a signal key has been bound.
			if (TmAnalog is null) return;
			await _api.UpdateAnalog(TmAnalog!);
			// The tooltip shows the signal name on one line and its value with units on the next.
			ToolTip = $"{TmAnalog!.Name}{Environment.NewLine}{TmAnalog.ValueWithUnitString}";
		}

		#region Internal Classes
		private class UpdateService : BackgroundService
		{
			private readonly TmAnalogBaseWidgetViewModel _owner;

			public UpdateService(TmAnalogBaseWidgetViewModel owner)
			{
				_owner = owner;
			}

			protected override async Task ExecuteAsync(System.Threading.CancellationToken stoppingToken)
			{
				// The loop runs until the stop token is cancelled; cancelling during Task.Delay
				// throws and ends the wait at once.
				while (!stoppingToken.IsCancellationRequested)
				{
					await _owner.Update();

					await Task.Delay(UpdateInterval, stoppingToken);
				}
			}
		}
		#endregion
		#endregion
	}
}
