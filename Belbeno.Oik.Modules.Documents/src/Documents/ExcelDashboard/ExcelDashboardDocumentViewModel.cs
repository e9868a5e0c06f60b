/*
 * Builds the dashboard view model from its imported services, settings and side panels. The
 * constructor reads application settings into ExcelSettings and takes the main polling interval
 * and the script-log permission from user settings. It starts with an empty workbook, so
 * ActiveBook holds a book before any document loads. The catalog panel is registered here, and the
 * script editor or script log panel is added during load depending on edit mode.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;
using SerilogTimings.Extensions;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.Utilities;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard;

public sealed partial class ExcelDashboardDocumentViewModel : Document, IExcelDashboardDocument
{
	private const DocumentType DocType = DocumentType.ExcelDashboard;

	/// <summary>
	/// MEF calls this constructor with the imported services.
	/// </summary>
	[ImportingConstructor]
	public ExcelDashboardDocumentViewModel(IOikDataApi api, IInfrastructure infr, IShell shell, IServerService serverService, IUserService userService)
	{
		_api = api;
		_infr = infr;
		_shell = shell;
		_serverService = serverService;
		_userService = userService;

		DisplayName = "Сводная панель Excel";

		UpdateContentCommand = new RelayCommand(_ => UpdateContent());

		RegisterSideScreen();

		ExcelSettings = _infr.DataContext.GetAppSettings().MapToExcelSettings();
		UserSettingsDto userSettings = _infr.DataContext.GetUserSettings();
		// The frequency setting becomes the interval in milliseconds passed to Task.Delay; a
		// document can later override it.
		MainUpdateInterval = userSettings.ExcelDashboardTelemetryUpdateFrequency.GetInterval();
		_isScriptLogAllowed = userSettings.IsCalcScriptLogAllowed;
		ActiveBook = ExcelScene.CreateEmptyWorkbook();
	}

	private MainUpdateService _mainUpdateService;
	private SeriesUpdateService _seriesUpdateService;
	private ScriptTickService _scriptTickService;

	private readonly IInfrastructure _infr;
	private readonly IOikDataApi _api;
	private readonly IShell _shell;
	private readonly IServerService _serverService;
	private readonly IUserService _userService;

	private ExcelScene? _scene;
	private IExcelDashboardView? _view;

	/// <summary>
	/// Names of the server-side named sets. An empty name means no set exists, and
	/// DeleteTelemetrySets relies on that.
	/// </summary>
	private string _tmStatusesNamedSet = string.Empty;
	private string _tmAnalogsNamedSet = string.Empty;

	#region БОКОВЫЕ ПАНЕЛИ
	private SideScreenItem? _catalogScreen;
	private SideScreenItem? _scriptEditorScreen;
	private IExcelDashboardScriptEditorDocument? _scriptEditorDocument;
	private SideScreenItem? _scriptLogScreen;
	private IExcelDashboardScriptLogDocument? _scriptLogDocument;

	public SideScreen SideScreen
	{
		get => _SideScreen;
		private set
		{
			if (Equals(_SideScreen, value)) return;
			_SideScreen = value;
			OnPropertyChanged();
		}
	}
	private SideScreen _SideScreen = null!;

	/// <summary>
	/// Creates the side-screen host with this view model as parent and adds the catalog panel.
	/// </summary>
	private void RegisterSideScreen()
	{
		SideScreen = new SideScreen { Parent = this };
		_catalogScreen = SideScreen.AddItem(VarKeys.DocumentsSideCatalog);
	}

	private void InitializeSideScreens()
	{
		InitializeCatalogDocument();
		InitializeScriptEditorDocument();
		InitializeScriptLogDocument();
	}

	private void InitializeCatalogDocument()
	{
		_catalogScreen = SideScreen.AddItem(VarKeys.DocumentsSideCatalog);
	}

	/// <summary>
	/// The editor panel exists only in edit mode and the log panel only in view mode. Each panel's
	/// document receives this view model as its owner.
	/// </summary>
	private void InitializeScriptEditorDocument()
	{
		if (!IsEditMode)
			return;

		_scriptEditorScreen = SideScreen.AddItem(VarKeys.ExcelDashboardScriptEditor);
		_scriptEditorDocument = _scriptEditorScreen?.GetDocument() as IExcelDashboardScriptEditorDocument;
		_scriptEditorDocument?.SetOwner(this);
	}

	private void InitializeScriptLogDocument()
	{
		if (IsEditMode)
			return;

		_scriptLogScreen = SideScreen.AddItem(VarKeys.ExcelDashboardScriptLog);
		_scriptLogDocument = _scriptLogScreen?.GetDocument() as IExcelDashboardScriptLogDocument;
		_scriptLogDocument?.SetOwner(this);
	}

	public void ToggleCatalog()
	{
		SideScreen.TogglePanel(_catalogScreen);
	}

	/// <summary>
	/// Does nothing unless IsScriptEditorAvailable was set during load, which happens only in edit
	/// mode.
	/// </summary>
	public void ToggleScriptEditor()
	{
		if (!IsScriptEditorAvailable)
			return;

		SideScreen.TogglePanel(_scriptEditorScreen);
	}

	/// <summary>
	/// Does nothing unless IsScriptLogViewerAvailable was set during load, which happens only for a
	/// running script when user settings allow the log.
	/// </summary>
	public void ToggleScriptLogViewer()
	{
		if (!IsScriptLogViewerAvailable)
			return;

		SideScreen.TogglePanel(_scriptLogScreen);
	}
	#endregion
}
