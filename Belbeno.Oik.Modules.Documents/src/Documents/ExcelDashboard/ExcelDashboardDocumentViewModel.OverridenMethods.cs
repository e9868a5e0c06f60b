/*
 * Declares the dashboard view model with its polling settings and implements context menus,
 * edit-mode cell binding, saving and the script log. Cell bindings are workbook names. A name such
 * as TC1.2.3 or TT1.2.3, optionally followed by .name or .unit, refers to a cell and binds it to a
 * status or an analog. A name whose comment is a document GUID turns the cell into a link. Lookups
 * from a cell go through GetInfoNameFromCell, which builds an ='Sheet'!A1 reference and compares
 * it against every name in the book.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using ContextMenuNs = AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.Utilities;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard;

[RegularDocument(FactoryId = FactoryIds.ExcelDashboard, FactoryName = "Сводные панели Excel", IconKey = "|TabExcelDashboard", DocumentType = typeof(IExcelDashboardDocument))]
[Export(typeof(IExcelDashboardDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed partial class ExcelDashboardDocumentViewModel : Document, IExcelDashboardDocument
{
	#region overriden
	/// <summary>
	/// Polling starts when the document is activated, which leads to OnPollingActivated.
	/// </summary>
	public override PollingStartApproach PollingStartApproach => PollingStartApproach.OnDocumentActivation;
	public override Type SerializableContextType => typeof(ExcelDashboardContext);

	public Guid DocumentId
	{
		get => _DocumentId;
		private set
		{
			if (Guid.Equals(_DocumentId, value)) return;
			_DocumentId = value;
			OnPropertyChanged();
		}
	}
	private Guid _DocumentId;

	public string? DocumentName
	{
		get => _DocumentName;
		private set
		{
			if (string.Equals(_DocumentName, value, StringComparison.Ordinal)) return;
			_DocumentName = value;
			OnPropertyChanged();
		}
	}
	private string? _DocumentName;

	/// <summary>
	/// Milliseconds between main update cycles. The value comes from user settings and can be
	/// overridden by the document; the loop reads it again before each wait.
	/// </summary>
	public int MainUpdateInterval
	{
		get => _MainUpdateInterval;
		set
		{
			if (Equals(_MainUpdateInterval, value)) return;
			_MainUpdateInterval = value;
			OnPropertyChanged();
		}
	}
	private int _MainUpdateInterval;

	/// <summary>
	/// Milliseconds between script ticks, defaulting to 1000 unless the document overrides it.
	/// </summary>
	public int ScriptTickInterval
	{
		get => _ScriptTickInterval;
		set
		{
			if (Equals(_ScriptTickInterval, value)) return;
			_ScriptTickInterval = value;
			OnPropertyChanged();
		}
	}
	private int _ScriptTickInterval = 1_000;

	public IObservableCollection<ContextMenuNs.ItemBase> ContextMenu { get; } = new BindableCollection<ContextMenuNs.ItemBase>();
	/// <summary>
	/// The menu is cleared first, so a refused request leaves it empty. The return value says
	/// whether there is anything to show.
	/// </summary>
	public bool TryOpenContextMenu()
	{
		ContextMenu.Clear();

		if (IsOverview)
			return false;

		if (!TryGetSelectedCell(out var cell))
			return false;

		if (IsEditMode)
			return TryOpenContextMenuInEditMode(cell);

		return TryOpenContextMenuInRegularMode(cell);
	}

	/// <summary>
	/// Address items appear when the cell's name starts with TC and parses, after a "#" prefix, as
	/// a status address, or starts with TT and parses as an analog address. A GUID comment adds
	/// four ways to open the linked document, separated from the address items when both are
	/// present.
	/// </summary>
	private bool TryOpenContextMenuInRegularMode(CellIndex selectedCell)
	{
		var (name, docIdString, _) = GetInfoNameFromCell(selectedCell);

		if (name.StartsWith("TC") && TmAddr.TryParse($"#{name}", out TmAddr tmStatusAddr, TmType.TmStatus))
		{
			AddContextMenuItem("Архив событий", new RelayCommand(_ => OpenEventsArchive(tmStatusAddr)), glyph: 'x');
			AddContextMenuItem("График", new RelayCommand(_ => OpenChart(tmStatusAddr)), glyph: 'P');
			AddContextMenuItem("Отчет", new RelayCommand(_ => OpenReport(tmStatusAddr)), glyph: 's');
			AddContextMenuSeparator();
			AddContextMenuItem("Копировать ТМ-адрес в буфер обмена", new RelayCommand(_ => CopyTmAddrToClipboard(tmStatusAddr)), glyph: 'Q');
			AddContextMenuItem("Добавить адрес в быстрый список", new RelayCommand(_ => AddToQuickList(tmStatusAddr)), glyph: 'р');
		}

		if (name.StartsWith("TT") && TmAddr.TryParse($"#{name}", out TmAddr tmAnalogAddr, TmType.TmAnalog))
		{
			AddContextMenuItem("Архив событий", new RelayCommand(_ => OpenEventsArchive(tmAnalogAddr)), glyph: 'x');
			AddContextMenuItem("График", new RelayCommand(_ => OpenChart(tmAnalogAddr)), glyph: 'P');
			AddContextMenuItem("Отчет", new RelayCommand(_ => OpenReport(tmAnalogAddr)), glyph: 's');
			AddContextMenuSeparator();
			AddContextMenuItem("Копировать ТМ-адрес в буфер обмена", new RelayCommand(_ => CopyTmAddrToClipboard(tmAnalogAddr)), glyph: 'Q');
			AddContextMenuItem("Добавить адрес в быстрый список", new RelayCommand(_ => AddToQuickList(tmAnalogAddr)), glyph: 'р');
		}

		if (!string.IsNullOrEmpty(docIdString) && Guid.TryParse(docIdString, out Guid docId))
		{
			if (ContextMenu.Count > 0)
				AddContextMenuSeparator();

			AddContextMenuItem("Открыть в текущей вкладке", new RelayCommand(_ => OpenDocumentInThisTab(docId)));
			AddContextMenuItem("Открыть в новой вкладке", new RelayCommand(_ => OpenDocumentInNewTab(docId)));
			AddContextMenuItem("Открыть в уникальной вкладке", new RelayCommand(_ => OpenWithGlobalDocId(docId)));
			AddContextMenuItem("Открыть во всплывающем окне", new RelayCommand(_ => OpenDocumentInOverview(docId)));
		}

		return ContextMenu.Count > 0;
	}

	/// <summary>
	/// Driven by the clipboard text. A GUID offers a document link. Otherwise the text is split on
	/// commas and every piece that parses as an address is kept. For example, "a,b" with two valid
	/// addresses gives the plural captions and binds two consecutive cells downward.
	/// </summary>
	private bool TryOpenContextMenuInEditMode(CellIndex selectedCell)
	{
		string clipboard = Clipboard.GetText();

		if (Guid.TryParse(clipboard, out Guid docId))
		{
			AddContextMenuItem("Привязать переход на документ", new RelayCommand(_ => AddDocumentBinding(selectedCell, docId)));
			return true;
		}

		List<TmAddr> tmAddrList = new();
		foreach (string tm in clipboard.Split(','))
		{
			if (TmAddr.TryParse(tm, out TmAddr tmAddr))
				tmAddrList.Add(tmAddr);
		}

		if (tmAddrList.Count > 0)
		{
			AddContextMenuItem(tmAddrList.Count > 1 ? "Привязать значения параметров" : "Привязать значение параметра", new RelayCommand(_ => AddTmBindings(selectedCell, tmAddrList, ExcelBindingType.Value)), glyph: 'c');
			AddContextMenuSeparator();
			AddContextMenuItem(tmAddrList.Count > 1 ? "Привязать имена параметров" : "Привязать имя параметра", new RelayCommand(_ => AddTmBindings(selectedCell, tmAddrList, ExcelBindingType.Name)));
			AddContextMenuItem(tmAddrList.Count > 1 ? "Привязать единицы измерения параметров" : "Привязать единицу измерения параметра", new RelayCommand(_ => AddTmBindings(selectedCell, tmAddrList, ExcelBindingType.Unit)));
		}

		return ContextMenu.Count > 0;
	}

	private void AddContextMenuItem(string name, ICommand command, char glyph = default)
		=> ContextMenu.Add(new ContextMenuNs.CommandItem { DisplayName = name, Command = command, BelbenoGlyph = glyph });
	private void AddContextMenuSeparator()
		=> ContextMenu.Add(new ContextMenuNs.SeparatorItem());

	#endregion

	#region РЕДАКТИРОВАНИЕ ДОКУМЕНТА В EXCEL
	public bool IsEditMode
	{
		get => _IsEditMode;
		set
		{
			if (Equals(_IsEditMode, value)) return;
			_IsEditMode = value;
			OnPropertyChanged();
		}
	}
	private bool _IsEditMode;

	private ICommand UpdateContentCommand { get; }

	/// <summary>
	/// Checks that the document may be edited, then reopens it in this tab with an edit-mode
	/// context. A failed check only shows a toast.
	/// </summary>
	public async void EnterEditMode()
	{
		try
		{
			await DocumentHelper.Create(DocumentType.ExcelDashboard).ValidateAndThrow(DocumentId, DocumentValidationAction.Edit);
			_shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), VarKeys.ExcelDashboard, new VarKey(DocumentId), new ExcelDashboardContext { IsEditMode = true });
		}
		catch (Exception ex)
		{
			ShowToastError(ex.Message);
		}
	}

	/// <summary>
	/// Reopens the same document in this tab with a view-mode context.
	/// </summary>
	public async void ExitEditMode()
	{
		_shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), VarKeys.ExcelDashboard, new VarKey(DocumentId), new ExcelDashboardContext { IsEditMode = false });
	}

	/// <summary>
	/// Stores the GUID as the comment of the cell's name. An existing name is removed and added
	/// again with the same reference, so only its comment changes. An unnamed cell gets a name
	/// built from its reference with !, ', =, - and spaces removed, for example ='Sheet 1'!B3
	/// becomes Sheet1B3.
	/// </summary>
	private void AddDocumentBinding(CellIndex selectedCell, Guid docId)
	{
		(string cellName, _, string referTo) = GetInfoNameFromCell(selectedCell);

		if (!string.IsNullOrEmpty(cellName))
		{
			ActiveBook.Names.Remove(cellName);
			ActiveBook.Names.Add(cellName, referTo, 1, 1, comment: docId.ToString(), isSpreadsheetNameVisible: true);
		}
		else
		{
			string newCellName = referTo.Replace("!", "").Replace("'", "").Replace("=", "").Replace("-", "").Replace(" ", "");
			ActiveBook.Names.Add(newCellName, referTo, 1, 1, comment: docId.ToString(), isSpreadsheetNameVisible: true);
		}

		ShowToast("Переход на документ привязан");
		IsModified = true;
	}

	/// <summary>
	/// Binds the addresses to consecutive cells down from the selection, one row per address. The
	/// name is TC or TT plus Ch.Rtu.Point with an optional suffix, so an analog 1.5.12 bound by
	/// unit gives TT1.5.12.unit.
	/// </summary>
	private async void AddTmBindings(CellIndex selectedCell, List<TmAddr> tmAddrList, ExcelBindingType bindingType)
	{
		int shiftRow = 0;
		int bindingsCount = 0;

		foreach (TmAddr tmAddr in tmAddrList)
		{
			string bindingKey;
			switch (tmAddr.Type)
			{
				case TmType.TmStatus: bindingKey = "TC"; break;
				case TmType.TmAnalog: bindingKey = "TT"; break;
				// An address of any other kind is skipped without using up a row.
				default: continue;
			}

			bindingKey += $"{tmAddr.Ch}.{tmAddr.Rtu}.{tmAddr.Point}";
			if (bindingType == ExcelBindingType.Name)
				bindingKey += ".name";
			else if (bindingType == ExcelBindingType.Unit)
				bindingKey += ".unit";

			string refersTo = "='" + ActiveBook.ActiveSheet.Name + "'!" + NameConverter.ConvertCellIndexToName(selectedCell.RowIndex + shiftRow, selectedCell.ColumnIndex);

			// An occupied target cell needs confirmation. Declining ends the whole call: bindings
			// already made stay, but the toast and refresh at the end are skipped.
			if (TryGetRangeNameFromRefersTo(refersTo, out var alreadyExistingCell))
			{
				if (!await GetRelevantModalService().ConfirmAsync("Для данной ячейки уже привязан параметр/имя, старая привязка будет удалена", "Перезаписать привязку ячейки"))
					return;

				ActiveBook.Names.Remove(alreadyExistingCell.Name);
			}

			// A key that is already bound elsewhere is not added again. The user is told which
			// cell holds it, and the row is still used up.
			if (TryGetRangeNameFromName(bindingKey, out var sameExistingCell))
			{
				string[] CompoundAdress = sameExistingCell.RefersTo.Split('!');
				ShowToastError("Данный адрес уже используется в ячейке " + CompoundAdress[1]);
			}
			else
			{
				ActiveBook.Names.Add(bindingKey, refersTo, 1, 1, null, isSpreadsheetNameVisible: true);
				// Besides the workbook name, the new cell is registered with the scene directly.
				CellSelection cell = _scene!.WorkCells[selectedCell.RowIndex + shiftRow, selectedCell.ColumnIndex];

				switch (tmAddr.Type)
				{
					case TmType.TmStatus: _scene.HandleTmStatusBinding(tmAddr, cell, bindingType); break;
					case TmType.TmAnalog: _scene.HandleTmAnalogBinding(tmAddr, cell, bindingType); break;
				}
				bindingsCount++;
			}
			shiftRow++;
		}

		// After at least one binding, the tag data is fetched again and both the info bindings and
		// the value bindings are refreshed.
		if (bindingsCount > 0)
		{
			ShowToast(bindingsCount == 1 ? "Телепараметр привязан" : "Телепараметры привязаны");
			IsModified = true;

			await UpdateTelemetryInfo();
			InvalidateTelemetryInfo();
			InvalidateTelemetry();
		}
	}

	/// <summary>
	/// For example, row 2 and column 1 on sheet Data give ='Data'!B3, because indexes are
	/// zero-based. The method returns the matching name and its comment, or empty strings when no
	/// name refers to that cell.
	/// </summary>
	private (string Name, string Comment, string ReferTo) GetInfoNameFromCell(CellIndex cell)
	{
		string referTo = "='" + ActiveBook.ActiveSheet.Name + "'!" + NameConverter.ConvertCellIndexToName(cell.RowIndex, cell.ColumnIndex);

		if (TryGetRangeNameFromRefersTo(referTo, out var rangeName))
			return (Name: rangeName.Name, Comment: rangeName.Comment, ReferTo: referTo);
		else
			return (Name: string.Empty, Comment: string.Empty, ReferTo: referTo);
	}

	private bool TryGetRangeNameFromName(string name, out ISpreadsheetName rangeName)
	{
		rangeName = ActiveBook.Names.FirstOrDefault(n => n.Name == name);
		return rangeName is not null;
	}
	/// <summary>
	/// Both sides are compared with $ and ' removed, so ='Data'!$B$3 matches ='Data'!B3. The first
	/// matching name wins.
	/// </summary>
	private bool TryGetRangeNameFromRefersTo(string refersTo, out ISpreadsheetName rangeName)
	{
		rangeName = ActiveBook.Names.FirstOrDefault(n => n.RefersTo.Replace("$", "").Replace("'", "") == refersTo.Replace("$", "").Replace("'", ""));
		return rangeName is not null;
	}

	/// <summary>
	/// Passes the document to DocumentHelper.UpdateContent for external editing. When a change is
	/// reported, the user may reload at once, unless the view model is being disposed. A false
	/// result means the file came back unchanged.
	/// </summary>
	private async void UpdateContent()
	{
		DocumentDto dto = new()
		{
			Id = DocumentId,
			Name = DocumentName,
			DocType = DocumentType.ExcelDashboard,
		};

		try
		{
			ShowToast("Открывается редактор, вы можете продолжать работу с документом");

			if (await DocumentHelper.Create(DocumentType.ExcelDashboard).UpdateContent(dto, validate: true))
			{
				bool isRefresh = !InDisposing;

				if (isRefresh)
					isRefresh = await GetRelevantModalService().ConfirmAsync(new ConfirmDialogOptions()
					{
						Content = $"Изменения записаны в базу, обновить содержимое сейчас?",
						OkButtonContent = $"Обновить сейчас",
						CancelButtonContent = $"Обновлю самостоятельно позже",
					});

				if (isRefresh)
					ReloadDocument();
			}
			else
			{
				ShowToast("Файл не изменен");
			}
		}
		catch (Exception ex)
		{
			ShowToastError(ex.Message);
		}
	}

	/// <summary>
	/// In edit mode, the first content-change event after load is ignored; only later events mark
	/// the document as modified.
	/// </summary>
	private bool hasContentChangedOnce = false;
	public void HandleContentChanged()
	{
		if (!IsEditMode || !IsInit)
			return;

		if (!hasContentChangedOnce)
		{
			hasContentChangedOnce = true;
			return;
		}

		IsModified = true;
	}

	/// <summary>
	/// After confirmation, the workbook is exported to a temporary xlsx file and uploaded under the
	/// document's original file name. IsModified is cleared only when the upload reports success.
	/// </summary>
	public async void SaveChanges()
	{
		if (!await GetRelevantModalService().ConfirmAsync($"Подтвердите сохранение изменений документа", $"Сохранить изменения документа"))
			return;

		DocumentDto dto = new()
		{
			Id = DocumentId,
			Name = DocumentName,
			DocType = DocumentType.ExcelDashboard,
		};
		string tempFilename = DocumentHelper.GenerateRandomFilenameForType(DocumentType.ExcelDashboard);
		DocumentHelper helper = DocumentHelper.Create(DocumentType.ExcelDashboard);

		try
		{
			string originalFilename = await helper.GetOriginalFilename(dto);

			using (Stream outputStream = new FileStream(tempFilename, FileMode.Create))
				new XlsxFormatProvider().Export(ActiveBook, outputStream);

			if (await helper.UploadContentFromFile(dto, tempFilename, originalFilename, true))
			{
				ShowToast("Изменения записаны в базу");
				IsModified = false;
			}
		}
		catch (Exception ex)
		{
			ShowToastError("Внимание, ошибка при сохранении изменений: " + ex.Message);
		}
	}

	#endregion

	#region СЦЕНАРИЙ
	public bool IsScriptEditorAvailable
	{
		get => _IsScriptEditorAvailable;
		private set
		{
			if (_IsScriptEditorAvailable == value) return;
			_IsScriptEditorAvailable = value;
			OnPropertyChanged();
		}
	}
	private bool _IsScriptEditorAvailable;

	public bool IsScriptLogViewerAvailable
	{
		get => _IsScriptLogViewerAvailable;
		private set
		{
			if (_IsScriptLogViewerAvailable == value) return;
			_IsScriptLogViewerAvailable = value;
			OnPropertyChanged();
		}
	}
	private bool _IsScriptLogViewerAvailable;

	public IObservableCollection<CalcScriptLogItem> ScriptLog { get; } = new BindableCollection<CalcScriptLogItem>();

	public bool IsScriptLogActive
	{
		get => _IsScriptLogActive;
		set
		{
			if (_IsScriptLogActive == value) return;
			_IsScriptLogActive = value;
			OnPropertyChanged();
		}
	}
	private bool _IsScriptLogActive = true;
	private bool _isScriptLogAllowed;

	/// <summary>
	/// Edit mode always gets the script editor, which is given the stored script or null. In view
	/// mode the engine runs only for an enabled, non-empty script. The log viewer is offered only
	/// when user settings allow it, and messages are routed to the log before the engine starts.
	/// </summary>
	private async Task InitializeCalcScript(ExcelScene scene)
	{
		CalcScriptDto? calcScriptDto = await _infr.DbService.GetDocumentCalcScript(DocumentId);
		CalcScript? calcScript = calcScriptDto?.MapToEntity();

		if (IsEditMode)
		{
			IsScriptEditorAvailable = true;
			_scriptEditorDocument!.SetInput(calcScript);
		}
		else if (calcScript is not null && calcScript.IsEnabled && !string.IsNullOrEmpty(calcScript.Script))
		{
			IsScriptLogViewerAvailable = _isScriptLogAllowed;
			ClearScriptLog();
			scene.ScriptMessageLogged.AddHandler(AddScriptMessageToLog);
			scene.InitScriptEngine(_infr, DocumentId, calcScript.Script);
		}
	}

	private void InvokeScriptUpdate()
	{
		if (IsEditMode)
			return;

		_scene?.InvokeScriptUpdate();
	}

	private void InvokeScriptTick()
	{
		if (IsEditMode)
			return;

		_scene?.InvokeScriptTick();
	}

	/// <summary>
	/// Runs a script function named in a cell link, with layout suspended.
	/// </summary>
	private void InvokeScriptFunction(string functionInfo)
	{
		using var _ = new UpdateScope(ActiveBook.SuspendLayoutUpdate, ActiveBook.ResumeLayoutUpdate);
		_scene?.InvokeScriptFunction(functionInfo);
	}

	/// <summary>
	/// Messages are kept only while the viewer is available and logging is active. The oldest entry
	/// is dropped once the log holds more than 1000, so the log levels off at 1001 entries. Every
	/// accepted message is also written to the debug log.
	/// </summary>
	private void AddScriptMessageToLog(string message)
	{
		if (!IsScriptLogViewerAvailable)
			return;

		if (!IsScriptLogActive)
			return;

		// Uses the same lock as ClearScriptLog, so clearing and adding do not interleave.
		lock (ScriptLog)
		{
			const int scriptLogMaxCount = 1000;
			if (ScriptLog.Count > scriptLogMaxCount)
				ScriptLog.RemoveAt(0);

			ScriptLog.Add(new CalcScriptLogItem(message));
		}
		Logger.Debug("Script message: {msg}", message);
	}

	public void ClearScriptLog()
	{
		lock (ScriptLog)
		{
			ScriptLog.Clear();
		}
	}
	#endregion
}
