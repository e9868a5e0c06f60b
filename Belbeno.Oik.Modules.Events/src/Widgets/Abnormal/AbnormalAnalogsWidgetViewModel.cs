/*
 * Drives a small label tile that polls for analog measurements flagged Abnormal and opens a
 * filtered lookup document when clicked. While polling is active, a nested background service
 * calls Update every five seconds. Update queries the data API with the shared static filter, then
 * sets IsVisualAlert and rebuilds the tooltip. Activation creates a fresh service and deactivation
 * stops it, so the two hooks work as a pair. The same filter feeds both the periodic query and the
 * document opened on click, so the tile and the lookup report the same set.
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
	[AppBaseNs.Interfaces.Widget(FactoryId = FactoryIds.AbnormalAnalogsWidget, DocumentType = typeof(IAbnormalAnalogsWidget),
		FactoryName = "ТИ с откл. от нормы", GroupId = 13, OrderIx = 8, Glyph = '\uE403')]
    [ViewType(typeof(AbnormalAnalogsWidgetView))]
    [Export(typeof(IAbnormalAnalogsWidget))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class AbnormalAnalogsWidgetViewModel : OpenDocumentButton, IAbnormalAnalogsWidget
    {
		/// <summary>
		/// Built once and shared by every instance; the as-cast narrows the builder result back to
		/// TmAnalogFilter and would leave the field null if the result were another type.
		/// </summary>
		private static readonly TmAnalogFilter AbnormalFilter = TmAnalogFilter.Create().AddFlags(new[] { TmFlags.Abnormal }) as TmAnalogFilter;

		
		private readonly IShell _shell;
        private readonly IOikDataApi _api;

		/// <summary>
		/// Replaced on each activation; deactivation stops the service created by the most recent
		/// activation.
		/// </summary>
		private UpdateService _updateService;

		/// <summary>
		/// Milliseconds between polls, so five seconds, counted from the end of one Update to the
		/// start of the next.
		/// </summary>
		private const int UpdateInterval = 5000;
		
	    private bool _isVisualAlert;
        public bool IsVisualAlert
        {
	        get => _isVisualAlert;
	        private set
	        {
		        // Notifies only on a real change, so repeated polls with the same outcome don't
		        // re-notify the view.
		        if (_isVisualAlert == value) return;

		        _isVisualAlert = value;
		        OnPropertyChanged(nameof(IsVisualAlert));
	        }
        }


        public override PollingStartApproach PollingStartApproach => PollingStartApproach.AfterActivation;
		
		public override TileType TileType => TileType.Label;


		[ImportingConstructor]
        public AbnormalAnalogsWidgetViewModel(IShell shell, IOikDataApi api)
        {
            _shell = shell;
			_api = api;
			
            // Points the tile's command at the analog lookup key, the same key ExecuteCoreMain
            // opens.
            OverrideCommandTargets(VarKeys.TmAnalogLookup);

            Width = 40;
            Height = 40;
        }
        

        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
            // empty
        }
        
        protected override void OnPollingActivated(bool isFirst)
        {
            // Each activation gets a new service bound to this view model; the task from
            // StartAsync is not awaited here.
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
                VarKeys.TmAnalogLookup,
                null,
				new TmAnalogLookupContext
                {
					Filter = AbnormalFilter
				});
		}


		private async Task Update()
        {
            var analogs = await _api.LookupAnalogs(AbnormalFilter);

			// Any returned analog, even a single one, switches the tile into alert.
			if (analogs.Any())
			{
				IsVisualAlert = true;
				ToolTip = "Есть измерения с несоответствием нормальному режиму: \n\n" + GetAnalogsTooltip(analogs);
			}
			else
			{
				IsVisualAlert = false;
				ToolTip = "Все измерения соответствуют нормальному режиму";
			}
        }

		private static string GetAnalogsTooltip(IReadOnlyCollection<TmAnalog> analogs)
		{
			// More than five are cut to the first five names plus an ellipsis line and the total;
			// eight analogs give five "— name" lines, "...", then "(всего 8)". Five or fewer are
			// all listed.
			if (analogs.Count > 5)
			{
				return string.Join("\n", analogs.Take(5).Select(an => "— " + an.Name)) + "\n...\n" + $"(всего {analogs.Count})";
			}

			return string.Join("\n", analogs.Select(an => "— " + an.Name));
		}


		/// <summary>
		/// Hosts the polling loop; as a nested type it can call the owner's private Update.
		/// </summary>
		private class UpdateService : BackgroundService
		{
			private readonly AbnormalAnalogsWidgetViewModel _owner;

			public UpdateService(AbnormalAnalogsWidgetViewModel owner)
			{
				_owner = owner;
			}

			protected override async Task ExecuteAsync(CancellationToken stoppingToken)
			{
				// Update runs before the first delay, so the tile refreshes as soon as polling
				// starts; cancellation from StopAsync ends both the delay and the loop.
				while (! stoppingToken.IsCancellationRequested)
				{
					await _owner.Update();
					await Task.Delay(UpdateInterval, stoppingToken);
				}
			}
		}

	}
}
