/*
 * Drives a label tile that polls for status signals flagged Abnormal and opens a status lookup
 * filtered the same way when clicked. While polling is active, a nested background service calls
 * Update every five seconds. Update queries the data API, sets IsVisualAlert and rebuilds the
 * tooltip. Activation creates a new service and deactivation stops it. Because the static filter
 * is shared by the query and the opened document, the tooltip count matches what the lookup shows.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.Abnormal
{
	[AppBaseNs.Interfaces.Widget(FactoryId = FactoryIds.AbnormalStatusesWidget, DocumentType = typeof(IAbnormalStatusesWidget),
		FactoryName = "ТС с откл. от нормы", GroupId = 13, OrderIx = 7, Glyph = '\uE403')]
    [ViewType(typeof(AbnormalStatusesWidgetView))]
    [Export(typeof(IAbnormalStatusesWidget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class AbnormalStatusesWidgetViewModel : OpenDocumentButton, IAbnormalStatusesWidget
    {
        /// <summary>
        /// One filter per type, shared by all instances; if AddFlags returned something other than
        /// a TmStatusFilter, the as-cast would leave this null.
        /// </summary>
        private static readonly TmStatusFilter AbnormalFilter = TmStatusFilter.Create().AddFlags(new[] { TmFlags.Abnormal }) as TmStatusFilter;
        
		private readonly IShell _shell;
        private readonly IOikDataApi _api;

		/// <summary>
		/// Recreated on every activation; deactivation stops whichever service the last activation
		/// made.
		/// </summary>
		private UpdateService _updateService;

		/// <summary>
		/// Poll period in milliseconds: 5000, five seconds after each Update completes.
		/// </summary>
		private const int UpdateInterval = 5000;
		
	    private bool _isVisualAlert;
        public bool IsVisualAlert
        {
	        get => _isVisualAlert;
	        private set
	        {
		        // Skips the change notification when the value is unchanged, which is the usual
		        // case between polls.
		        if (_isVisualAlert == value) return;

		        _isVisualAlert = value;
		        OnPropertyChanged(nameof(IsVisualAlert));
	        }
        }


        public override PollingStartApproach PollingStartApproach => PollingStartApproach.AfterActivation;
		
		public override TileType TileType => TileType.Label;

		
		[ImportingConstructor]
        public AbnormalStatusesWidgetViewModel(IShell shell, IOikDataApi api)
        {
            _shell = shell;
			_api = api;

            // Directs the tile's command to the status lookup key that ExecuteCoreMain opens.
            OverrideCommandTargets(VarKeys.TmStatusLookup);

            Width = 40;
            Height = 40;
        }
        

        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
            // empty
        }
        
        protected override void OnPollingActivated(bool isFirst)
        {
            // A fresh service per activation; StartAsync's task is not awaited.
            _updateService = new UpdateService(this);
            _updateService.StartAsync();
        }

        protected override void OnPollingDeactivated(bool isLast)
        {
			_updateService.StopAsync();
		}


        protected override void ExecuteCoreMain(object parameter)
		{
			_shell.OpenDocumentInNewOrExistingTab(
                VarKeys.TmStatusLookup,
                null,
                new TmStatusLookupContext
				{
					Filter = AbnormalFilter
				});
		}


		private async Task Update()
        {
            var statuses = await _api.LookupStatuses(AbnormalFilter);

			// A single abnormal status is enough to raise the alert.
			if (statuses.Any())
			{
				IsVisualAlert = true;
				ToolTip = "Есть сигналы с несоответствием нормальному режиму: \n\n" + GetStatusesTooltip(statuses);
			}
			else
			{
				IsVisualAlert = false;
				ToolTip = "Все сигналы соответствуют нормальному режиму";
			}
        }

		private static string GetStatusesTooltip(IReadOnlyCollection<TmStatus> statuses)
		{
			// Above five entries only the first five names are shown, then "..." and the total;
			// twelve statuses give five lines, the ellipsis and "(всего 12)". Up to five, every
			// name is listed.
			if (statuses.Count > 5)
			{
				return string.Join("\n", statuses.Take(5).Select(an => "— " + an.Name)) + "\n...\n" + $"(всего {statuses.Count})";
			}

			return string.Join("\n", statuses.Select(an => "— " + an.Name));
		}


		/// <summary>
		/// Runs the polling loop for its owner and reaches the owner's private Update as a nested
		/// type.
		/// </summary>
		private class UpdateService : BackgroundService
		{
			private readonly AbnormalStatusesWidgetViewModel _owner;

			public UpdateService(AbnormalStatusesWidgetViewModel owner)
			{
				_owner = owner;
			}

			protected override async Task ExecuteAsync(CancellationToken stoppingToken)
			{
				// The first Update happens before any delay; StopAsync cancels the token, which
				// ends the pending delay and the loop.
				while (! stoppingToken.IsCancellationRequested)
				{
					await _owner.Update();
					await Task.Delay(UpdateInterval, stoppingToken);
				}
			}
		}
	}
}
