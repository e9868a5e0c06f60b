/*
 * Saves edits to map placemarks and their bindings, then announces each change on the message
 * queue. Each public operation follows the same path: it changes the in-memory placemark or
 * binding, writes the placemark to the database, publishes a matching event and returns true. Any
 * exception from the save or the publish is shown as an error toast on the owner and becomes
 * false. Binding changes go through UpdatePlacemarkWithNewProperties, which refreshes the GeoJSON
 * feature before saving it. SetOwner must be called first, because validation and error reporting
 * both go through the owner.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Util;
using Belbeno.Oik.Modules.Map.V2Model;
using Belbeno.Oik.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Map.Services
{
/// <summary>
/// Сервис для работы с метками карт - добавление/удаление/редактирование метки, добавление привязок, например операции с БД
/// </summary>
[Export(typeof(MapPlacemarkService))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class MapPlacemarkService
{
	/// <summary>
	/// Максимальное количество ТМ-привязок, которые можно вставить из буфера обмена за 1 операцию.
	/// </summary>
	public const int MaxTmBindingsPerOperation = 25;
	
	/// <summary>
	/// Used only by AddTmTagBinding, to fill in a new TM tag binding's tag properties and class
	/// data before it is stored.
	/// </summary>
	private readonly IOikDataApi _api;
	private readonly DbService _dbService;
	private readonly IMqService _mqService;

	/// <summary>
	/// Stays null until SetOwner is called, so any toast raised before then throws a
	/// NullReferenceException.
	/// </summary>
	private IMapV2Document _owner;
	
	/// <summary>
	/// Built from the constant, so with 25 the message says the clipboard holds more than 25 TM
	/// bindings and the paste was cancelled.
	/// </summary>
	public static string TooManyTmBindingsInClipboardMessage => $"В буфере обмена больше {MaxTmBindingsPerOperation} ТМ-привязок, вставка отменена";


	/// <summary>
	/// MEF supplies the three services. Because creation is NonShared, each import gets its own
	/// instance, so each owner holds a separate service.
	/// </summary>
	[ImportingConstructor]
	public MapPlacemarkService(IOikDataApi api, DbService dbService, IMqService mqService)
	{
		_api = api;
		_dbService = dbService;
		_mqService = mqService;
	}

	/// <summary>
	/// Returns this, so creating the service and assigning its owner can be chained in one
	/// expression.
	/// </summary>
	public MapPlacemarkService SetOwner(IMapV2Document owner)
	{
		_owner = owner;
		return this;
	}

	/// <summary>
	/// Inserts a new placemark as a DTO rather than as serialized GeoJSON, then announces it by id,
	/// name and layer.
	/// </summary>
	public async Task<bool> Add(MapPlacemark placemark)
	{
		try
		{
			await _dbService.AddMapPlacemark(placemark.MapToDto());
			await _mqService.PublishMapPlacemarkAdded(placemark.Id, placemark.Name, placemark.LayerName);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> UpdateName(MapPlacemark placemark, string name)
	{
		// The old name is kept so the edited event can carry both names. The new name is set
		// before the try, so it remains on the object even if saving or publishing fails.
		var oldName = placemark.Name;
		placemark.Name = name;

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			// The layer is passed as both the new and the old value because only the name changed.
			// The last flag is false here and true in Update.
			await _mqService.PublishMapPlacemarkEdited(placemark.Id, placemark.Name, placemark.LayerName, oldName, placemark.LayerName, false);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> UpdateLayer(MapPlacemark placemark, string layerName)
	{
		var oldLayerName = placemark.LayerName;
		placemark.LayerName = layerName;

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			// Mirrors UpdateName: the unchanged name fills both name slots, while the old and new
			// layer differ.
			await _mqService.PublishMapPlacemarkEdited(placemark.Id, placemark.Name, placemark.LayerName, placemark.Name, oldLayerName, false);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// Adds the binding without checking for duplicates or empty values, unlike the TM tag,
	/// document and equipment variants.
	/// </summary>
	public async Task<bool> AddTechParamBinding(MapPlacemark placemark, string name, string value)
	{
		var binding = MapPlacemarkBinding.CreateTechParam(name, value);
		placemark.Bindings.Add(binding);

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingAdded(placemark, binding);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> UpdateTechParamBinding(MapPlacemark placemark, MapPlacemarkBinding binding, string newName, string newValue)
	{
		// Both checks run before anything is changed, so a rejected edit leaves the binding
		// untouched. Input that is only whitespace counts as missing.
		if (string.IsNullOrWhiteSpace(newName))
		{
			_owner.ShowToastError("Невозможно изменить привязку - не указано наименование");
			return false;
		}

		if (string.IsNullOrWhiteSpace(newValue))
		{
			_owner.ShowToastError("Невозможно изменить привязку - не указано значение");
			return false;
		}

		var oldName = binding.Name;
		var oldValue = binding.Value;

		binding.Name = newName;
		binding.Value = newValue;

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingEdited(placemark, binding, oldName, oldValue);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> AddTmTagBinding(MapPlacemark placemark, TmAddr tmAddr)
	{
		// The duplicate check compares addresses with Equals. A repeated address is reported as an
		// info toast, not as an error.
		if (placemark.Bindings.Any(b => b.IsTmTag && b.TmTag.TmAddr.Equals(tmAddr)))
		{
			_owner.ShowToast($"Метка уже содержит адрес {tmAddr}");
			return false;
		}

		var binding = MapPlacemarkBinding.CreateTmTag(tmAddr);
		// This call is outside the try, so an exception here goes to the caller instead of
		// becoming a toast, and the binding has not been added yet.
		await _api.UpdateTagPropertiesAndClassData(binding.TmTag);

		placemark.Bindings.Add(binding);

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingAdded(placemark, binding);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> AddDocumentBinding(MapPlacemark placemark, Guid id, string name)
	{
		// Documents are matched by id only, so the same document under another name still counts
		// as a duplicate.
		if (placemark.Bindings.Any(b => b.IsDocument && b.DocumentId == id))
		{
			_owner.ShowToast("Метка уже содержит данный документ");
			return false;
		}

		var binding = MapPlacemarkBinding.CreateDocument(id, name);
		placemark.Bindings.Add(binding);

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingAdded(placemark, binding);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> UpdateDocumentBindingName(MapPlacemark placemark, MapPlacemarkBinding binding, string newName)
	{
		if (string.IsNullOrWhiteSpace(newName))
		{
			_owner.ShowToastError("Невозможно изменить привязку - не указано наименование");
			return false;
		}

		var oldName = binding.Name;
		// The old value is read through the DTO before the rename, so the edited event reports the
		// DTO value from before the change.
		var oldValue = binding.MapToDto().Value;

		binding.Name = newName;

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingEdited(placemark, binding, oldName, oldValue);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> AddEquipmentBinding(MapPlacemark placemark, Guid id, string name)
	{
		if (placemark.Bindings.Any(b => b.IsEquipment && b.EquipmentId == id))
		{
			_owner.ShowToast("Метка уже содержит данное оборудование");
			return false;
		}

		var binding = MapPlacemarkBinding.CreateEquipment(id, name);
		placemark.Bindings.Add(binding);

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingAdded(placemark, binding);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> UpdateEquipmentBindingName(MapPlacemark placemark, MapPlacemarkBinding binding, string newName)
	{
		if (string.IsNullOrWhiteSpace(newName))
		{
			_owner.ShowToastError("Невозможно изменить привязку - не указано наименование");
			return false;
		}

		var oldName = binding.Name;
		var oldValue = binding.MapToDto().Value;

		binding.Name = newName;

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingEdited(placemark, binding, oldName, oldValue);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	/// <param name="name">Название привязки</param>
	public async Task<bool> AddProcessBinding(MapPlacemark placemark, string name, string filename, string arguments)
	{
		// Filename and arguments are stored joined into one value. Nothing is validated when the
		// binding is added.
		string rawProcessValue = ProcessUtil.JoinFilenameArguments(filename, arguments);
		var binding = MapPlacemarkBinding.CreateProcess(name, rawProcessValue);
		placemark.Bindings.Add(binding);

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingAdded(placemark, binding);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> UpdateProcessBinding(MapPlacemark placemark, MapPlacemarkBinding binding, string newName, string newFilename, string newArguments)
	{
		if (string.IsNullOrWhiteSpace(newName))
		{
			_owner.ShowToastError("Невозможно изменить привязку - не указано наименование");
			return false;
		}
		
		// Only the name and the filename are required. Empty arguments are allowed and are passed
		// to the join as given.
		if (string.IsNullOrWhiteSpace(newFilename))
		{
			_owner.ShowToastError("Невозможно изменить привязку - не указано имя программы/файла");
			return false;
		}
		
		var oldName = binding.Name;
		// The old value is also the joined string, so the edited event carries the joined forms
		// for both old and new.
		var oldValue = binding.Value;

		binding.Name = newName;
		binding.Value = ProcessUtil.JoinFilenameArguments(newFilename, newArguments);

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingEdited(placemark, binding, oldName, oldValue);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> DeleteBinding(MapPlacemark placemark, MapPlacemarkBinding binding)
	{
		// The binding is removed before the try, and the removal event reads its data from the
		// removed object.
		placemark.Bindings.Remove(binding);

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			await PublishBindingRemoved(placemark, binding);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// Удалить все привязки с метки карт
	/// </summary>
	public async Task<bool> DeleteAllBindings(MapPlacemark placemark)
	{
		placemark.Bindings.Clear();

		try
		{
			await UpdatePlacemarkWithNewProperties(placemark);
			// Sends one bulk event instead of one removal event per binding, so listeners are not
			// told which bindings were cleared.
			await _mqService.PublishMapPlacemarkBindingsRemovedAll(placemark.Id, placemark.Name, placemark.LayerName);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}
		
		
	public async Task<bool> Update(MapPlacemark placemark)
	{
		try
		{
			// Serializes the feature as it is, without calling
			// UpdatePlacemarkFeatureWithProperties. Name and layer are sent unchanged as both old
			// and new, with the flag set to true.
			await _dbService.UpdateMapPlacemark(placemark.Id, MapGeoJsonUtil.SerializePlacemarkFeature(placemark));
			await _mqService.PublishMapPlacemarkEdited(placemark.Id, placemark.Name, placemark.LayerName, placemark.Name, placemark.LayerName, true);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	public async Task<bool> Delete(MapPlacemark placemark)
	{
		try
		{
			// Deletes by id only. The event still carries the name and layer read from the
			// in-memory object.
			await _dbService.DeleteMapPlacemark(placemark.Id);
			await _mqService.PublishMapPlacemarkRemoved(placemark.Id, placemark.Name, placemark.LayerName);
			return true;
		}
		catch (Exception e)
		{
			_owner.ShowToastError("Ошибка: " + e.Message);
			return false;
		}
	}

	private async Task PublishBindingAdded(MapPlacemark placemark, MapPlacemarkBinding binding)
	{
		// Each binding event sends the binding type as its integer value, the display name, and
		// the value taken from the binding's DTO.
		var dto = binding.MapToDto();
		await _mqService.PublishMapPlacemarkBindingAdded(placemark.Id, placemark.Name, (int)binding.Type, binding.NameToDisplay, dto.Value);
	}
	
	private async Task PublishBindingEdited(MapPlacemark placemark, MapPlacemarkBinding binding, string oldName, string oldValue)
	{
		var dto = binding.MapToDto();
		// The new name sent is NameToDisplay, while oldName is whatever the caller captured; every
		// caller in this class passes the raw Name.
		await _mqService.PublishMapPlacemarkBindingEdited(placemark.Id, placemark.Name, (int)binding.Type, binding.NameToDisplay, dto.Value, oldName, oldValue);
	}

	private async Task PublishBindingRemoved(MapPlacemark placemark, MapPlacemarkBinding binding)
	{
		var dto = binding.MapToDto();
		await _mqService.PublishMapPlacemarkBindingRemoved(placemark.Id, placemark.Name, (int)binding.Type, binding.NameToDisplay, dto.Value);
	}

	/// <summary>Обновить GeoJSON у метки карт в БД (после изменения какой-нибудь привязки элемента карты)</summary>
	private async Task UpdatePlacemarkWithNewProperties(MapPlacemark placemark)
	{
		// The feature is updated before it is serialized, because the database receives only the
		// serialized feature. Exceptions from either step go to the calling operation's catch.
		MapGeoJsonUtil.UpdatePlacemarkFeatureWithProperties(placemark);
		await _dbService.UpdateMapPlacemark(placemark.Id, MapGeoJsonUtil.SerializePlacemarkFeature(placemark));
	}
}
}
