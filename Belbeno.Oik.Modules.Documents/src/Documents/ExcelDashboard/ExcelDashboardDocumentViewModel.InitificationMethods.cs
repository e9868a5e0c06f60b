/*
 * Loads a dashboard document and runs its background polling. CanChangeDocIdAsync wraps
 * HandleCanChangeDocIdAsync with busy state and turns any failure into LoadErrorMessage. The
 * handler builds a new scene, fills it, and only then publishes it to _scene and ActiveBook. The
 * base-class polling hooks start and stop three BackgroundService loops that call back into the
 * owner, and server reconnect handlers resynchronize data. In edit mode the book is loaded without
 * live data and no polling starts.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Tm.Services;
using SerilogTimings.Extensions;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard;

partial class ExcelDashboardDocumentViewModel
{
	/// <summary>
	/// Returns true on success and false on any exception, whose message is placed in
	/// LoadErrorMessage. The busy flag is cleared on both paths.
	/// </summary>
	protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
	{
		IsBusy = true;
		BusyContent = "Загружается документ…";
		LoadErrorMessage = null;

		try
		{
			await HandleCanChangeDocIdAsync(newId, documentContext);

			IsBusy = false;
			return true;
		}
		catch (Exception ex)
		{
			IsBusy = false;
			LoadErrorMessage = $"Ошибка:{Environment.NewLine}{ex.Message}";
			return false;
		}
	}

	private async Task HandleCanChangeDocIdAsync(VarKey newId, object? documentContext)
	{
		const DocumentType DocType = DocumentType.ExcelDashboard;

		// Only UUID keys are accepted; any other key fails the load with an exception.
		if (newId is not { Type: VarKeyType.Uuid }) throw new Exception("Некорректный идентификатор документа");
		DocumentId = newId.GuidValue;

		var dto = await DocumentHelper.Create(DocType).GetDto<DocumentExcelDashboardDto>(DocumentId);

		// Edit mode comes from the serialized context. Any other context, including null, means
		// view mode.
		if (documentContext is ExcelDashboardContext context)
			IsEditMode = context.IsEditMode;
		else
			IsEditMode = false;

		// Must come after IsEditMode is set, because the edit-mode flag decides between the script
		// editor panel and the script log panel.
		InitializeSideScreens();

		ExcelScene scene;
		// A workbook error is logged with the original exception and rethrown with its message,
		// which CanChangeDocIdAsync then shows.
		try
		{
			scene = new ExcelScene(Logger);
			await scene.CreateWorkBook(dto.Content);
		}
		catch (Exception ex)
		{
			Logger.Error(ex, "Ошибка загрузки сводной панели Excel");
			throw new Exception("Ошибка загрузки сводной панели Excel:" + ex.Message);
		}

		scene.IsEditMode = IsEditMode;
		scene.ExcelSettings = ExcelSettings;
		scene.InitNamedData();

		// The script engine is set up before the first InvokeScriptUpdate further down.
		await InitializeCalcScript(scene);

		BusyContent = "Загружается номенклатура данных…";

		await UpdateTelemetryInfo(scene);

		// Live data is loaded only in view mode. Named sets must exist before UpdateTelemetry
		// reads them, and the series and the first script update come after the first values.
		if (!IsEditMode)
		{
			BusyContent = "Загружаются текущие данные…";

			await CreateTelemetrySets(scene);
			await UpdateTelemetry(scene);
			await UpdateSeries(scene);

			scene.InvokeScriptUpdate();
			scene.SubscribeToTmEvents();
		}

		// A positive interval set by the document overrides the main interval from user settings
		// or the default 1000 ms tick. Zero or a negative value keeps the current one.
		if (scene.OverridenUpdateInterval > 0)
			MainUpdateInterval = scene.OverridenUpdateInterval;

		if (scene.OverridenTickInterval > 0)
			ScriptTickInterval = scene.OverridenTickInterval;

		// The scene is published to the rest of the view model only here, after it has been fully
		// prepared.
		_scene = scene;
		ActiveBook = _scene.WorkBook;

		// Must follow the ActiveBook assignment, because ProtectSheets works on ActiveBook.
		if (!IsEditMode) ProtectSheets();

		// When the document has no name, the name of the first sheet is used.
		DocumentName = dto.Name ?? ActiveBook.Worksheets[0].Name;
		DisplayName = DocumentName;
		if (IsEditMode) DisplayName += " — редактирование";

		await Execute.OnUIThreadAsync(async () =>
		{
			InvalidateTelemetryInfo();
			InvalidateTelemetry();
		});

		await WaitViewLoadedAsync();
	}

	/// <summary>
	/// Runs MainUpdate, logs and swallows any error so the loop keeps running, then waits.
	/// MainUpdateInterval is read again on every cycle, so a new interval applies to the next wait.
	/// Cancellation ends the wait by making Task.Delay throw.
	/// </summary>
	private class MainUpdateService : BackgroundService
	{
		private readonly ExcelDashboardDocumentViewModel _owner;

		public MainUpdateService(ExcelDashboardDocumentViewModel owner)
		{
			_owner = owner;
		}

		protected override async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			while (!stoppingToken.IsCancellationRequested)
			{
				try
				{
					await _owner.MainUpdate();
				}
				catch (Exception ex)
				{
					_owner.Logger.Error(ex, $"Ошибка основного циклического опроса Excel");
				}

				await Task.Delay(_owner.MainUpdateInterval, stoppingToken);
			}
		}
	}

	/// <summary>
	/// Fixed period of 5000 ms between series refreshes; the document cannot override it.
	/// </summary>
	private const int SeriesUpdateInterval = 5_000;

	private class SeriesUpdateService : BackgroundService
	{
		private readonly ExcelDashboardDocumentViewModel _owner;

		public SeriesUpdateService(ExcelDashboardDocumentViewModel owner)
		{
			_owner = owner;
		}

		protected override async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			while (!stoppingToken.IsCancellationRequested)
			{
				try
				{
					await _owner.UpdateSeries();
				}
				catch (Exception ex)
				{
					_owner.Logger.Error(ex, $"Ошибка циклического опроса серий Excel");
				}

				await Task.Delay(SeriesUpdateInterval, stoppingToken);
			}
		}
	}

	/// <summary>
	/// Same loop shape as MainUpdateService, but it calls ScriptTick and waits ScriptTickInterval.
	/// </summary>
	private class ScriptTickService : BackgroundService
	{
		private readonly ExcelDashboardDocumentViewModel _owner;

		public ScriptTickService(ExcelDashboardDocumentViewModel owner)
		{
			_owner = owner;
		}

		protected override async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			while (!stoppingToken.IsCancellationRequested)
			{
				try
				{
					_owner.ScriptTick();
				}
				catch (Exception ex)
				{
					_owner.Logger.Error(ex, $"Ошибка цикла tick Excel");
				}

				await Task.Delay(_owner.ScriptTickInterval, stoppingToken);
			}
		}
	}

	/// <summary>
	/// Starts the main and series loops, and the tick loop only when the scene enables script
	/// ticks. The reconnect data handler is added on every activation. The named-set handler is
	/// added only on the first activation and removed only on the last, matching the lifetime of
	/// the sets.
	/// </summary>
	protected override void OnPollingActivated(bool isFirst)
	{
		if (IsEditMode)
			return;

		_mainUpdateService = new MainUpdateService(this);
		_ = _mainUpdateService.StartAsync();

		_seriesUpdateService = new SeriesUpdateService(this);
		_ = _seriesUpdateService.StartAsync();

		if (_scene?.IsScriptTickEnabled ?? false)
		{
			_scriptTickService = new ScriptTickService(this);
			_ = _scriptTickService.StartAsync();
		}

		_serverService.IsConnectedChanged.AddHandler(UpdateDataOnServerReconnect);
		if (isFirst)
			_serverService.IsConnectedChanged.AddHandler(CreateTelemetrySetsOnServerReconnect);
	}

	/// <summary>
	/// The tick loop is stopped under the same IsScriptTickEnabled check that started it. On the
	/// last deactivation the scene stops listening to telemetry events, and the named sets are
	/// deleted without being awaited.
	/// </summary>
	protected override void OnPollingDeactivated(bool isLast)
	{
		if (IsEditMode)
			return;

		if (isLast)
			_scene?.UnsubscribeFromTmEvents();

		_mainUpdateService!.StopAsync();
		_seriesUpdateService!.StopAsync();

		if (_scene?.IsScriptTickEnabled ?? false)
			_scriptTickService!.StopAsync();

		if (isLast)
		{
			_ = DeleteTelemetrySets();
			_serverService.IsConnectedChanged.RemoveHandler(CreateTelemetrySetsOnServerReconnect);
		}
		_serverService.IsConnectedChanged.RemoveHandler(UpdateDataOnServerReconnect);
	}

	/// <summary>
	/// After a reconnect, named sets are created again for the current scene under freshly
	/// generated names.
	/// </summary>
	private async void CreateTelemetrySetsOnServerReconnect(bool isServerConnected)
	{
		if (isServerConnected)
			await CreateTelemetrySets(_scene!);
	}

	/// <summary>
	/// After a reconnect, a main update and a series refresh run at once instead of waiting for the
	/// next cycle.
	/// </summary>
	private async void UpdateDataOnServerReconnect(bool isServerConnected)
	{
		if (isServerConnected)
		{
			await MainUpdate();
			await UpdateSeries();
		}
	}

	/// <summary>
	/// A view of another type is ignored. Otherwise the view receives the model together with the
	/// user's theme and the visible column and row counts.
	/// </summary>
	protected override void OnViewLoaded(object view)
	{
		base.OnViewLoaded(view);
		_view = view as IExcelDashboardView;

		if (_view is null)
			return;

		_view.OnModelLoaded(this);

		UserSettingsDto settings = _infr.DataContext.GetUserSettings();
		_view.SetTheme(settings.ThemeId);
		_view.SetVisibleSize(settings.ExcelVisibleColumnsCount, settings.ExcelVisibleRowsCount);
	}

	/// <summary>
	/// Only the edit-mode flag is serialized, and HandleCanChangeDocIdAsync reads it back when the
	/// document is reopened.
	/// </summary>
	protected override object CreateSerializationDocumentContext()
	{
		return new ExcelDashboardContext { IsEditMode = IsEditMode };
	}
}
