/*
 * Drives the calculation-script editor of a scheme document: it holds the CalcScript being edited,
 * feeds its text to the view, tracks whether the text has changed, and runs the user's commands.
 * Those commands save, revert, delete, enable or disable the script through the database service,
 * then publish a matching message. SetOwner must run before SetInput or any command, because the
 * owner supplies the document id, the modal service for confirmations and toasts, and receives the
 * modified flag. The view calls back through HandleScriptChanged on each edit.
 */
using System.Windows;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptEditor;

/// <summary>
/// Окно редактора скрипта дорасчета схемы
/// </summary>
[RegularDocument(FactoryId = FactoryIds.SchemeScriptEditor, DocumentType = typeof(ISchemeScriptEditorDocument),
	FactoryName = "Редактор скрипта дорасчета схемы")]
[Export(typeof(ISchemeScriptEditorDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeScriptEditorDocumentViewModel : Document, ISchemeScriptEditorDocument
{
	private readonly IInfrastructure _infr;

	/// <summary>
	/// Стандартный конструктор для MEF
	/// </summary>
	[ImportingConstructor]
	public SchemeScriptEditorDocumentViewModel(IInfrastructure infr)
	{
		_infr = infr;

		// Инициируем модель отображения окна. 
		DisplayName = "Редактор скрипта дорасчета схемы";
	}


	public CalcScript? CalcScript
	{
		get => _calcScript;
		private set
		{
			if (Equals(_calcScript, value))
				return;

			_calcScript = value;
			OnPropertyChanged(nameof(CalcScript));
		}
	}

private AppBaseNs.DataPresentation.CalcScript? _calcScript;

	public bool IsScriptChanged
	{
		get => _isScriptChanged;
		private set
		{
			if (_isScriptChanged == value)
				return;

			_isScriptChanged = value;
			// Pushes the flag to the owner's IsModified, so the owner must be set before this flag
			// changes.
			OnIsScriptChangedChanged();
			OnPropertyChanged(nameof(IsScriptChanged));
		}
	}

private bool _isScriptChanged;

	protected override void OnViewLoaded(object view)
	{
		base.OnViewLoaded(view);
		_view = view as ISchemeScriptEditorView;
		if (_view is null)
			return;

		// Handing the model to the view first lets its edit events reach HandleScriptChanged once
		// the script is set.
		_view.OnModelLoaded(this);
		_view.SetTheme(_infr.DataContext.GetUserSettings().ThemeId);
		if (!string.IsNullOrEmpty(CalcScript?.Script))
			_view.SetScript(CalcScript.Script);
		else
			_hasScriptChangedOnce = true; // no text is loaded, so no initial change event arrives
	}


	protected override void OnActivate()
	{
		_owner?.ResetHotKeys();
	}

	protected override void OnDeactivate(bool close)
	{
		_owner?.ResetHotKeys();
	}


	public void SetOwner(ISchemeSvgCimDocument owner)
	{
		_owner = owner;
	}

	public void SetInput(CalcScript? calcScript)
	{
		// A null input yields an empty script bound to the owner's document id, so the editor
		// holds a CalcScript after this call.
		var script = calcScript ?? new CalcScript { DocId = _owner!.DocumentId };
		CalcScript = script;
		_view?.SetScript(CalcScript.Script);
	}


	private ISchemeSvgCimDocument? _owner;
	private ISchemeScriptEditorView? _view;

	/// <summary>
	/// Describes the owner's scheme document for the published messages.
	/// </summary>
	private DocumentDto PrepareDocumentDto() => new()
	{
		DocType = DocumentType.SchemeDrawingCim,
		Id = _owner!.DocumentId,
		Name = _owner.DocumentName
	};

	public void OnIsScriptChangedChanged()
	{
		_owner!.IsModified = IsScriptChanged;
	}

	private bool _hasScriptChangedOnce;

	public void HandleScriptChanged()
	{
		// При первом открытии редактора срабатывает ложное событие о том, что редактируемый скрипт был изменен.
		// Поэтому первое событие игнорируется.
		if (!_hasScriptChangedOnce)
		{
			_hasScriptChangedOnce = true;
			return;
		}

		IsScriptChanged = true;
	}


	/// <summary>
	/// Запись измененного скрипта в БД
	/// </summary>
	public async void SaveChanges()
	{
		var result = await _owner!.PrepareModalService().ConfirmAsync("Подтвердите сохранение сделанных изменений", "Сохранить изменения");
		if (!result)
			return;

		// The edited text is copied into CalcScript only here, so until a save CalcScript.Script
		// keeps the last loaded text, which UndoChanges relies on.
		CalcScript!.Script = _view!.GetScript();
		await _infr.DbService.SetDocumentCalcScript(CalcScript.MapToDto());
		await _infr.MqService.PublishDocumentCalcScriptUpdated(PrepareDocumentDto());
		_owner!.ShowToast("Изменения сохранены");
		// Cleared only after the database write and the publish have completed.
		IsScriptChanged = false;
	}

	/// <summary>
	/// Отмена сделанных, но не сохраненных изменений скрипта
	/// </summary>
	public async void UndoChanges()
	{
		var result = await _owner!.PrepareModalService().ConfirmAsync("Подтвердите отмену сделанных изменений", "Отменить изменения");
		if (!result)
			return;

		// Reloads the text kept in CalcScript, which still holds the last saved or loaded version;
		// the flag is cleared afterwards so it ends false even if the reload reports a change.
		SetInput(CalcScript);
		IsScriptChanged = false;
	}

	/// <summary>
	/// Удаление ВСЕГО скрипта дорасчета узла схемы
	/// </summary>
	public async void DeleteScript()
	{
		var result = await _owner!.PrepareModalService()
			.ConfirmAsync("Подтвердите удаление скрипта дорасчета. Восстановить его будет невозможно", "Удалить скрипт");
		if (!result)
			return;

		await _infr.DbService.DeleteDocumentCalcScript(_owner.DocumentId);
		await _infr.MqService.PublishDocumentCalcScriptDeleted(PrepareDocumentDto());
		// Leaves an empty script for the same document in the editor.
		SetInput(null);
		IsScriptChanged = false;
	}

	public async void EnableScript()
	{
		// Unlike save and delete, these toggles ask for no confirmation and change the in-memory
		// flag before the database call.
		CalcScript!.IsEnabled = true;
		await _infr.DbService.EnableDocumentCalcScript(_owner!.DocumentId);
		await _infr.MqService.PublishDocumentCalcScriptEnabled(PrepareDocumentDto());
	}

	public async void DisableScript()
	{
		CalcScript!.IsEnabled = false;
		await _infr.DbService.DisableDocumentCalcScript(_owner!.DocumentId);
		await _infr.MqService.PublishDocumentCalcScriptDisabled(PrepareDocumentDto());
	}

	public async void OpenKnownFunctions()
	{
		await _owner!.PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<ISchemeScriptEditorKnownFunctions>());
	}

	public async void OpenKnownProperties()
	{
		await _owner!.PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<ISchemeScriptEditorKnownProperties>());
	}

	public async void OpenKnownTmFlags()
	{
		await _owner!.PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<ISchemeScriptEditorKnownTmFlags>());
	}
}
