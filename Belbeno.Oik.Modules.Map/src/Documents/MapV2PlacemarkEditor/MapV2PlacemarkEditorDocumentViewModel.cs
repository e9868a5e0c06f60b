/*
 * Edits a single map placemark: its name, its layer, and its bindings to technical parameters,
 * telemetry tags, documents, equipment and program launches. The container creates a new instance
 * for each request. The caller must call SetOwner, then optionally SetTechParamsOnly, then
 * SetInput before any command runs. Commands use the owner map document for dialogs and toasts,
 * and they read and change the placemark passed to SetInput. Each command takes input from a modal
 * dialog or from the clipboard and hands the change to MapPlacemarkService. When the service
 * reports success, ReInitBindings rebuilds the five per-type collections from the placemark.
 * Tech-params-only mode makes most commands return at once.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Services;
using Belbeno.Oik.Modules.Map.V2Model;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
    // для автопоиска в плагинах
    [RegularDocument(FactoryId = FactoryIds.MapV2PlacemarkEditorDocument,
       DocumentType = typeof(IMapV2PlacemarkEditorDocument),
       FactoryName = "Метка карты")]

    // для контейнера
    [Export(typeof(IMapV2PlacemarkEditorDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MapV2PlacemarkEditorDocumentViewModel : Document, IMapV2PlacemarkEditorDocument
    {
      #region Поля

        /// <summary>
        /// Only SetTechParamsOnly turns this on. Once set, most commands return immediately.
        /// Renaming the placemark, adding or changing a technical parameter, and deleting a single
        /// binding remain available.
        /// </summary>
        private bool _isTechParamsOnlyMode;

        /// <summary>
        /// Supplies the database service, the CIM model used for equipment names, and the factory
        /// that creates the nested editor dialogs.
        /// </summary>
        private readonly IInfrastructure _infr;
        /// <summary>
        /// Persists every binding, name and layer change. Each call returns true when the change
        /// was applied, and only then does the view get refreshed.
        /// </summary>
        private readonly MapPlacemarkService _placemarkService;

        /// <summary>
        /// Документ создавший редактор
        /// </summary>
        private IMapV2Document _owner;

        /// <summary>
        /// Отображаемая метка карты
        /// </summary>
        private MapPlacemark _placemark;

        /// <summary>
        /// Наименование метки на карте
        /// </summary>
        private string _placemarkName;

        /// <summary>
        /// Имя слоя метки на карте
        /// </summary>
        private string _placemarkLayerName;

      #endregion

      #region Команды

        /// <summary>
        /// Reads the clipboard text with trailing whitespace trimmed and tries four formats in
        /// order: a JSON array of binding DTOs, a single GUID, a single TM address, or a list of TM
        /// addresses. The first format that matches decides how bindings are added. A GUID is
        /// treated as an equipment id here, not as a document id.
        /// </summary>
        public async void AddAllBindingsFromClipboard()
        {
            if (IsTechParamsOnlyMode)
                return;

            // Counts only the bindings the service accepted. It decides the final toast and
            // whether the collections get rebuilt.
            var totalAdded = 0;
            var lines = Clipboard.GetText().TrimEnd();
            if (lines.IsProbablyJson())
            {
                try
                {
                    // Expects the same array shape that CopyToClipboardAllBindings writes, so
                    // bindings copied from one editor can be pasted into another.
                    var bindingsDto = JsonConvert.DeserializeObject<List<MapPlacemarkBindingDto>>(lines);

                    // проверка на количество привязок ТМ-телепараметров в буфере не выше лимита
                    const int maxTmTagBindings = 25;
                    // The limit applies only to TM tag entries. For example, 30 technical
                    // parameters plus 20 TM tags pass, but 26 TM tags reject the whole paste
                    // before anything is added.
                    var totalTmTagBindingCount = bindingsDto.Count(d => d.Type == MapPlacemarkBindingType.TmTag);
                    if (totalTmTagBindingCount > maxTmTagBindings)
                    {
                        _owner.ShowToastError(MapPlacemarkService.TooManyTmBindingsInClipboardMessage);
                        return;
                    }

                    // тогда добавляем привязки из буфера
                    foreach (var dto in bindingsDto)
                    {
                        // Each DTO is converted to an entity first, and its Type selects which
                        // service call receives it. Types not listed in the switch are skipped
                        // without counting.
                        var binding = dto.MapToEntity();
                        switch (binding.Type)
                        {
                            case MapPlacemarkBindingType.TechParam:
                                if (await _placemarkService.AddTechParamBinding(Placemark, binding.Name, binding.Value)) totalAdded++;
                                break;
                            case MapPlacemarkBindingType.TmTag:
                                // Entries that lack the field their type requires (TM address,
                                // document id or equipment id) are skipped silently.
                                if (binding.TmTag != null)
                                    if (await _placemarkService.AddTmTagBinding(Placemark, binding.TmTag.TmAddr)) totalAdded++;
                                break;
                            case MapPlacemarkBindingType.Document:
                                if (binding.DocumentId.HasValue)
                                    if (await _placemarkService.AddDocumentBinding(Placemark, binding.DocumentId.Value, binding.Name)) totalAdded++;
                                break;
                            case MapPlacemarkBindingType.Equipment:
                                if (binding.EquipmentId.HasValue)
                                    if (await _placemarkService.AddEquipmentBinding(Placemark, binding.EquipmentId.Value,
                                        !string.IsNullOrEmpty(binding.Name) ? binding.Name : GetEquipmentName(binding.EquipmentId.Value))) totalAdded++;
                                break;
                            case MapPlacemarkBindingType.Process:
                                // The stored value holds the file name and arguments together. It
                                // is split so the service receives them separately, matching how
                                // AddProcessBinding passes dialog fields.
                                var fileArgs = ProcessUtil.SplitFilenameArguments(binding.Value);

                                if (await _placemarkService.AddProcessBinding(Placemark, binding.Name, filename: fileArgs.Filename, arguments: fileArgs.Arguments)) totalAdded++;
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // This also catches exceptions thrown by the service during the loop. Bindings
                    // added before such an exception stay added, but the method returns without
                    // calling ReInitBindings.
                    _owner.ShowToastError("Неизвестный формат буфера обмена для вставки привязок");
                    return;
                }
            }
            else if (Guid.TryParse(lines, out var equipmentId))
            {
                if (await _placemarkService.AddEquipmentBinding(Placemark, equipmentId, GetEquipmentName(equipmentId))) totalAdded++;
            }
            else if (TmAddr.TryParse(lines, out var tmAddrParsed, TmType.Tm))
            {
                if (await _placemarkService.AddTmTagBinding(Placemark, tmAddrParsed)) totalAdded++;
            }
            else
            {
                // Splits on commas and on CRLF line breaks and drops empty or whitespace-only
                // pieces. For example, "a,b\r\n\r\nc," yields three entries.
                var tmAddrsArray = lines.Split([",", "\r\n"], StringSplitOptions.None)
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .ToArray();

                // проверка на количество привязок ТМ-адресов в буфере не выше лимита
                const int maxTmAddrBindings = 25;
                // The limit counts raw entries before parsing. So 26 entries, even if some are not
                // valid addresses, are rejected as a whole.
                if (tmAddrsArray.Length > maxTmAddrBindings)
                {
                    _owner.ShowToastError(MapPlacemarkService.TooManyTmBindingsInClipboardMessage);
                    return;
                }

                // тогда добавляем привязки из буфера
                foreach (var tmAddrStr in tmAddrsArray)
                {
                    // Entries that do not parse as a TM address are skipped without any message.
                    if (TmAddr.TryParse(tmAddrStr, out var tmAddr, TmType.Tm))
                    {
                        if (await _placemarkService.AddTmTagBinding(Placemark, tmAddr)) 
                            totalAdded++;
                    }
                }
            }


            // обновляем данные
            if (totalAdded == 0)
            {
                // Reached when the clipboard matched no format as well as when every attempted add
                // was refused by the service.
                _owner.ShowToast("Не добавлено ни одной привязки");
                return;
            }

            // Rebuilds the collections only when at least one binding was added.
            ReInitBindings();

            _owner.ShowToast($"Привязки (всего {totalAdded}) добавлены");
        }

        /// <summary>
        /// Does nothing in tech-params-only mode or when the placemark has no bindings. In that
        /// case the clipboard is left untouched and no toast appears.
        /// </summary>
        public void CopyToClipboardAllBindings()
        {
            if (IsTechParamsOnlyMode) return;

            if (!HasAnyBindings)
                return;

            // Serializes all bindings of every type as a DTO array, which is the format
            // AddAllBindingsFromClipboard reads back.
            Clipboard.SetText(JsonConvert.SerializeObject(Placemark.Bindings.Select(b => b.MapToDto())));
            _owner.ShowToast("Привязки скопированы в буфер обмена");
        }

        #endregion
        
        #region Свойства

        public override DialogOptions GetDialogOptions()
        {
            // Lets a click outside the dialog close the editor.
            return new DialogOptions { CloseWhenClickOutside = true, };
        }

        /// <summary>
        /// Флаг работы документа только в режиме редактирования тех-параметров
        /// </summary>
        public bool IsTechParamsOnlyMode
        {
            get => _isTechParamsOnlyMode;

            set
            {
                // Setting the same value again raises no change notification.
                if (_isTechParamsOnlyMode == value)
                    return;

                _isTechParamsOnlyMode = value;
                OnPropertyChanged(nameof(IsTechParamsOnlyMode));
            }
        }

        /// <summary>
        /// Отображаемая метка карты
        /// </summary>
        private MapPlacemark Placemark
        {
            get => _placemark;

            set
            {
                // Assigning an object that Equals the current one raises no notifications.
                // Otherwise HasAnyBindings is announced along with Placemark, because it is
                // derived from the placemark's bindings.
                if (Equals(_placemark, value))
                    return;

                _placemark = value;
                OnPropertyChanged(nameof(HasAnyBindings));
                OnPropertyChanged(nameof(Placemark));
            }
        }

        /// <summary>
        /// Наименование метки на карте
        /// </summary>
        public string PlacemarkName
        {
            get => _placemarkName;

            private set
            {
                // Uses an ordinal comparison, so a change in letter case alone still counts as a
                // change and notifies.
                if (string.Equals(_placemarkName, value, StringComparison.Ordinal))
                    return;

                _placemarkName = value;
                OnPropertyChanged(nameof(PlacemarkName));
            }
        }

        /// <summary>
        /// Имя слоя метки на карте
        /// </summary>
        public string PlacemarkLayerName
        {
            get => _placemarkLayerName;

            private set
            {
                // Uses the same ordinal change check as PlacemarkName.
                if (string.Equals(_placemarkLayerName, value, StringComparison.Ordinal))
                    return;

                _placemarkLayerName = value;
                OnPropertyChanged(nameof(PlacemarkLayerName));
            }
        }

        /// <summary>
        /// Имеются ли привязки у метки
        /// </summary>
        public bool HasAnyBindings => Placemark.Bindings.Any();

        /// <summary>
        /// Технические параметры метки
        /// </summary>
        public IObservableCollection<MapPlacemarkBinding> TechParams { get; } = new BindableCollection<MapPlacemarkBinding>();

        /// <summary>
        /// Телепараметры на метке карты
        /// </summary>
        public IObservableCollection<MapPlacemarkBinding> TmTags { get; } = new BindableCollection<MapPlacemarkBinding>();

        /// <summary>
        /// Документы на метке карты
        /// </summary>
        public IObservableCollection<MapPlacemarkBinding> Documents { get; } = new BindableCollection<MapPlacemarkBinding>();

        /// <summary>
        /// Оборудование на метке карты
        /// </summary>
        public IObservableCollection<MapPlacemarkBinding> Equipment { get; } = new BindableCollection<MapPlacemarkBinding>();

        /// <summary>
        /// Запуск программ на метке карты
        /// </summary>
        public IObservableCollection<MapPlacemarkBinding> Processes { get; } = new BindableCollection<MapPlacemarkBinding>();

        #endregion

        #region Конструкторы

        /// <summary>
        /// The container supplies both dependencies. The owner and the placemark arrive later,
        /// through SetOwner and SetInput.
        /// </summary>
        [ImportingConstructor]
        public MapV2PlacemarkEditorDocumentViewModel(
            IInfrastructure infr, 
            MapPlacemarkService placemarkService)
        {
            _infr = infr;
            _placemarkService = placemarkService;
        }

        #endregion

        #region Методы

        #region ReInitBindings() - перезапросить привязки метки

        /// <summary>
        /// Clears the five collections and refills them by filtering the placemark's bindings on
        /// their type flags. A binding with none of these flags is shown in no list. Every command
        /// calls this after a successful change, because the service updates Placemark.Bindings
        /// while the collections bound to the view do not follow on their own.
        /// </summary>
        private void ReInitBindings()
        {
            TechParams.Clear();
            TmTags.Clear();
            Documents.Clear();
            Equipment.Clear();
            Processes.Clear();

            TechParams.AddRange(Placemark.Bindings.Where(b => b.IsTechParam));
            TmTags.AddRange(Placemark.Bindings.Where(b => b.IsTmTag));
            Documents.AddRange(Placemark.Bindings.Where(b => b.IsDocument));
            Equipment.AddRange(Placemark.Bindings.Where(b => b.IsEquipment));
            Processes.AddRange(Placemark.Bindings.Where(b => b.IsProcess));

            // HasAnyBindings has no backing field, so the view learns its new value only through
            // this notification.
            NotifyOfPropertyChange(() => HasAnyBindings);
        }

        #endregion

        #region SetOwner() - задать документ вызвавший редактор

        /// <summary>
        /// Задать документ вызвавший редактор
        /// </summary>
        /// <param name="owner">Родительский документ</param>
        public IMapV2PlacemarkEditorDocument SetOwner(IMapV2Document owner)
        {
            // Commands use the owner for modal dialogs, toasts and layer refreshes. It must be set
            // before any of them runs.
            _owner = owner;
            // The service receives the same owner.
            _placemarkService.SetOwner(owner);

            return this;
        }

        #endregion

        #region SetTechParamsOnly() - задать режим документа - только техническе параметры метки

        /// <summary>
        /// Задать режим документа - только техническе параметры метки
        /// </summary>
        /// <returns>Документ</returns>
        public IMapV2PlacemarkEditorDocument SetTechParamsOnly()
        {
            // Only switches the mode on; nothing here switches it back.
            IsTechParamsOnlyMode = true;

            return this;
        }

        #endregion

        #region SetInput() - задать данные для документа

        /// <summary>
        /// Задать данные для документа
        /// </summary>
        /// <param name="placemark">Отображаемая метка карты</param>
        public IMapV2PlacemarkEditorDocument SetInput(MapPlacemark placemark)
        {
            // Placemark must be assigned before ReInitBindings, which reads its bindings.
            // HasAnyBindings, which the view may evaluate, dereferences it as well.
            Placemark = placemark;
            // Copies the name and layer into their own properties so the view shows them. Later
            // edits update them from the placemark after the service succeeds.
            PlacemarkName = placemark.Name;
            PlacemarkLayerName = placemark.LayerName;

            ReInitBindings();

            return this;
        }

        #endregion

        #region UpdateName() - обновить наименование объекта на карте

        /// <summary>
        /// Not blocked in tech-params-only mode. Returns without changes when the prompt is
        /// cancelled or the entered name equals the current one.
        /// </summary>
        public async void UpdateName()
        {
            // Stays empty unless the prompt callback supplies the user's text.
            var newName = string.Empty;
            if (!await _owner.PrepareModalService().TryPromptAsync(result => newName = result, 
                    "Укажите новое наименование метки на карте", 
                    "Изменить наименование", 
                    Placemark.Name))
                return;

            if (newName == Placemark.Name)
                return;

            if (await _placemarkService.UpdateName(Placemark, newName))
            {
                // Reads the name back from the placemark after the service call rather than using
                // the typed text, so the view shows whatever the service stored.
                PlacemarkName = Placemark.Name;

                // A placemark may have no visual label. When one exists, its text is kept in step
                // with the new name.
                if (Placemark.VisualLabel != null)
                    Placemark.VisualLabel.Text = PlacemarkName;

                _owner.ShowToast("Наименование метки на карте изменено");
            }
        }

        #endregion

        #region DeleteAllBindings() - удалить все привязки метки

        /// <summary>
        /// Returns early without any dialog when there are no bindings. Otherwise it asks for
        /// confirmation, because the deletion cannot be undone.
        /// </summary>
        public async void DeleteAllBindings()
        {
            if (IsTechParamsOnlyMode)
                return;

            if (!HasAnyBindings)
                return;

            if (!await _owner.PrepareModalService().ConfirmAsync("Подтвердите удаление всех привязок метки. Восстановить их будет невозможно",
                    "Удалить все привязки метки"))
                return;

            if (await _placemarkService.DeleteAllBindings(Placemark))
            {
                ReInitBindings();
                _owner.ShowToast("Все привязки метки удалены");
            }
        }

        #endregion

        #region UpdateLayer() - изменить слой метки на карте

        /// <summary>
        /// Opens a layer picker filled with the owner's known layers. An empty result after OK is
        /// reported as an error, and choosing the current layer does nothing.
        /// </summary>
        public async void UpdateLayer()
        {
            if (IsTechParamsOnlyMode)
                return;

            var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorLayer>();
            doc.SetKnownLayers(_owner.GetLayers());
            if (!await _owner.PrepareModalService().ShowAsync(doc, "Изменение слоя метки"))
                return;

            if (string.IsNullOrEmpty(doc.Value))
            {
                _owner.ShowToastError("Системная ошибка изменения слоя метки");
                return;
            }

            if (doc.Value == Placemark.LayerName)
                return;

            // After the service succeeds, the owner first initializes the placemark's layer and
            // then redraws the placemarks, so the redraw sees the new layer.
            if (await _placemarkService.UpdateLayer(Placemark, doc.Value))
            {
                PlacemarkLayerName = Placemark.LayerName;
                _owner.InitLayerFromPlacemark(Placemark);
                _owner.RefreshVisualPlacemarks();
                _owner.ShowToast("Слой метки на карте изменен");
            }
        }

        #endregion

        #region AddTechParamBinding() - добавить привязку технических данных метки

        /// <summary>
        /// Not blocked in tech-params-only mode, since technical parameters are what that mode
        /// edits.
        /// </summary>
        public async void AddTechParamBinding()
        {
            var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorTechParam>();
            doc.Mode = MapBindingEditorMode.Add;
            if (!await _owner.PrepareModalService().ShowAsync(doc, "Добавление технических данных"))
                return;

            if (await _placemarkService.AddTechParamBinding(Placemark, doc.Name, doc.Value))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка добавлена");
            }
        }

        #endregion

        #region UpdateTechParamBinding() - обновить данные привязки технических данных метки
        /// <summary>
        /// Prefills the dialog with the binding's current name and value. If both come back
        /// unchanged, it skips the service call and the refresh.
        /// </summary>
        public async void UpdateTechParamBinding(MapPlacemarkBinding binding)
        {
            var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorTechParam>();
            doc.Mode = MapBindingEditorMode.Update;
            doc.Name = binding.Name;
            doc.Value = binding.Value;
            if (!await _owner.PrepareModalService().ShowAsync(doc, "Изменение технических данных"))
                return;

            if (doc.Name == binding.Name &&
                doc.Value == binding.Value)
                return;

            if (await _placemarkService.UpdateTechParamBinding(Placemark, binding, doc.Name, doc.Value))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка изменена");
            }
        }
        #endregion

        #region AddTmTagBinding() - добавить привязку телепараметра к объекту
        /// <summary>
        /// Lets the user enter one TM address or a list of up to 25. Each address is sent to the
        /// service separately.
        /// </summary>
        public async void AddTmTagBinding()
        {
            if (IsTechParamsOnlyMode)
                return;

            List<TmAddr> tmAddrList = null;

            if (!await _owner.PrepareModalService().TryPromptTmAddrOrListAsync(result => tmAddrList = result,
                    TmType.Tm, 
                    "Введите ТМ-адрес телепараметра", 
                    "Добавить к метке",
                    maxCount: 25))
                return;

            var addedCount = 0;

            // цикл по списку ТМ-адресов
            foreach (var tmAddr in tmAddrList)
            {
                // An address the service refuses is not counted. The other addresses are still
                // processed.
                if (await _placemarkService.AddTmTagBinding(Placemark, tmAddr))
                    addedCount++;
            }

            // обновляем данные
            if (addedCount > 0)
            {
                ReInitBindings();
                // Chooses a singular or a counted message. When nothing was added, no toast
                // appears at all.
                _owner.ShowToast(addedCount == 1 ? "Привязка добавлена" : $"Привязки (всего {addedCount}) добавлены");
            }
        }
        #endregion

        #region AddTmTagBindingFromClipboard() - добавить привязку телепараметра к объекту из буфера обмена
        /// <summary>
        /// The whole clipboard text must parse as a single TM address. Unlike
        /// AddAllBindingsFromClipboard, no trimming is applied.
        /// </summary>
        public async void AddTmTagBindingFromClipboard()
        {
            if (IsTechParamsOnlyMode)
                return;

            if (!TmAddr.TryParse(Clipboard.GetText(), out var tmAddrParsed, TmType.Tm))
            {
                _owner.ShowToastError("Буфер обмена не содержит ТМ-адрес");
                return;
            }

            if (await _placemarkService.AddTmTagBinding(Placemark, tmAddrParsed))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка добавлена");
            }
        }
        #endregion

        #region AddDocumentBinding() - добавить ссылку на отображаемый документ
        public async void AddDocumentBinding()
        {
            if (IsTechParamsOnlyMode)
                return;

            // Loads the document catalog before the picker opens, because the picker lists it.
            var documents = await _infr.DbService.GetDocumentsCatalog();
            var documentId = Guid.Empty;
            if (!await _owner.PrepareModalService().TrySelectDocumentAsync((id, _) => documentId = id,
                    new SelectDocumentOptions
                    {
                        Title = "Добавление документа",
                        OkButtonContent = "Добавить к метке",
                        Documents = documents,
                    }))
                return;

            // Guid.Empty means the picker confirmed without delivering an id.
            if (documentId == Guid.Empty)
            {
                _owner.ShowToastError("Системная ошибка выбора документа");
                return;
            }

            // Loads the document again so its current name is stored on the binding, and so an id
            // missing from the database is rejected.
            var attachedDocument = await _infr.DbService.GetDocument(documentId);
            if (attachedDocument == null)
            {
                _owner.ShowToastError("Невозможно добавить привязку - документ не найден в базе");
                return;
            }

            if (await _placemarkService.AddDocumentBinding(Placemark, documentId, attachedDocument.Name))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка добавлена");
            }
        }
        #endregion

        #region AddDocumentBindingFromClipboard() - добавить ссылку на отображаемый документ из буфера обмена
        public async void AddDocumentBindingFromClipboard()
        {
            if (IsTechParamsOnlyMode)
                return;

            // The clipboard must hold a bare GUID, which is taken as a document id. A parse
            // failure is shown as a normal toast, not an error.
            if (!Guid.TryParse(Clipboard.GetText(), out var documentId))
            {
                _owner.ShowToast("Буфер обмена не содержит идентификатор документа");
                return;
            }

            var attachedDocument = await _infr.DbService.GetDocument(documentId);
            if (attachedDocument == null)
            {
                _owner.ShowToastError("Невозможно добавить привязку - документ не найден в базе");
                return;
            }

            if (await _placemarkService.AddDocumentBinding(Placemark, documentId, attachedDocument.Name))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка добавлена");
            }
        }
        #endregion

        #region UpdateDocumentBindingName() - обновить наименование документа
        /// <summary>
        /// Changes only the stored display name. An unchanged or cancelled prompt leaves everything
        /// as it was.
        /// </summary>
        public async void UpdateDocumentBindingName(MapPlacemarkBinding binding)
        {
            if (IsTechParamsOnlyMode)
                return;

            var newName = string.Empty;
            if (!await _owner.PrepareModalService().TryPromptAsync(result => newName = result,
                    "Укажите новое наименование документа",
                    "Изменить наименование",
                    binding.Name))
                return;

            if (newName == binding.Name)
                return;

            if (await _placemarkService.UpdateDocumentBindingName(Placemark, binding, newName))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка изменена");
            }
        }
        #endregion

        #region AddEquipmentBinding() - добавить ссылку на отображаемое оборудование
        public async void AddEquipmentBinding()
        {
            if (IsTechParamsOnlyMode)
                return;

            var equipmentString = string.Empty;
            // Accepts either a model address or an equipment GUID. TryGetEquipmentId resolves both
            // forms.
            if (!await _owner.PrepareModalService().TryPromptAsync(result => equipmentString = result,
                    "Введите адрес модели или идентификатор оборудования", "Добавить к метке"))
                return;

            if (!TryGetEquipmentId(equipmentString, out var equipmentId))
            {
                _owner.ShowToast("Некорректный адрес модели или идентификатор оборудования");
                return;
            }

            if (await _placemarkService.AddEquipmentBinding(Placemark, equipmentId, GetEquipmentName(equipmentId)))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка добавлена");
            }
        }
        #endregion

        #region AddEquipmentBindingFromClipboard() - добавить ссылку на отображаемое оборудование из буфера обмена
        public async void AddEquipmentBindingFromClipboard()
        {
            if (IsTechParamsOnlyMode)
                return;

            // Accepts the same two forms as AddEquipmentBinding, read directly from the clipboard.
            if (!TryGetEquipmentId(Clipboard.GetText(), out var equipmentId))
            {
                _owner.ShowToast("Буфер обмена не содержит адрес модели или идентификатор оборудования");
                return;
            }

            if (await _placemarkService.AddEquipmentBinding(Placemark, equipmentId, GetEquipmentName(equipmentId)))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка добавлена");
            }
        }
        #endregion

        #region TryGetEquipmentId() - получить идентификатор оборудования из строки с адресом модели или идентификатором оборудования

        /// <summary>
        /// Получить идентификатор оборудования из строки с адресом модели или идентификатором оборудования
        /// </summary>
        /// <param name="text">Строка с адресом модели или идентификатором оборудования</param>
        /// <param name="equipmentId">Полученный идентификатор оборудования</param>
        /// <returns>true, если идентификатор оборудования успешно получен, иначе - false</returns>
        private static bool TryGetEquipmentId(string text, out Guid equipmentId)
        {
            // Starts from Guid.Empty, which is also the value left behind when neither format
            // matches.
            equipmentId = Guid.Empty;

            // A model address takes precedence over a plain GUID, and its CIM GUID becomes the
            // equipment id.
            if (Tob.TryParse(text, out var tob))
            {
                equipmentId = tob.CimGuid;
                return true;
            }

            return Guid.TryParse(text, out equipmentId);
        }

        #endregion

        #region GetEquipmentName() - получить наименование оборудования

        /// <summary>
        /// Получить наименование оборудования
        /// </summary>
        /// <param name="equipmentId">Идентификатор оборудования в Cim</param>
        /// <returns>Наименование оборудования</returns>
        private string GetEquipmentName(Guid equipmentId)
        {
            // When the id is not found in the loaded CIM model, the binding gets a fixed generic
            // label instead of a name.
            return _infr.DataContext.CimModel.Equipment.TryGetValue(equipmentId, out var equipment) ? equipment.Name : "Оборудование";
        }

        #endregion

        #region UpdateEquipmentBindingName() - обновить наименование оборудования
        /// <summary>
        /// Works the same way as UpdateDocumentBindingName, but calls the service's equipment
        /// rename.
        /// </summary>
        public async void UpdateEquipmentBindingName(MapPlacemarkBinding binding)
        {
            if (IsTechParamsOnlyMode)
                return;

            var newName = string.Empty;
            if (!await _owner.PrepareModalService().TryPromptAsync(result => newName = result,
                    "Укажите новое наименование оборудования",
                    "Изменить наименование",
                    binding.Name))
                return;

            if (newName == binding.Name)
                return;

            if (await _placemarkService.UpdateEquipmentBindingName(Placemark, binding, newName))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка изменена");
            }
        }
        #endregion

        #region AddProcessBinding() - добавить привязку запуска программы

        public async void AddProcessBinding()
        {
            if (IsTechParamsOnlyMode)
                return;

            // Uses a separate process editor in add mode. The file name and arguments are passed
            // to the service as separate fields.
            var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorProcess>();
            doc.Mode = MapBindingEditorMode.Add;
            if (!await _owner.PrepareModalService().ShowAsync(doc, "Добавление привязки запуска программы"))
                return;

            if (await _placemarkService.AddProcessBinding(Placemark, doc.Name, doc.ProcessFilename, doc.ProcessArguments))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка добавлена");
            }
        }

        #endregion

        #region UpdateProcessBinding() - обновить данные привязки запуска программы метки

        public async void UpdateProcessBinding(MapPlacemarkBinding binding)
        {
            if (IsTechParamsOnlyMode)
                return;

            // Splits the stored combined value so the dialog can show the file name and the
            // arguments in separate fields.
            var filenameArguments = ProcessUtil.SplitFilenameArguments(binding.Value);
            var doc = _infr.MakeDocumentByIoC<IMapV2PlacemarkEditorProcess>();
            doc.Mode = MapBindingEditorMode.Update;
            doc.Name = binding.Name;
            doc.ProcessFilename = filenameArguments.Filename;
            doc.ProcessArguments = filenameArguments.Arguments;
            if (!await _owner.PrepareModalService().ShowAsync(doc, "Изменение данных привязки запуска программ"))
                return;

            // Rejoins the edited fields and compares the result with the stored value. If the name
            // is unchanged and the rejoined text matches, for example after opening and confirming
            // without edits, no service call is made.
            if (doc.Name == binding.Name &&
                ProcessUtil.JoinFilenameArguments(doc.ProcessFilename, doc.ProcessArguments) == binding.Value)
                return;

            if (await _placemarkService.UpdateProcessBinding(Placemark, binding, doc.Name, doc.ProcessFilename, doc.ProcessArguments))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка изменена");
            }
        }

        #endregion

        #region DeleteBinding() - удалить привязку объекта

        public async void DeleteBinding(MapPlacemarkBinding binding)
        {
            // Guards against calls made without a selected binding.
            if (binding == null)
                return;

            // The confirmation names the binding by its display name.
            if (!await _owner.PrepareModalService().ConfirmAsync($"Подтвердите удаление привязки \"{binding.NameToDisplay}\"", "Удалить"))
                return;

            // Removes only this binding. The five lists are then rebuilt from the placemark.
            if (await _placemarkService.DeleteBinding(Placemark, binding))
            {
                ReInitBindings();
                _owner.ShowToast("Привязка удалена");
            }
        }

        #endregion

      #endregion
   }
}
