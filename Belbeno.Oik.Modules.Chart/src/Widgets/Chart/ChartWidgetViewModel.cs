/*
 * Plots recent values of one analog telemetry tag on a dashboard tile. CanChangeDocIdAsync accepts
 * only analog tags, loads the tag's properties and builds the chart parameters. Each polling
 * activation starts a background loop that calls Update every two seconds, and deactivation stops
 * that loop. Update picks a data source from Config.Mode, replaces Points in a single batch and
 * rewrites the tooltip. Config is read at initialization and again whenever the configuration
 * provider replaces it, and a replacement also triggers an immediate refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.Ui.Widgets;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Chart.Widgets.Chart
{
	[Widget(FactoryId = 450U, DocumentType = typeof(IChartWidget), FactoryName = "График", GroupId = 12U, OrderIx = 1, Glyph = '\uE501')]
	[ViewType(typeof(ChartWidgetView))]
	[Export(typeof(IChartWidget))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class ChartWidgetViewModel : OpenDocumentButton, IChartWidget
	{
		private const string TooltipTimeFormat = "HH:mm:ss";
		private readonly IOikDataApi _api;
		private UpdateService? _updateService;
		private AppBaseNs.DataPresentation.ChartParameters _parameters;
		private TmAnalog _tmAnalog;
		/// <summary>
		/// Milliseconds passed to Task.Delay after each refresh, so the gap is counted from the end
		/// of one refresh to the start of the next.
		/// </summary>
		private const int UpdateInterval = 2000;
		private AppBaseNs.DataPresentation.ChartWidgetSettings _config;
		/// <summary>
		/// False when the selected mode needs a server feature the server lacks; Update uses it to
		/// choose the tooltip text.
		/// </summary>
		private bool _isThisModeEnabled;

		public override DocIdUsageFlags DocIdUsageFlags => DocIdUsageFlags.WidgetAllowedDocIdChange;
		
		public override KeyInputMethod DocIdInputMethod => KeyInputMethod.KeyWithQuickEdit;

		public override PollingStartApproach PollingStartApproach => PollingStartApproach.StartWhileAtLeastOneViewIsVisible;
		
		public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Quadruple;

		/// <summary>
		/// The view binds this collection to the chart series, and each Update replaces its whole
		/// contents.
		/// </summary>
		public Caliburn.Micro.IObservableCollection<AppBaseNs.DataPresentation.ChartPoint> Points { get; }
		
		public AppBaseNs.DataPresentation.ChartParameters? Parameters
		{
			get => _parameters;
			private set
			{
				if (Equals(_parameters, value)) return;
				_parameters = value;
				OnPropertyChanged(VmProps.Parameters);
			}
		}

		public TmAnalog TmAnalog
		{
			get => _tmAnalog;
			private set
			{
				if (_tmAnalog == value) return;
				_tmAnalog = value;
				OnPropertyChanged(VmProps.TmAnalog);
			}
		}

		public AppBaseNs.DataPresentation.ChartWidgetSettings Config
		{
			get => _config;
			set
			{
				if (Equals(_config, value)) return;
				_config = value;
				OnPropertyChanged(VmProps.Config);
			}
		}

		public bool AreMicroSeriesEnabled { get; }
		public bool IsImpulseArchiveEnabled { get; }

		public bool IsThisModeEnabled
		{
			get => _isThisModeEnabled;
			private set
			{
				if (_isThisModeEnabled == value) return;
				_isThisModeEnabled = value;
				OnPropertyChanged(VmProps.IsThisModeEnabled);
			}
		}

		[ImportingConstructor]
		public ChartWidgetViewModel(IOikDataApi api, IInfrastructure infr)
		{
			_api = api;
			Points = new Caliburn.Micro.BindableCollection<AppBaseNs.DataPresentation.ChartPoint>();
			OverrideCommandTargets(VarKeys.SimpleGraph, null);
			Width = 80;
			Height = 80;
			ColSpan = 2;
			RowSpan = 2;
			// A replaced configuration is applied and refreshed at once rather than on the next
			// tick; the task returned by Update is not awaited here.
			AddConfigurationProvider<AppBaseNs.DataPresentation.ChartWidgetSettings>(DataObjectEditMethod.PropertyNameWrappers)
				.SetOnReplaceInstance((p, config, _) =>
				{
					Config = config;
					Update();
				});
			// These flags have no setters, so the server features are read only once, when the
			// widget is constructed.
			AreMicroSeriesEnabled = infr.TmServerFeatures.AreMicroSeriesEnabled;
			IsImpulseArchiveEnabled = infr.TmServerFeatures.IsImpulseArchiveEnabled;
		}
		
		protected override void OnInitialize()
		{
			Config = TryGetConfiguration<AppBaseNs.DataPresentation.ChartWidgetSettings>();
		}
		
		protected override void OnPollingActivated(bool isFirst)
		{
			// A fresh service is created on every activation, so each visible period runs its own
			// loop, and the next deactivation stops that loop.
			_updateService = new UpdateService(this);
			_updateService.StartAsync();
		}
		
		protected override void OnPollingDeactivated(bool isLast)
		{
			// The null-forgiving operator assumes OnPollingActivated ran earlier and set the
			// service.
			_updateService!.StopAsync();
		}

		protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
		{
			// Null keys, keys that are not TMA addresses and addresses of any type other than A
			// are rejected, which leaves TmAnalog, Parameters and TargetDocId unchanged.
			if (VarKey.IsNull(newId) || !newId.TryAsTma(out var tag) || tag.Type != TmaType.A)
			{
				return false;
			}

			TmAnalog = new TmAnalog(tag.Ch, tag.Rtu, tag.Point);
			// The properties must be loaded before ChartParameters.Create reads TechParameters
			// from the tag.
			await _api.UpdateTagPropertiesAndClassData(TmAnalog);
			Parameters = AppBaseNs.DataPresentation.ChartParameters.Create(TmAnalog.TechParameters);
			TargetDocId = newId;
			return true;
		}

		private class UpdateService : BackgroundService
		{
			private readonly ChartWidgetViewModel _owner;
			
			public UpdateService(ChartWidgetViewModel owner)
			{
				_owner = owner;
			}

			protected override async Task ExecuteAsync(CancellationToken stoppingToken)
			{
				while (!stoppingToken.IsCancellationRequested)
				{
					try
					{
						await _owner.Update();
					}
					catch (Exception)
					{
						// A failed refresh is skipped; the next tick tries again.
					}
					// Cancellation during this delay throws outside the try block, and that ends
					// the loop.
					await Task.Delay(UpdateInterval, stoppingToken);
				}
			}
		}

		private async Task Update()
		{
			var points = new List<ITmAnalogRetro>();
			// Every branch either fills points or leaves the list empty, and a null result from
			// the API also becomes an empty list.
			switch (Config.Mode)
			{
				case AppBaseNs.DataPresentation.ChartWidgetSettingsMode.Impulse:
				{
					if (IsImpulseArchiveEnabled)
					{
						IsThisModeEnabled = true;
						// The window covers the last Config.Minutes minutes; for example, 30
						// minutes at 14:45:20 requests 14:15:20 to 14:45:20.
						points.AddRange(await _api.GetImpulseArchiveInstant(TmAnalog,
								new TmAnalogRetroFilter(
									timeStart: DateTime.Now.AddMinutes(-Config.Minutes),
									timeEnd: DateTime.Now)) ??
							Array.Empty<ITmAnalogRetro>());
					}
					else
					{
						IsThisModeEnabled = false;
					}

					break;
				}
				case AppBaseNs.DataPresentation.ChartWidgetSettingsMode.ImpulseAverage:
					if (IsImpulseArchiveEnabled)
					{
						IsThisModeEnabled = true;
						points.AddRange(await _api.GetImpulseArchiveAverage(TmAnalog,
								new TmAnalogRetroFilter(
									timeStart: DateTime.Now.AddMinutes(-Config.Minutes),
									timeEnd: DateTime.Now)) ??
							Array.Empty<ITmAnalogRetro>());
					}
					else
					{
						IsThisModeEnabled = false;
					}

					break;
				case AppBaseNs.DataPresentation.ChartWidgetSettingsMode.MicroSeries:
					if (AreMicroSeriesEnabled)
					{
						IsThisModeEnabled = true;
						var series = await _api.GetAnalogsMicroSeries(new[] { TmAnalog });
						// Only one tag is requested, so only the first series is used, and it is
						// reversed before use. The tooltip takes the first point as the start time
						// and the last point as the end time.
						points.AddRange(series?.FirstOrDefault()?.Reverse() ?? Array.Empty<ITmAnalogRetro>());
					}
					else
					{
						IsThisModeEnabled = false;
					}

					break;
				// Any other mode reads the regular retro archive, and its start time is passed
				// through StripSeconds.
				default:
					IsThisModeEnabled = true;
					points.AddRange(await _api.GetAnalogRetro(TmAnalog,
						new TmAnalogRetroFilter(
							timeStart: DateTime.Now.AddMinutes(-Config.Minutes).StripSeconds(),
							timeEnd: DateTime.Now),
						0
					) ?? Array.Empty<ITmAnalogRetro>());
					break;
			}

			// Notifications are off while the collection is cleared and refilled, so the chart
			// receives one Refresh instead of an event for every point.
			Points.IsNotifying = false;
			Points.Clear();
			Points.AddRange(AppBaseNs.DataPresentation.ChartPointUtil.CreateFromITmAnalogRetro(points));
			Points.IsNotifying = true;
			Points.Refresh();
			// With no points, the tooltip shows only the name and unit, plus a note when the
			// server does not support the mode.
			if (points.Count == 0)
			{
				if (!IsThisModeEnabled)
				{
					var modeName = Config.Mode == AppBaseNs.DataPresentation.ChartWidgetSettingsMode.MicroSeries
						? "микросерии не поддерживаются сервером"
						: "импульс-архив не поддерживается сервером";
					ToolTip = $"{TmAnalog.Name}, {TmAnalog.Unit} ({modeName})";
				}
				else
				{
					ToolTip = TmAnalog.Name + ", " + TmAnalog.Unit;
				}

				return;
			}

			// The second line gives the time span of the data, with both ends formatted as
			// HH:mm:ss.
			ToolTip = TmAnalog.Name + ", " + TmAnalog.Unit + Environment.NewLine +
			          "От " + points.First().Time.ToString(TooltipTimeFormat) + " до " + points.Last().Time.ToString(TooltipTimeFormat);
		}
	}
}
