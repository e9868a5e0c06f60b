/*
 * Runs dialog workflows for an analog tag on behalf of an owner document: viewing alarms, editing
 * one alarm threshold and editing technical parameters. The MEF export is NonShared, so each
 * import is a new instance, and SetOwner must be called before any method because they all use the
 * owner for toasts and for the modal service. Each method ignores null input. The two editing
 * paths check the user's alarm-update right and show an error toast if it is missing.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Tm.Interfaces;



namespace AppBaseNs.TmServices; 

[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(ITmAnalogService))]
public class TmAnalogService : ITmAnalogService {
	private readonly IInfrastructure _infr;
	private readonly IOikDataApi _api;
	private readonly IUserService _userService;
	private Document _owner;


	[ImportingConstructor]
	public TmAnalogService(IInfrastructure infr, IOikDataApi api, IUserService userService) {
		_infr = infr;
		_api = api;
		_userService = userService;
	}

		
	/// <summary>
	/// Returns this so a call can be chained right after import.
	/// </summary>
	public ITmAnalogService SetOwner(Document owner) {
		_owner = owner;

		return this;
	}

	/// <summary>
	/// Loads the alarms document before showing it and opens the modal only if there are alarms;
	/// otherwise it shows a toast.
	/// </summary>
	public async Task OpenAlarms(TmAnalog tmAnalog, Func<Task> onTechParametersUpdated = null) {
		if (tmAnalog == null) {
			return;
		}

		ITmAnalogAlarms alarmsDocument = _infr
			.MakeDocumentByIoC<ITmAnalogAlarms>()
			.SetOwner(_owner, onTechParametersUpdated)
			.SetInput(tmAnalog);
		await alarmsDocument.Update();
		if (alarmsDocument.HasAlarms) {
			await PrepareModalService().ShowAsync(alarmsDocument);
		}
		else {
			_owner.ShowToast($"Отсутствуют уставки для {tmAnalog.Name}");
		}
	}

	public async Task UpdateAlarmValue(TmAlarmValue alarm) {
		if (alarm == null) {
			return;
		}

		if (!_userService.CanUpdateAlarms()) {
			_owner.ShowToastError("Недостаточно прав для редактирования уставок");
			return;
		}

		// Set by the callback only when the user confirms; on cancel the method returns without
		// calling the API.
		float value = float.MinValue;
		if (!await PrepareModalService().TryPromptFloatAsync(result => { value = result; },
			    content: $"Введите новое значение порога для \"{alarm.Name}\"",
			    okButtonContent: "Установить значение",
			    defaultValue: alarm.CompareValue,
			    precision: alarm.TmAnalog.Precision,
			    unit: alarm.TmAnalog.Unit)) {
			return;
		}

		await _api.SetAlarmValue(alarm, value);
		_owner.ShowToast("Новое значение порога уставки установлено");
	}

	public async Task UpdateAnalogTechParameters(TmAnalog tmAnalog, Func<Task> onTechParametersUpdated = null) {
		if (tmAnalog == null) {
			return;
		}

		if (!_userService.CanUpdateAlarms()) {
			_owner.ShowToastError("Недостаточно прав для редактирования уставок и технических параметров");
			return;
		}

		// Перед показом диалога предусмотрительно обновим данные из сервера.
		await _api.UpdateTagPropertiesAndClassData(tmAnalog);

		ITmAnalogTechParametersEditor editorDocument = _infr
			.MakeDocumentByIoC<ITmAnalogTechParametersEditor>()
			.SetInput(tmAnalog);
		// On cancel there is no toast and the callback is not called.
		if (!await PrepareModalService().ShowAsync(editorDocument)) {
			return;
		}

		_owner.ShowToast("Новые значения технических параметров установлены");
		if (onTechParametersUpdated != null)
			await onTechParametersUpdated();
	}

	/// <summary>
	/// Closes any open workspace dialogs first so the new modal is not stacked on top of them.
	/// </summary>
	private IModalService PrepareModalService() {
		IModalService modalService = _owner.GetRelevantModalService();
		if (modalService is IWorkspaceModalService ws) {
			ws.CloseDialogs();
		}

		return modalService;
	}
}
