/*
 * Holds the user-facing and periodic actions of the Excel dashboard view model: sheet protection,
 * telemetry and series refresh, cell clicks, export, printing and opening linked documents.
 * Telemetry reaches the scene through server-side named tag sets. CreateTelemetrySets registers
 * the scene's indexed statuses and analogs under generated names, UpdateTelemetry later asks for
 * changed values by those names, and DeleteTelemetrySets drops them. Batches of workbook changes
 * are wrapped in an UpdateScope that suspends layout and resumes it when disposed. Many methods
 * read the shared _scene and ActiveBook, so they assume a document has been loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using ContextMenuNs = AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Tm.Dto;
using DocumentType = AppBaseNs.DataServices.DocumentType;
using Belbeno.Oik.Tm.Interfaces;
using Serilog.Events;
using SerilogTimings.Extensions;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.Pdf;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboard;

public partial class ExcelDashboardDocumentViewModel
{
	/// <summary>
	/// AreSheetsProtected makes this idempotent, so a second call returns at once. Each worksheet
	/// that is not yet protected is locked with the default options, and the book's undo history is
	/// disabled on the UI thread. UnprotectSheets reverses both steps.
	/// </summary>
	public void ProtectSheets()
	{
		if (AreSheetsProtected)
			return;

		foreach (var ws in ActiveBook.Worksheets)
		{
			if (!ws.IsProtected)
				ws.Protect("<sheet-protection-password>", Telerik.Windows.Documents.Spreadsheet.Model.Protection.WorksheetProtectionOptions.Default);
		}
		Execute.OnUIThread(() => ActiveBook.History.IsEnabled = false);

		AreSheetsProtected = true;
	}

	/// <summary>
	/// Mirrors ProtectSheets: only sheets that are currently protected are unlocked, and history is
	/// re-enabled. A caller that must restore the earlier state has to read AreSheetsProtected
	/// first, as ExportToXls does.
	/// </summary>
	public void UnprotectSheets()
	{
		if (!AreSheetsProtected)
			return;

		foreach (var ws in ActiveBook.Worksheets)
		{
			if (ws.IsProtected)
				ws.Unprotect("<sheet-protection-password>");
		}
		Execute.OnUIThread(() => ActiveBook.History.IsEnabled = true);

		AreSheetsProtected = false;
	}

	/// <summary>
	/// One cycle of the main poll. Changed telemetry is fetched first. Then, with layout suspended,
	/// the bound cells are refreshed and the script's update handler runs after them. The stopwatch
	/// starts after the fetch, so the logged time covers only the visual part.
	/// </summary>
	private async Task MainUpdate()
	{
		await UpdateTelemetry();

		var stopwatch = Stopwatch.StartNew();
		// Layout stays suspended for both steps and is resumed when the scope is disposed,
		// including when a step throws.
		using (new UpdateScope(ActiveBook.SuspendLayoutUpdate, ActiveBook.ResumeLayoutUpdate))
		{
			InvalidateTelemetry();
			InvokeScriptUpdate();
		}
		Logger.Debug("Visual update, elapsed {Elapsed} ms", stopwatch.ElapsedMilliseconds);
	}

	/// <summary>
	/// Refreshes property and class data for every indexed status and analog. The two requests run
	/// in parallel, and the method completes when both have finished. A scene without telemetry
	/// skips the round trip.
	/// </summary>
	private async Task UpdateTelemetryInfo(ExcelScene scene)
	{
		if (!scene.HasTelemetry)
			return;

		Logger.Verbose("Update telemetry info");
		using (Logger.OperationAt(LogEventLevel.Verbose).Time("TELEMETRY INFO UPDATED"))
		{
			await Task.WhenAll(
				_api.UpdateStatusesPropertiesAndClassData(scene.IndexedTmStatuses),
				_api.UpdateAnalogsPropertiesAndClassData(scene.IndexedTmAnalogs)
				);
		}
	}

	/// <summary>
	/// Public entry point that returns quietly when no document has been loaded yet.
	/// </summary>
	public async Task UpdateTelemetryInfo()
	{
		if (_scene is null) return;

		await UpdateTelemetryInfo(_scene);
	}

	/// <summary>
	/// Creates a named set only for a kind that has tags; the name field of the other kind keeps
	/// its previous value. The set names are later used by UpdateTelemetry and DeleteTelemetrySets.
	/// </summary>
	private async Task CreateTelemetrySets(ExcelScene scene)
	{
		if (!scene.HasTelemetry)
			return;

		// The user id, an underscore and eight random characters. Adding "_s" or "_a" keeps the
		// status and analog set names apart, and a new call produces new names.
		string randomSuffix = _userService.GetUserId() + "_" + Belbeno.Oik.Utils.StringUtil.GenerateRandomString(8);

		if (scene.IndexedTmStatuses.Count > 0)
		{
			_tmStatusesNamedSet = randomSuffix + "_s";
			await _api.CreateTmTagNamedSet(_tmStatusesNamedSet, TmType.TmStatus, scene.IndexedTmStatuses.Values);
		}

		if (scene.IndexedTmAnalogs.Count > 0)
		{
			_tmAnalogsNamedSet = randomSuffix + "_a";
			await _api.CreateTmTagNamedSet(_tmAnalogsNamedSet, TmType.TmAnalog, scene.IndexedTmAnalogs.Values);
		}
	}

	/// <summary>
	/// Deletes each set that has a name and then clears the name, so a repeated call does nothing.
	/// If the status delete throws, the analog set is not tried and both names are kept.
	/// </summary>
	private async Task DeleteTelemetrySets()
	{
		if (!string.IsNullOrEmpty(_tmStatusesNamedSet))
		{
			await _api.DeleteTmTagNamedSet(_tmStatusesNamedSet, TmType.TmStatus);
			_tmStatusesNamedSet = string.Empty;
		}

		if (!string.IsNullOrEmpty(_tmAnalogsNamedSet))
		{
			await _api.DeleteTmTagNamedSet(_tmAnalogsNamedSet, TmType.TmAnalog);
			_tmAnalogsNamedSet = string.Empty;
		}
	}

	/// <summary>
	/// Hands only the values changed since the last request for each named set to the scene.
	/// Nothing is polled in edit mode, and a null reply counts as no changes.
	/// </summary>
	private async Task UpdateTelemetry(ExcelScene scene)
	{
		if (!scene.HasTelemetry)
			return;

		if (IsEditMode)
			return;

		Logger.Verbose("Update telemetry");
		using (Logger.OperationAt(LogEventLevel.Debug).Time("TELEMETRY UPDATED"))
		{
			if (scene.IndexedTmStatuses.Count > 0)
			{
				var statuses = await _api.GetTmStatusNamedSetUpdatedValues(_tmStatusesNamedSet);
				scene.UpdateChangedTmStatuses(statuses ?? Array.Empty<TmStatusRecord>());
			}

			if (scene.IndexedTmAnalogs.Count > 0)
			{
				var analogs = await _api.GetTmAnalogNamedSetUpdatedValues(_tmAnalogsNamedSet);
				scene.UpdateChangedTmAnalogs(analogs ?? Array.Empty<TmAnalogRecord>());
			}
		}
	}

	private async Task UpdateTelemetry()
	{
		if (_scene is null) return;

		await UpdateTelemetry(_scene);
	}

	/// <summary>
	/// Both invalidation helpers dereference _scene without a check, so calling them before a
	/// document has loaded throws NullReferenceException.
	/// </summary>
	private void InvalidateTelemetryInfo()
	{
		_scene!.InvalidateTmInfoBindings();
	}

	private void InvalidateTelemetry()
	{
		_scene!.InvalidateTmBindings();
	}

	/// <summary>
	/// Refetches the scene's series one after another inside a single layout-suspension scope and
	/// inserts each result. Retro series query the analog retro archive with the series' own
	/// filter, and impulse-archive series query instant values. Other series types are left
	/// untouched. The method returns early when there is no scene or in edit mode.
	/// </summary>
	private async Task UpdateSeries(ExcelScene scene)
	{
		if (scene is null || IsEditMode)
			return;

		var stopwatch = Stopwatch.StartNew();
		using (new UpdateScope(ActiveBook.SuspendLayoutUpdate, ActiveBook.ResumeLayoutUpdate))
		{
			foreach (var serie in scene.Series)
			{
				switch (serie.SeriesType)
				{
					case ExcelSeriesType.Retro:
						scene.InsertSeries(serie, await _api.GetAnalogRetro(new TmAnalog(serie.TmAddr), serie.PrepareFilter(), 0));
						break;
					case ExcelSeriesType.ImpulseArchiveInstant:
						scene.InsertSeries(serie, await _api.GetImpulseArchiveInstant(new TmAnalog(serie.TmAddr), serie.PrepareFilter()));
						break;
				}
			}
		}
		Logger.Debug("Series fetch and visual update, elapsed {Elapsed} ms", stopwatch.ElapsedMilliseconds);
	}

	/// <summary>
	/// The null-forgiving operator only silences the compiler; the null check inside
	/// UpdateSeries(scene) still returns early before a load.
	/// </summary>
	private async Task UpdateSeries()
	{
		await UpdateSeries(_scene!);
	}

	/// <summary>
	/// Called by the tick background loop. Runs the script's tick handler with layout suspended.
	/// </summary>
	private void ScriptTick()
	{
		using var _ = new UpdateScope(ActiveBook.SuspendLayoutUpdate, ActiveBook.ResumeLayoutUpdate);
		InvokeScriptTick();
	}

	/// <summary>
	/// Follows the link stored in the comment of the name bound to the clicked cell. A GUID opens
	/// that document in a new tab, and any other non-empty text is passed to the script as a
	/// function call. Clicks are ignored in overview windows, in edit mode and when no cell is
	/// selected.
	/// </summary>
	public async Task HandleCellClick()
	{
		if (IsOverview || IsEditMode)
			return;

		if (!TryGetSelectedCell(out CellIndex cell))
			return;

		var (_, docIdString, _) = GetInfoNameFromCell(cell);

		if (!string.IsNullOrEmpty(docIdString))
		{
			if (Guid.TryParse(docIdString, out Guid docId))
				OpenDocumentInNewTab(docId);
			else
				InvokeScriptFunction(docIdString);
		}
	}

	/// <summary>
	/// Sheets are unprotected for the export, so the written file has no sheet protection.
	/// Protection is restored afterwards only if it was on before. An export error becomes an error
	/// toast, and the restore step still runs.
	/// </summary>
	public void ExportToXls()
	{
		if (!_infr.TryGetSaveFileName("xlsx", "Excel|*.xlsx", DocumentName, out string fileName))
			return;

		bool wereSheetsProtected = AreSheetsProtected;
		UnprotectSheets();
		try
		{
			using (Stream outputStream = new FileStream(fileName, FileMode.Create))
				new XlsxFormatProvider().Export(ActiveBook, outputStream);

			ShowToast($"Экспорт выполнен в файл {fileName}");
		}
		catch (Exception ex)
		{
			ShowToastError($"Ошибка экспорта: {ex.Message}");
		}
		if (wereSheetsProtected)
			ProtectSheets();
	}

	/// <summary>
	/// Unlike the xlsx export, the PDF export leaves sheet protection untouched.
	/// </summary>
	public void ExportToPdf()
	{
		if (!_infr.TryGetSaveFileName("pdf", "PDF|*.pdf", DocumentName, out string fileName))
			return;

		try
		{
			using (Stream outputStream = new FileStream(fileName, FileMode.Create))
				new PdfFormatProvider().Export(ActiveBook, outputStream);

			ShowToast($"Экспорт выполнен в файл {fileName}");
		}
		catch (Exception ex)
		{
			ShowToastError($"Ошибка экспорта: {ex.Message}");
		}
	}

	/// <summary>
	/// Printing is delegated to the view, and a failure is reported as an error toast instead of
	/// propagating.
	/// </summary>
	public void Print()
	{
		if (!IsPrintAvailable)
			return;

		try
		{
			_view!.Print(DisplayName);
		}
		catch (Exception ex)
		{
			ShowToastError($"Ошибка печати: {ex.Message}");
		}
	}

	/// <summary>
	/// Puts the address on the clipboard in the application's own data format, then confirms with a
	/// toast.
	/// </summary>
	public void CopyTmAddrToClipboard(TmAddr tmAddr)
	{
		Clipboard.SetDataObject(AppDataFormats.CreateDataObject(tmAddr));
		ShowToast($"Адрес {tmAddr} скопирован в буфер обмена");
	}

	public async void AddToQuickList(TmAddr tmAddr)
	{
		await _shell.AddToQuickTmTagList(tmAddr);
	}

	public void OpenChart(TmAddr tmAddr)
	{
		_shell.OpenChartInNewTab(tmAddr);
	}

	public async void OpenReport(TmAddr tmAddr)
	{
		await _shell.OpenReportInNewTab(tmAddr);
	}

	public void OpenEventsArchive(TmAddr tmAddr)
	{
		_shell.OpenEventsArchiveInNewTab(tmAddr);
	}

	/// <summary>
	/// The four Open helpers differ only in where the shell opens the document. Each passes
	/// DocumentType.Undefined and shows an error toast when the shell returns false.
	/// </summary>
	private async void OpenDocumentInThisTab(Guid docId)
	{
		if (!await _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), docId, DocumentType.Undefined))
			ShowToastError("Ошибка: документ не найден в базе");
	}

	private async void OpenDocumentInNewTab(Guid docId)
	{
		if (!await _shell.OpenDocumentInNewTab(docId, DocumentType.Undefined))
			ShowToastError("Ошибка: документ не найден в базе");
	}

	private async void OpenWithGlobalDocId(Guid docId)
	{
		if (!await _shell.OpenDocumentWithGlobalDocId(docId, DocumentType.Undefined))
			ShowToastError("Ошибка: документ не найден в базе");
	}

	private async void OpenDocumentInOverview(Guid docId)
	{
		if (!await _shell.OpenDocumentInOverview(PrepareModalService(), docId, DocumentType.Undefined))
			ShowToastError("Ошибка: документ не найден в базе");
	}

	/// <summary>
	/// When the relevant modal service is a workspace service, its open dialogs are closed before
	/// it is returned. Any other kind of service is returned unchanged.
	/// </summary>
	public IModalService PrepareModalService()
	{
		if (GetRelevantModalService() is not IWorkspaceModalService modalSrv)
			return GetRelevantModalService();

		modalSrv.CloseDialogs();

		return modalSrv;
	}

	public override void ApplyNormalDialogSize()
	{
		SetDefaultOverviewSize();
	}

	protected override ICustomTools? CreateToolsForExportToWorkspaceBar()
	{
		return new ExcelDashboardTools(this);
	}
	/// <summary>
	/// The tool menu has a single entry, which runs UpdateContentCommand and through it
	/// UpdateContent.
	/// </summary>
	public override IList<ContextMenuNs.ItemBase> CollectToolMenu()
	{
		return new List<ContextMenuNs.ItemBase>
		{
			new ContextMenuNs.CommandItem
				{
					DisplayName = $"Редактировать документ в MS Excel",
					Command = UpdateContentCommand,
					BelbenoGlyph = 'L',
				},
		};
	}

	#region actions
	/// <summary>
	/// Reloads by re-running the document-id change for the current DocumentId. The returned task
	/// is not awaited.
	/// </summary>
	private void ReloadDocument()
	{
		_ = TryChangeDocIdAsync(new VarKey(DocumentId));
	}
	#endregion

	#region or functions & methods
	/// <summary>
	/// A negative row or column from the view means nothing is selected; cell is then set to null
	/// and false is returned. The view must already be attached.
	/// </summary>
	private bool TryGetSelectedCell(out CellIndex cell)
	{
		cell = _view!.GetSelectedCellIndex();

		if (cell.RowIndex < 0 || cell.ColumnIndex < 0)
		{
			cell = null!;
			return false;
		}

		return true;
	}
	#endregion
}
