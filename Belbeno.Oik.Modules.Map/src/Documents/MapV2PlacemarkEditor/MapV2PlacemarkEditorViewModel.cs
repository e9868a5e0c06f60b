/*
 * Backs the modal editor for a single map placemark: it shows the placemark's name, layer and
 * bindings, and turns user actions into calls on MapPlacemarkService. Callers must call SetOwner
 * and then SetInput before any action, because the actions dereference both the owner map document
 * and the placemark. Each action follows one path. It gathers input through an owner-provided
 * modal dialog, a prompt or the clipboard. It then calls the service, and on a true result
 * rebuilds the five typed binding collections from Placemark.Bindings and shows a toast. The
 * clipboard copy and paste methods exchange bindings as a JSON array of binding DTOs.
 */
using Caliburn.Micro;
using System.ComponentModel.Composition;
using Belbeno.Oik.Modules.Map.V2Model;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Services;
using System.Collections.Generic;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Tm.Interfaces;
using Newtonsoft.Json;
using AppBaseNs.Interfaces;
using System.Linq;
using AppBaseNs;
using AppBaseNs.ShellServices;
using System;
using System.Windows;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
	/// <summary>
	/// Registered as a regular document factory, exported through its interface and created per
	/// import (NonShared), so each editor gets its own placemark state.
	/// </summary>
	[RegularDocument(
		FactoryId = 1216,
		DocumentType = typeof(IMapV2PlacemarkEditorDocument),
		FactoryName = "Метка карты")]
	[Export(typeof(IMapV2PlacemarkEditorDocument))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class MapV2PlacemarkEditorViewModel : Document, IMapV2PlacemarkEditorDocument
	{
		/// <summary>
		/// Used both to build the nested editor dialogs through IoC and to reach DbService for
		/// document and equipment lookups.
		/// </summary>
		private readonly IInfrastructure _infr;

		private readonly MapPlacemarkService _placemarkService;

		/// <summary>
		/// Supplies the modal service, toasts and layer operations; null until SetOwner runs.
		/// </summary>
		private IMapV2Document? _owner;

		/// <summary>
		/// The edited placemark; its Bindings list is the source from which ReInitBindings fills
		/// the typed collections.
		/// </summary>
		private MapPlacemark? _placemark;
		private string _placemarkName = string.Empty;
		private string _placemarkLayerName = string.Empty;


		/// <summary>
		/// MEF passes the infrastructure and the placemark service in; owner and placemark arrive
		/// later through the fluent setters.
		/// </summary>
		[ImportingConstructor]
		public MapV2PlacemarkEditorViewModel(
			IInfrastructure infr,
			MapPlacemarkService placemarkService)
		{
			_infr = infr;
			_placemarkService = placemarkService;
		}


		/// <summary>
		/// The same owner is also handed to the service. Returning this lets a caller chain
		/// SetOwner(...).SetInput(...).
		/// </summary>
		public IMapV2PlacemarkEditorDocument SetOwner(IMapV2Document owner)
		{
			_owner = owner;
			_placemarkService.SetOwner(owner);

			return this;
		}


		/// <summary>
		/// Placemark must be assigned before ReInitBindings, which reads Placemark.Bindings. The
		/// name and layer are copied into their own properties so the view can show them and they
		/// can be refreshed after edits.
		/// </summary>
		public IMapV2PlacemarkEditorDocument SetInput(MapPlacemark placemark)
		{
			Placemark = placemark;

			PlacemarkName = placemark.Name;
			PlacemarkLayerName = placemark.LayerName;

			ReInitBindings();

			return this;
		}


		private MapPlacemark? Placemark
		{
			get => _placemark;
			set
			{
				// Skipping an equal value avoids raising change notifications when the same
				// placemark is set again.
				if (Equals(_placemark, value))
					return;

				_placemark = value;
				// HasAnyBindings reads through Placemark, so it has to be re-announced when the
				// placemark changes.
				NotifyOfPropertyChange(() => HasAnyBindings);
				NotifyOfPropertyChange(() => Placemark);
			}
		}
		/// <summary>
		/// Rebuilds every typed list from scratch rather than patching it, so the lists always
		/// mirror Placemark.Bindings after any service change. Each list uses its own filter. A
		/// binding with none of the five flags set appears in no list.
		/// </summary>
		private void ReInitBindings()
		{
			TechParams.Clear();
			TmTags.Clear();
			Documents.Clear();
			Equipment.Clear();
			Processes.Clear();

			TechParams.AddRange(Placemark!.Bindings.Where(b => b.IsTechParam));
			TmTags.AddRange(Placemark!.Bindings.Where(b => b.IsTmTag));
			Documents.AddRange(Placemark!.Bindings.Where(b => b.IsDocument));
			Equipment.AddRange(Placemark!.Bindings.Where(b => b.IsEquipment));
			Processes.AddRange(Placemark!.Bindings.Where(b => b.IsProcess));

			// Raised here because adds and deletes change the binding count without replacing the
			// placemark.
			NotifyOfPropertyChange(() => HasAnyBindings);
		}


		public string PlacemarkName
		{
			get => _placemarkName;
			private set
			{
				// The ordinal comparison means a change in letter case alone still counts as a new
				// name and raises a notification.
				if (string.Equals(_placemarkName, value, StringComparison.Ordinal))
					return;

				_placemarkName = value;
				NotifyOfPropertyChange(() => PlacemarkName);
			}
		}
		public async void UpdateName()
		{
			string newName = string.Empty;
			// The prompt reports the entered text through the callback and returns false when
			// cancelled. It is pre-filled with the current name.
			if (!await _owner!.PrepareModalService().TryPromptAsync(
				result => newName = result,
				title: "Укажите новое наименование метки на карте",
				okButtonContent: "Изменить наименование",
				input: Placemark!.Name))
				return;

			var isSuccess = await _placemarkService.UpdateName(Placemark, newName);
			if (isSuccess)
			{
				// The name is read back from Placemark rather than taken from newName, so the
				// display shows whatever the placemark holds after the service call.
				PlacemarkName = Placemark.Name;

				// Updates the text of the label already drawn on the map, so it changes without
				// redrawing the placemarks.
				if (Placemark.VisualLabel is not null)
					Placemark.VisualLabel.Text = PlacemarkName;

				_owner.ShowToast("Наименование метки на карте изменено");
			}
		}


		public string PlacemarkLayerName
		{
			get => _placemarkLayerName;
			private set
			{
				if (string.Equals(_placemarkLayerName, value, StringComparison.Ordinal))
					return;

				_placemarkLayerName = value;
				NotifyOfPropertyChange(() => PlacemarkLayerName);
			}
		}
		public async void DeleteAllBindings()
		{
			// Returns before asking for confirmation when there is nothing to delete.
			if (!HasAnyBindings)
				return;

			if (!await _owner!.PrepareModalService().ConfirmAsync(
					$"Подтвердите удаление всех привязок метки. Восстановить их будет невозможно",
					"Удалить все привязки метки"))
				return;

			var isSuccess = await _placemarkService.DeleteAllBindings(Placemark!);
			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Все привязки метки удалены");
			}
		}


		public async void UpdateLayer()
		{
			// The layer dialog is seeded with the owner's current layers so the user can pick an
			// existing one.
			var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorLayerDocument>();
			doc.SetKnownLayers(_owner!.GetLayers());

			if (!await _owner.PrepareModalService().ShowAsync(doc, "Изменение слоя метки"))
				return;

			// A confirmed dialog without a value is treated as an error and makes no service call.
			if (string.IsNullOrEmpty(doc.Value))
			{
				_owner.ShowToastError("Системная ошибка изменения слоя метки");

				return;
			}

			var isSuccess = await _placemarkService.UpdateLayer(Placemark!, doc.Value);
			if (isSuccess)
			{
				PlacemarkLayerName = Placemark!.LayerName;
				// Lets the owner set up the placemark's layer, which may be new, before the
				// placemarks are redrawn.
				_owner.InitLayerFromPlacemark(Placemark);
				_owner.RefreshVisualPlacemarks();
				_owner.ShowToast("Слой метки на карте изменен");
			}
		}


		public async void AddTechParamBinding()
		{
			var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorTechParamDocument>();
			// Add mode starts the tech-param dialog empty. Name and Value are read from it after
			// confirmation.
			doc.Mode = MapBindingEditorMode.Add;

			if (!await _owner!.PrepareModalService().ShowAsync(doc, "Добавление технических данных"))
				return;

			var isSuccess = await _placemarkService.AddTechParamBinding(
				Placemark!,
				doc.Name,
				doc.Value);

			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка добавлена");
			}
		}
		public async void UpdateTechParamBinding(MapPlacemarkBinding binding)
		{
			var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorTechParamDocument>();
			// Update mode pre-fills the dialog with the binding's current name and value. The
			// original binding is passed to the service so it can identify which entry to change.
			doc.Mode = MapBindingEditorMode.Update;
			doc.Name = binding.Name;
			doc.Value = binding.Value;

			if (!await _owner!.PrepareModalService().ShowAsync(doc, "Изменение технических данных"))
				return;

			var isSuccess = await _placemarkService.UpdateTechParamBinding(Placemark!, binding, doc.Name, doc.Value);
			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка изменена");
			}
		}


		public async void AddTmTagBinding()
		{
			List<TmAddr>? tmAddrList = null;
			// The prompt can return one TM address or a list of them. The callback stores the list
			// in tmAddrList, which is non-null once the prompt succeeds.
			if (!await _owner!.PrepareModalService().TryPromptTmAddrOrListAsync(
				result => tmAddrList = result,
				title: "Введите ТМ-адрес телепараметра",
				okButtonContent: "Добавить к метке"))
				return;

			var somethingAdded = false;
			// Adds each address separately. A single toast and refresh follow if at least one add
			// succeeded, so failed addresses in a list are skipped silently.
			foreach (var tmAddr in tmAddrList!)
			{
				var isSuccess = await _placemarkService.AddTmTagBinding(
					Placemark!,
					tmAddr);

				if (isSuccess)
					somethingAdded = true;
			}

			if (somethingAdded)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка добавлена");
			}
		}
		public async void AddTmTagBindingFromClipboard()
		{
			var clipboardText = Clipboard.GetText();
			// Accepts only text that parses as a whole as one TM address. Anything else ends with
			// an error toast.
			if (!TmAddr.TryParse(clipboardText, out var tmAddr))
			{
				_owner!.ShowToastError("Буфер обмена не содержит ТМ-адрес");
				return;
			}

			var isSuccess = await _placemarkService.AddTmTagBinding(Placemark!, tmAddr);
			if (isSuccess)
			{
				ReInitBindings();
				_owner!.ShowToast("Привязка добавлена");
			}
		}



		public async void AddDocumentBinding()
		{
			// The catalog is loaded before the picker opens so the dialog can list every document.
			var documents = await _infr.DbService.GetDocumentsCatalog();
			Guid selectedId = Guid.Empty;
			if (!await _owner!.PrepareModalService().TrySelectDocumentAsync(
				(id, _) => selectedId = id,
				new SelectDocumentOptions
				{
					Title = "Добавление документа",
					OkButtonContent = "Добавить к метке",
					Documents = documents,
				}))
				return;

			// A confirmed selection that still holds Guid.Empty means no id came back from the
			// picker.
			if (selectedId == Guid.Empty)
			{
				_owner.ShowToastError("Системная ошибка выбора документа");
				return;
			}

			// The document is fetched again by id to get its current name for the binding and to
			// reject ids the database no longer has.
			var document = await _infr.DbService.GetDocument(selectedId);
			if (document is null)
			{
				_owner.ShowToastError("Невозможно добавить привязку - документ не найден в базе");
				return;
			}

			var isSuccess = await _placemarkService.AddDocumentBinding(
					Placemark!,
					selectedId,
					document.Name!);

			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка добавлена");
			}
		}
		public async void AddDocumentBindingFromClipboard()
		{
			var clipboardText = Clipboard.GetText();
			// The clipboard must hold a GUID that is looked up as a document id. The binding takes
			// its name from the database record.
			if (!Guid.TryParse(clipboardText, out Guid documentId))
			{
				_owner!.ShowToast("Буфер обмена не содержит идентификатор документа");
				return;
			}

			var document = await _infr.DbService.GetDocument(documentId);
			if (document is null)
			{
				_owner!.ShowToastError("Невозможно добавить привязку - документ не найден в базе");
				return;
			}

			var isSuccess = await _placemarkService.AddDocumentBinding(
				Placemark!,
				documentId,
				document.Name!);

			if (isSuccess)
			{
				ReInitBindings();
				_owner!.ShowToast("Привязка добавлена");
			}
		}
		public async void UpdateDocumentBindingName(MapPlacemarkBinding binding)
		{
			string newName = string.Empty;
			if (!await _owner!.PrepareModalService().TryPromptAsync(
				result => newName = result,
				title: "Укажите новое наименование документа",
				okButtonContent: "Изменить наименование",
				input: binding.Name))
				return;

			var isSuccess = await _placemarkService.UpdateDocumentBindingName(Placemark!, binding, newName);
			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка изменена");
			}
		}


		public async void AddEquipmentBinding()
		{
			string tobAddrString = string.Empty;
			if (!await _owner!.PrepareModalService().TryPromptAsync(
				result => tobAddrString = result,
				title: "Введите адрес модели",
				okButtonContent: "Добавить к метке"))
				return;

			// The entered model address is parsed as a Tob, and only its CimGuid is kept as the
			// equipment id.
			if (!Tob.TryParse(tobAddrString, out var tob))
			{
				_owner.ShowToast("Некорректный адрес модели");
				return;
			}

			var equipmentId = tob.CimGuid;
			// If the database has no name for that equipment, the generic label "Оборудование" is
			// used instead.
			var equipmentName = await _infr.DbService.GetCimEquipmentName(equipmentId) ?? "Оборудование";

			var isSuccess = await _placemarkService.AddEquipmentBinding(
				Placemark!,
				equipmentId,
				equipmentName);

			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка добавлена");
			}
		}
		public async void AddEquipmentBindingFromClipboard()
		{
			var clipboardText = Clipboard.GetText();
			// Follows the same path as AddEquipmentBinding, with the clipboard text in place of
			// the prompt.
			if (!Tob.TryParse(clipboardText, out var tob))
			{
				_owner!.ShowToast("Буфер обмена не содержит адрес модели");
				return;
			}

			var equipmentId = tob.CimGuid;
			var equipmentName = await _infr.DbService.GetCimEquipmentName(equipmentId) ?? "Оборудование";

			var isSuccess = await _placemarkService.AddEquipmentBinding(
				Placemark!,
				equipmentId,
				equipmentName);

			if (isSuccess)
			{
				ReInitBindings();
				_owner!.ShowToast("Привязка добавлена");
			}
		}
		public async void UpdateEquipmentBindingName(MapPlacemarkBinding binding)
		{
			string newName = string.Empty;
			if (!await _owner!.PrepareModalService().TryPromptAsync(
				result => newName = result,
				title: "Укажите новое наименование оборудования",
				okButtonContent: "Изменить наименование",
				input: binding.Name))
				return;

			var isSuccess = await _placemarkService.UpdateEquipmentBindingName(Placemark!, binding, newName);
			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка изменена");
			}
		}


		public async void AddProcessBinding()
		{
			var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorProcessDocument>();
			// In Add mode the process dialog collects a name, an executable file name and its
			// arguments as separate fields.
			doc.Mode = MapBindingEditorMode.Add;

			if (!await _owner!.PrepareModalService().ShowAsync(doc, "Добавление привязки запуска программы"))
				return;

			var isSuccess = await _placemarkService.AddProcessBinding(
				Placemark!,
				doc.Name,
				doc.ProcessFilename,
				doc.ProcessArguments);

			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка добавлена");
			}
		}
		public async void UpdateProcessBinding(MapPlacemarkBinding binding)
		{
			// A process binding stores the file name and arguments in one Value string. Here they
			// are split so the dialog can edit each field, and the service receives them as
			// separate values again.
			var (processFilename, processArguments) = ProcessUtil.SplitFilenameArguments(binding.Value);

			var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorProcessDocument>();
			doc.Mode = MapBindingEditorMode.Update;
			doc.Name = binding.Name;
			doc.ProcessFilename = processFilename;
			doc.ProcessArguments = processArguments;

			if (!await _owner!.PrepareModalService().ShowAsync(doc, "Изменение данных привязки запуска программ"))
				return;

			var isSuccess = await _placemarkService.UpdateProcessBinding(
				Placemark!,
				binding,
				doc.Name,
				doc.ProcessFilename,
				doc.ProcessArguments);

			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка изменена");
			}
		}

		public async void DeleteBinding(MapPlacemarkBinding? binding)
		{
			// A null binding is ignored before any confirmation dialog is shown.
			if (binding is null)
				return;

			if (!await _owner!.PrepareModalService().ConfirmAsync(
				"Подтвердите удаление привязки \"" + binding.NameToDisplay + "\"",
				"Удалить"))
				return;

			var isSuccess = await _placemarkService.DeleteBinding(Placemark!, binding);
			if (isSuccess)
			{
				ReInitBindings();
				_owner.ShowToast("Привязка удалена");
			}
		}



		/// <summary>
		/// These five collections are the view's binding lists. Only ReInitBindings refills them,
		/// and always from Placemark.Bindings.
		/// </summary>
		public IObservableCollection<MapPlacemarkBinding> TechParams { get; } = new BindableCollection<MapPlacemarkBinding>();
		public IObservableCollection<MapPlacemarkBinding> TmTags { get; } = new BindableCollection<MapPlacemarkBinding>();
		public IObservableCollection<MapPlacemarkBinding> Documents { get; } = new BindableCollection<MapPlacemarkBinding>();
		public IObservableCollection<MapPlacemarkBinding> Equipment { get; } = new BindableCollection<MapPlacemarkBinding>();
		public IObservableCollection<MapPlacemarkBinding> Processes { get; } = new BindableCollection<MapPlacemarkBinding>();

		

		/// <summary>
		/// Tries the clipboard text against four formats in order: a JSON array of binding DTOs, a
		/// single GUID taken as an equipment id, a single TM address, and finally a list of TM
		/// addresses. The first format that matches decides the path. totalAdded counts only
		/// successful service calls.
		/// </summary>
		public async void AddAllBindingsFromClipboard()
		{
			var totalAdded = 0;

			// TrimEnd drops trailing whitespace and line breaks, so copied text ending in "\r\n"
			// parses as a single value and does not add an empty piece to the split below.
			var clipboardText = Clipboard.GetText().TrimEnd();
			if (StringUtil.IsProbablyJson(clipboardText))
			{
				try
				{
					// Each DTO is rebuilt as a binding and routed by its type to the matching add
					// method. TmTag, Document and Equipment entries that lack their key are
					// skipped. Types not listed here add nothing.
					var dtos = JsonConvert.DeserializeObject<List<MapPlacemarkBindingDto>>(clipboardText)!;
					foreach (var dto in dtos)
					{
						var binding = MapPlacemarkBinding.CreateFromDto(dto);

						switch (binding.Type)
						{
							case MapPlacemarkBindingType.TechParam:
								totalAdded += (await _placemarkService.AddTechParamBinding(
										Placemark!,
										binding.Name,
										binding.Value))
									? 1
									: 0;
								break;

							case MapPlacemarkBindingType.TmTag:
								if (binding.TmTag is not null)
								totalAdded += (await _placemarkService.AddTmTagBinding(
										Placemark!,
										binding.TmTag!.TmAddr))
									? 1
									: 0;
								break;

							case MapPlacemarkBindingType.Document:
								if (binding.DocumentId is not null)
								totalAdded += (await _placemarkService.AddDocumentBinding(
										Placemark!,
										binding.DocumentId!.Value,
										binding.Name!))
									? 1
									: 0;
								break;

							case MapPlacemarkBindingType.Equipment:
								if (binding.EquipmentId is not null)
								totalAdded += (await _placemarkService.AddEquipmentBinding(
										Placemark!,
										binding.EquipmentId!.Value,
										binding.Name!))
									? 1
									: 0;
								break;

							case MapPlacemarkBindingType.Process:
								// The stored process Value is split back into file name and
								// arguments, mirroring UpdateProcessBinding.
								var (processFilename, processArguments) = ProcessUtil.SplitFilenameArguments(binding.Value);

								totalAdded += (await _placemarkService.AddProcessBinding(
										Placemark!,
										binding.Name!,
										processFilename,
										processArguments))
									? 1
									: 0;
								break;
						}
					}
				}
				catch (Exception)
				{
					_owner!.ShowToastError("Неизвестный формат буфера обмена для вставки привязок");

					return;
				}
			}
			else if (Guid.TryParse(clipboardText, out Guid equipmentId))
			{
				totalAdded += (await _placemarkService.AddEquipmentBinding(
						Placemark!,
						equipmentId,
                        "Оборудование"))
					? 1
					: 0;
			}
			else if (TmAddr.TryParse(clipboardText, out TmAddr tmAddr))
			{
				totalAdded += (await _placemarkService.AddTmTagBinding(
						Placemark!,
						tmAddr))
					? 1
					: 0;
			}
			else
			{
				// Splits on commas and CRLF. For example, "a,b\r\nc" gives three pieces, each
				// tried as a TM address. A piece that fails to parse or fails to add is skipped
				// and not counted.
				foreach (var individual in clipboardText.Split(new string[] { ",", "\r\n" }, StringSplitOptions.None))
				{
					var parseSuccess = TmAddr.TryParse(individual, out TmAddr tmAddr2);
					if (parseSuccess)
						parseSuccess = await _placemarkService.AddTmTagBinding(
							Placemark!,
							tmAddr2);

					if (parseSuccess)
						++totalAdded;
				}
			}

			// With nothing added, the collections are left as they are and only a notice is shown.
			if (totalAdded == 0)
			{
				_owner!.ShowToast("Не добавлено ни одной привязки");

				return;
			}

			ReInitBindings();
			_owner!.ShowToast($"Привязки (всего {totalAdded}) добавлены");

		}
		public void CopyToClipboardAllBindings()
		{
			if (!HasAnyBindings)
				return;

			// Serializes every binding as a DTO in a JSON array. This is the same shape
			// AddAllBindingsFromClipboard deserializes, so copied bindings can be pasted onto
			// another placemark.
			var dtos = Placemark!.Bindings.Select(b => b.MapToDto());
			Clipboard.SetText(JsonConvert.SerializeObject(dtos));
			_owner!.ShowToast("Привязки скопированы в буфер обмена");
		}



		/// <summary>
		/// A click outside the dialog does not close the editor, so it closes only through its own
		/// controls.
		/// </summary>
		public override DialogOptions GetDialogOptions()
	{
		return new DialogOptions(DialogHeaderType.Modern, false)
		{
			CloseWhenClickOutside = false
		};
	}


        /// <summary>
        /// Counts all of the placemark's bindings, not just those shown in the five typed lists.
        /// </summary>
        public bool HasAnyBindings => Placemark!.Bindings.Count > 0;
    }
}
