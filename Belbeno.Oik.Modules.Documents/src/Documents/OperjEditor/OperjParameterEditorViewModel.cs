/*
 * Edits one parameter record in a dialog, either an existing one or a new one. The constructor
 * copies an existing parameter into bindable properties and takes a snapshot of it. When the view
 * loads, enum entries are fetched if the type is Enum. Save validates and renumbers those entries,
 * writes the fields back onto the parameter, and tries an update, creating the record if that
 * fails. It then logs an audit entry, syncs the enum entries and closes with true; Cancel closes
 * with false.
 */
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Newtonsoft.Json;

namespace Belbeno.Oik.Modules.Documents.Documents.OperjEditor;

[Export(typeof(IOperjParameterEditor))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class OperjParameterEditorViewModel : Document, IOperjParameterEditor
{
	private readonly IInfrastructure _infr;
	private readonly DbService _dbService;
	/// <summary>
	/// Null for a new parameter until Save creates it; otherwise edits are written back onto the
	/// caller's object.
	/// </summary>
	private OperjParameter _parameter;
	/// <summary>
	/// Snapshot taken before any edits and used as the before state of the update audit entry; it
	/// stays null for a new parameter.
	/// </summary>
	private readonly OperjParameterDto _initialParameterDto;
	private bool _dialogResult;

	public bool IsNewParameter { get; }
	public bool DialogResult
	{
		get { return _dialogResult; }
		private set
		{
			if (_dialogResult == value) return;
			_dialogResult = value;
			OnPropertyChanged(nameof(DialogResult));
		}
	}

	private string _code = string.Empty;
	public string Code
	{
		get => _code;
		set
		{
			if (string.Equals(_code, value, StringComparison.Ordinal)) return;
			_code = value;
			// Under Caliburn.Micro conventions CanSave guards the Save action, so it is
			// re-announced whenever Code or Description changes.
			OnPropertyChanged(nameof(CanSave));
			OnPropertyChanged(nameof(Code));
		}
	}

	private string _description = string.Empty;
	public string Description
	{
		get => _description;
		set
		{
			if (string.Equals(_description, value, StringComparison.Ordinal)) return;
			_description = value;
			OnPropertyChanged(nameof(CanSave));
			OnPropertyChanged(nameof(Description));
		}
	}

	private OperjParameterDataType _dataType = OperjParameterDataType.String;
	public OperjParameterDataType DataType
	{
		get => _dataType;
		set
		{
			if (_dataType == value) return;
			_dataType = value;
			OnPropertyChanged(nameof(IsEnumType));
			OnPropertyChanged(nameof(DataType));
		}
	}

	private bool _isActive = true;
	public bool IsActive
	{
		get { return _isActive; }
		set
		{
			if (_isActive == value) return;
			_isActive = value;
			OnPropertyChanged(nameof(IsActive));
		}
	}

	private string _defaultValueText = string.Empty;
	public string DefaultValueText
	{
		get => _defaultValueText;
		set
		{
			if (string.Equals(_defaultValueText, value, StringComparison.Ordinal)) return;
			_defaultValueText = value;
			OnPropertyChanged(nameof(DefaultValueText));
		}
	}

	public IEnumerable<OperjParameterDataType> DataTypes => Enum.GetValues<OperjParameterDataType>();
	public bool IsEnumType => DataType == OperjParameterDataType.Enum;
	/// <summary>
	/// Save is enabled only when both Code and Description contain non-whitespace text.
	/// </summary>
	public bool CanSave => !string.IsNullOrWhiteSpace(Code) && !string.IsNullOrWhiteSpace(Description);

	public BindableCollection<OperjParameterEnum> EnumValues { get; } = [];

	public OperjParameterEditorViewModel(IInfrastructure infr,
		DbService dbService,
		OperjParameter parameter = null)
	{
		_infr = infr;
		_dbService = dbService;
		_parameter = parameter;

		// A null parameter means create mode: the fields keep their defaults (String type, active,
		// empty text).
		if (parameter is null)
		{
			IsNewParameter = true;
			DisplayName = "Новый параметр";
			return;
		}

		// Инициализация текущих полей
		Code = parameter.Code;
		Description = parameter.Description;
		DataType = parameter.DataType;
		IsActive = parameter.IsActive;
		DefaultValueText = parameter.DefaultValue?.ToString() ?? string.Empty;
		DisplayName = $"Параметр «{parameter.Code}»";
		_initialParameterDto = parameter.MapToDto();
	}

	protected override async void OnViewLoaded(object view)
	{
		base.OnViewLoaded(view);

		try
		{
			// Entries are fetched only if the type is Enum when the view loads, so an existing
			// parameter switched to Enum later starts with an empty list.
			if (IsEnumType)
				await LoadEnumValues();

		}
		catch (Exception ex)
		{
			ShowToastError($"Ошибка загрузки значений справочника: {ex.Message}");
		}
	}

	public async void AddEnumValue()
	{
		// Code and OrderIx take the count before adding, so with two entries the new one gets "2"
		// and 2.
		EnumValues.Add(new OperjParameterEnum
		{
			Id = Guid.NewGuid(),
			Code = EnumValues.Count.ToString(),
			Label = "Новое значение",
			OrderIx = EnumValues.Count
		});
	}

	public void DeleteEnumValue(OperjParameterEnum enumValue)
		=> EnumValues.Remove(enumValue);

	public async void Save()
	{
		try
		{
			if (IsEnumType)
			{
				var invalid = EnumValues.FirstOrDefault(e => string.IsNullOrWhiteSpace(e.Label));
				if (invalid != null)
				{
					ShowToastError("Заполните подпись для всех значений справочника");
					return;
				}

				// Codes and order are rewritten from list position, so after deleting the middle
				// of "0", "1", "2" the remaining entries become "0" and "1".
				for (var i = 0; i < EnumValues.Count; i++)
				{
					EnumValues[i].Code = i.ToString();
					EnumValues[i].OrderIx = i;
				}
			}

			if (_parameter is null)
			{
				_parameter = new OperjParameter
				{
					Id = Guid.NewGuid(),
					DefaultValueJson = "null"
				};
			}

			_parameter.Code = Code;
			_parameter.Description = Description;
			_parameter.DataType = DataType;
			_parameter.IsActive = IsActive;
			_parameter.DefaultValueJson = BuildDefaultValueJson(DataType, DefaultValueText);

			var dto = _parameter.MapToDto();

			// An update returning false is treated as a missing record, so the parameter is
			// created instead; the first save of a new parameter takes this path.
			var updated = await _dbService.UpdateOperjParameter(dto);
			if (!updated)
			{
				await _dbService.CreateOperjParameter(dto);

				await OperjAudit.AddOrWarn(
					dbService: _dbService,
					entity: OperjAuditEntity.Parameter,
					entityId: _parameter.Id,
					action: "parameter_create",
					changeAfter: dto,
					comment: $"Параметр {{{_parameter.Code}}} создан",
					warn: ShowToastError);
			}
			else
			{
				await OperjAudit.AddOrWarn(
					dbService: _dbService,
					entity: OperjAuditEntity.Parameter,
					entityId: _parameter.Id,
					action: "parameter_update",
					changeBefore: _initialParameterDto,
					changeAfter: dto,
					comment: $"Параметр {{{_parameter.Code}}} изменён",
					warn: ShowToastError);
			}

			// Enum entries are saved after the parameter, using its Id as their ParameterId.
			if (IsEnumType)
				await SaveEnumValues(_parameter.Id);

			DialogResult = true;
			TryClose(true);
		}
		catch (Exception ex)
		{
			// Any exception from validation, persistence or enum sync shows a toast and keeps the
			// dialog open; steps already done are not undone here.
			ShowToastError($"Ошибка сохранения параметра: {ex.Message}");
		}
	}

	public void Cancel()
	{
		DialogResult = false;
		TryClose(false);
	}

	#region Вспомогательное

	/// <summary>
	/// Blank text becomes JSON null; anything else is wrapped in a single value property. For
	/// Number, "1,5" under a comma-decimal culture becomes {"value":1.5}; unparsable text, or any
	/// other type, is stored as a string, e.g. {"value":"abc"}.
	/// </summary>
	private static string BuildDefaultValueJson(OperjParameterDataType dataType, string text)
	{
		if (string.IsNullOrWhiteSpace(text))
			return "null";

		if (dataType == OperjParameterDataType.Number &&
			double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var num))
		{
			return JsonConvert.SerializeObject(new
			{
				value = num
			});
		}

		return JsonConvert.SerializeObject(new
		{
			value = text
		});
	}

	/// <summary>
	/// A new parameter has no stored entries; otherwise the list is replaced with the stored ones.
	/// </summary>
	private async Task LoadEnumValues()
	{
		if (_parameter is null)
			return;

		var dtos = await _dbService.GetOperjParameterEnums(_parameter.Id);
		EnumValues.Clear();
		foreach (var dto in dtos)
			EnumValues.Add(dto.MapToEntity());
	}

	/// <summary>
	/// Syncs the stored entries with the list by Id: if {A,B} are stored and {B,C} are in the list,
	/// B is updated, C added and A deleted.
	/// </summary>
	private async Task SaveEnumValues(Guid parameterId)
	{
		var existing = await _dbService.GetOperjParameterEnums(parameterId);
		var existingIds = existing.Select(e => e.Id).ToHashSet();
		var currentIds = EnumValues.Select(e => e.Id).ToHashSet();

		foreach (var v in EnumValues)
		{
			v.ParameterId = parameterId;
			if (existingIds.Contains(v.Id))
				await _dbService.UpdateOperjParameterEnum(v.MapToDto());
			else
				await _dbService.AddOperjParameterEnum(v.MapToDto());
		}

		foreach (var old in existing.Where(e => !currentIds.Contains(e.Id)))
			await _dbService.DeleteOperjParameterEnum(old.Id);
	}

	#endregion
}
