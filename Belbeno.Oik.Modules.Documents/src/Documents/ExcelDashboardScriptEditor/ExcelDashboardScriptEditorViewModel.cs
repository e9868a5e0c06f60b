/*
 * Editor view model for an Excel dashboard's calculation script. MEF creates a new instance per
 * import, and SetOwner binds it to an owner dashboard. SetInput supplies the CalcScript, which
 * reaches the view either directly or once the view loads. Text edits come back through
 * HandleScriptChanged, which raises IsScriptChanged and mirrors it into the owner's IsModified.
 * Save, undo and delete first ask for confirmation through the owner's modal service; save and
 * delete then write to the database and publish a queue event, and all three clear the changed
 * flag. Enable and disable update the model, the database and the queue without asking.
 */
using System.ComponentModel.Composition;

using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

using Belbeno.Oik.Modules.Documents.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

[RegularDocument(FactoryName = "Редактор скрипта дорасчета сводной панели Excel", DocumentType = typeof(IExcelDashboardScriptEditor),
	FactoryId = 710)]
[Export(typeof(IExcelDashboardScriptEditor))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ExcelDashboardScriptEditorViewModel : Document, IExcelDashboardScriptEditor
{
	private readonly IInfrastructure _infr;
	private IExcelDashboard _owner;
	private IExcelDashboardScriptEditorView _view;
	private CalcScript _calcScript;
	private bool _isScriptChanged;
	/// <summary>
	/// Lets HandleScriptChanged drop the first content change, which comes from loading text into
	/// the view rather than from the user.
	/// </summary>
	private bool _hasScriptChangedOnce;

	public CalcScript CalcScript
	{
		get => _calcScript;
		private set
		{
			if (Equals(_calcScript, value))
			{
				return;
			}

			_calcScript = value;
			OnPropertyChanged();
		}
	}

	public bool IsScriptChanged
	{
		get => _isScriptChanged;
		private set
		{
			if (_isScriptChanged == value)
			{
				return;
			}

			_isScriptChanged = value;
			// Copies the new value into the owner's IsModified before property listeners are
			// notified.
			OnIsScriptChangedChanged();
			OnPropertyChanged();
		}
	}

	[ImportingConstructor]
	public ExcelDashboardScriptEditorViewModel(IInfrastructure infr)
	{
		_infr = infr;
		DisplayName = "Редактор скрипта дорасчета сводной панели Excel";
	}

	protected override void OnViewLoaded(object view)
	{
		base.OnViewLoaded(view);

		_view = view as IExcelDashboardScriptEditorView;
		if (_view == null)
		{
			return;
		}

		_view.OnModelLoaded(this);
		_view.SetTheme(_infr.DataContext.GetUserSettings().ThemeId);

		if (!string.IsNullOrEmpty(CalcScript?.Script))
		{
			_view.SetScript(CalcScript.Script);
		}
		else
		{
			// No text is loaded, so no initial change event will arrive.
			_hasScriptChangedOnce = true;
		}
	}

	protected override void OnActivate()
	{
		_owner?.ResetHotKeys();
	}

	protected override void OnDeactivate(bool close)
	{
		_owner?.ResetHotKeys();
	}

	public void SetOwner(IExcelDashboard owner)
	{
		_owner = owner;
	}

	public void SetInput(CalcScript calcScript)
	{
		// SetOwner must run first, because a null script is replaced by an empty one tied to the
		// owner's document id.
		calcScript ??= new() { DocId = _owner.DocumentId };

		CalcScript = calcScript;

		// If the view has not loaded yet, OnViewLoaded pushes the script later instead.
		_view?.SetScript(CalcScript.Script);
	}

	private DocumentDto PrepareDocumentDto() => new()
	{
		DocType = DocumentType.ExcelDashboard,
		Id = _owner.DocumentId,
		Name = _owner.DocumentName,
	};

	public void OnIsScriptChangedChanged()
	{
		_owner.IsModified = IsScriptChanged;
	}

	public void HandleScriptChanged()
	{
		// For example, after text is loaded, its change event only sets this flag, and the user's
		// first keystroke then sets IsScriptChanged.
		if (!_hasScriptChangedOnce)
		{
			_hasScriptChangedOnce = true;
		}
		else
		{
			IsScriptChanged = true;
		}
	}

	public async void SaveChanges()
	{
		var answer = await _owner.PrepareModalService().ConfirmAsync("Подтвердите сохранение сделанных изменений", "Сохранить изменения");
		if (!answer)
		{
			return;
		}

		// The current editor text is copied into the existing CalcScript in place before it is
		// mapped to the DTO.
		CalcScript.Script = _view.GetScript();
		await _infr.DbService.SetDocumentCalcScript(_infr.Mapper.Map<CalcScriptDto>(CalcScript));
		await _infr.MqService.PublishDocumentCalcScriptUpdated(PrepareDocumentDto());
		_owner.ShowToast("Изменения сохранены");
		IsScriptChanged = false;
	}

	public async void UndoChanges()
	{
		var answer = await _owner.PrepareModalService().ConfirmAsync("Подтвердите отмену сделанных изменений",
			"Отменить изменения");
		if (!answer)
		{
			return;
		}

		SetInput(CalcScript);
		// This reset must follow SetInput, because reloading the text raises a change event that
		// sets IsScriptChanged to true again.
		IsScriptChanged = false;
	}

	public async void DeleteScript()
	{
		var answer = await _owner.PrepareModalService().ConfirmAsync("Подтвердите удаление скрипта дорасчета. Восстановить его будет невозможно",
			"Удалить скрипт");
		if (!answer)
		{
			return;
		}

		await _infr.DbService.DeleteDocumentCalcScript(_owner.DocumentId);
		await _infr.MqService.PublishDocumentCalcScriptDeleted(PrepareDocumentDto());
		// Null makes SetInput start a fresh empty script for the same document.
		SetInput(null);
		IsScriptChanged = false;
	}

	public async void EnableScript()
	{
		// The in-memory flag changes before the database call, with no confirmation step.
		CalcScript.IsEnabled = true;
		await _infr.DbService.EnableDocumentCalcScript(_owner.DocumentId);
		await _infr.MqService.PublishDocumentCalcScriptEnabled(PrepareDocumentDto());
	}

	public async void DisableScript()
	{
		CalcScript.IsEnabled = false;
		await _infr.DbService.DisableDocumentCalcScript(_owner.DocumentId);
		await _infr.MqService.PublishDocumentCalcScriptDisabled(PrepareDocumentDto());
	}

	public async void OpenKnownFunctions()
	{
		await _owner.PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<IExcelDashboardScriptEditorKnownFunctions>());
	}

	public async void OpenKnownProperties()
	{
		await _owner.PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<IExcelDashboardScriptEditorKnownProperties>());
	}

	public async void OpenKnownTmFlags()
	{
		await _owner.PrepareModalService().ShowAsync(_infr.MakeDocumentByIoC<IExcelDashboardScriptEditorKnownTmFlags>());
	}
}
