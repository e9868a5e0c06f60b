/*
 * Hosts one map document tab, from loading its data through live telemetry polling to editing its
 * placemarks. Loading runs when the document id changes. It reads the saved centre and zoom, the
 * placemarks from the database, and two optional JSON files with layers and moving placemarks. It
 * then groups placemarks into layers and collapses their telemetry bindings into shared tag
 * instances. The view hands itself over in OnViewLoaded, and the first polling activation builds
 * the visuals and starts a background loop that refreshes those shared tags. Menus, search, the
 * layers panel and the side screens all read the same Placemarks, Layers, LastSelectedPlacemark
 * and indexed tag dictionaries, and most edits are stored and then shown only after a reload of
 * the tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiBlocks.HotKeys;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using GeoJSON.Net.Feature;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Services;
using Belbeno.Oik.Modules.Map.V2Model;
using Belbeno.Oik.Modules.Map.Util;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Serilog.Events;
using SerilogTimings;
using SerilogTimings.Extensions;
using Telerik.Windows.Controls.Map;
using Tin.Core.Commands;
using TmAddr = Belbeno.Oik.Tm.Interfaces.TmAddr;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2;

/// <summary>
/// Registered as an exported document with NonShared creation, so each opened map tab gets its own
/// instance. Each instance has its own placemarks, telemetry indexes, selection and update service.
/// </summary>
[RegularDocument(FactoryId = FactoryIds.MapV2Document, DocumentType = typeof(IMapV2Document), FactoryName = "Карта", IconKey = "|TabMap")]
[Export(typeof(IMapV2Document))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class MapV2DocumentViewModel : Document, IMapV2Document
{
    #region Commands

    /// <summary>
    /// Every command below is a private property, so the view cannot bind to it by name. The
    /// commands reach the UI only through the CommandItem objects that the menu builders create,
    /// which is why RegisterContextMenuCommands must run before any menu is built.
    /// </summary>
    private ICommand _updateTelemetryInfoCommand;

    private ICommand UpdateTelemetryInfoCommand
    {
        get => _updateTelemetryInfoCommand;
        set
        {
            // Assigning the same command again raises no change event. In practice each command is
            // assigned only once, by the register methods.
            if (Equals(_updateTelemetryInfoCommand, value)) return;
            _updateTelemetryInfoCommand = value;
            OnPropertyChanged(nameof(UpdateTelemetryInfoCommand));
        }
    }

    private ICommand _resetCenterAndZoomLevelCommand;

    private ICommand ResetCenterAndZoomLevelCommand
    {
        get => _resetCenterAndZoomLevelCommand;
        set
        {
            if (Equals(_resetCenterAndZoomLevelCommand, value)) return;
            _resetCenterAndZoomLevelCommand = value;
            OnPropertyChanged(nameof(ResetCenterAndZoomLevelCommand));
        }
    }

    private ICommand _fitPlacemarksToWindowCommand;

    private ICommand FitPlacemarksToWindowCommand
    {
        get => _fitPlacemarksToWindowCommand;
        set
        {
            if (Equals(_fitPlacemarksToWindowCommand, value)) return;
            _fitPlacemarksToWindowCommand = value;
            OnPropertyChanged(nameof(FitPlacemarksToWindowCommand));
        }
    }

    /// <summary>
    /// The backing field is named for the context menu, while the property and its change event use
    /// the shorter name. Code that looks the command up by name must use the property name.
    /// </summary>
    private ICommand _copyMapCoordsToClipboardContextMenuCommand;

    private ICommand CopyMapCoordsToClipboardCommand
    {
        get => _copyMapCoordsToClipboardContextMenuCommand;
        set
        {
            if (Equals(_copyMapCoordsToClipboardContextMenuCommand, value)) return;
            _copyMapCoordsToClipboardContextMenuCommand = value;
            OnPropertyChanged(nameof(CopyMapCoordsToClipboardCommand));
        }
    }

    private ICommand _reverseGeocodeMapCoordsCommand;

    private ICommand ReverseGeocodeMapCoordsCommand
    {
        get => _reverseGeocodeMapCoordsCommand;
        set
        {
            if (Equals(_reverseGeocodeMapCoordsCommand, value)) return;
            _reverseGeocodeMapCoordsCommand = value;
            OnPropertyChanged(nameof(ReverseGeocodeMapCoordsCommand));
        }
    }

    private ICommand _exportGeoJsonFileCommand;

    private ICommand ExportGeoJsonFileCommand
    {
        get => _exportGeoJsonFileCommand;
        set
        {
            if (Equals(_exportGeoJsonFileCommand, value)) return;
            _exportGeoJsonFileCommand = value;
            OnPropertyChanged(nameof(ExportGeoJsonFileCommand));
        }
    }

    private ICommand _saveMapInfoCommand;

    private ICommand SaveMapInfoCommand
    {
        get => _saveMapInfoCommand;
        set
        {
            if (Equals(_saveMapInfoCommand, value)) return;
            _saveMapInfoCommand = value;
            OnPropertyChanged(nameof(SaveMapInfoCommand));
        }
    }

    private ICommand _importGeoJsonFromClipboardCommand;

    private ICommand ImportGeoJsonFromClipboardCommand
    {
        get => _importGeoJsonFromClipboardCommand;
        set
        {
            if (Equals(_importGeoJsonFromClipboardCommand, value)) return;
            _importGeoJsonFromClipboardCommand = value;
            OnPropertyChanged(nameof(ImportGeoJsonFromClipboardCommand));
        }
    }

    private ICommand _importKmlFileCommand;

    private ICommand ImportKmlFileCommand
    {
        get => _importKmlFileCommand;
        set
        {
            if (Equals(_importKmlFileCommand, value)) return;
            _importKmlFileCommand = value;
            OnPropertyChanged(nameof(ImportKmlFileCommand));
        }
    }

    private ICommand _importGeoJsonFileCommand;

    private ICommand ImportGeoJsonFileCommand
    {
        get => _importGeoJsonFileCommand;
        set
        {
            if (Equals(_importGeoJsonFileCommand, value)) return;
            _importGeoJsonFileCommand = value;
            OnPropertyChanged(nameof(ImportGeoJsonFileCommand));
        }
    }

    private ICommand _deleteAllPlacemarksCommand;

    private ICommand DeleteAllPlacemarksCommand
    {
        get => _deleteAllPlacemarksCommand;
        set
        {
            if (Equals(_deleteAllPlacemarksCommand, value)) return;
            _deleteAllPlacemarksCommand = value;
            OnPropertyChanged(nameof(DeleteAllPlacemarksCommand));
        }
    }

    private ICommand _copyPlacemarkNameToClipboardCommand;

    private ICommand CopyPlacemarkNameToClipboardCommand
    {
        get => _copyPlacemarkNameToClipboardCommand;
        set
        {
            if (Equals(_copyPlacemarkNameToClipboardCommand, value)) return;
            _copyPlacemarkNameToClipboardCommand = value;
            OnPropertyChanged(nameof(CopyPlacemarkNameToClipboardCommand));
        }
    }

    private ICommand _copyPlacemarkIdToClipboardCommand;

    private ICommand CopyPlacemarkIdToClipboardCommand
    {
        get => _copyPlacemarkIdToClipboardCommand;
        set
        {
            if (Equals(_copyPlacemarkIdToClipboardCommand, value)) return;
            _copyPlacemarkIdToClipboardCommand = value;
            OnPropertyChanged(nameof(CopyPlacemarkIdToClipboardCommand));
        }
    }

    private ICommand _copyPlacemarkFeatureToClipboardCommand;

    private ICommand CopyPlacemarkFeatureToClipboardCommand
    {
        get => _copyPlacemarkFeatureToClipboardCommand;
        set
        {
            if (Equals(_copyPlacemarkFeatureToClipboardCommand, value)) return;
            _copyPlacemarkFeatureToClipboardCommand = value;
            OnPropertyChanged(nameof(CopyPlacemarkFeatureToClipboardCommand));
        }
    }

    private ICommand _openDocumentInNewTabCommand;

    private ICommand OpenDocumentInNewTabCommand
    {
        get => _openDocumentInNewTabCommand;
        set
        {
            if (Equals(_openDocumentInNewTabCommand, value)) return;
            _openDocumentInNewTabCommand = value;
            OnPropertyChanged(nameof(OpenDocumentInNewTabCommand));
        }
    }

    private ICommand _openDocumentInThisTabCommand;

    private ICommand OpenDocumentInThisTabCommand
    {
        get => _openDocumentInThisTabCommand;
        set
        {
            if (Equals(_openDocumentInThisTabCommand, value)) return;
            _openDocumentInThisTabCommand = value;
            OnPropertyChanged(nameof(OpenDocumentInThisTabCommand));
        }
    }

    private ICommand _openDocumentInOverviewCommand;

    private ICommand OpenDocumentInOverviewCommand
    {
        get => _openDocumentInOverviewCommand;
        set
        {
            if (Equals(_openDocumentInOverviewCommand, value)) return;
            _openDocumentInOverviewCommand = value;
            OnPropertyChanged(nameof(OpenDocumentInOverviewCommand));
        }
    }

    private ICommand _openDocumentWithGlobalDocIdCommand;

    private ICommand OpenDocumentWithGlobalDocIdCommand
    {
        get => _openDocumentWithGlobalDocIdCommand;
        set
        {
            if (Equals(_openDocumentWithGlobalDocIdCommand, value)) return;
            _openDocumentWithGlobalDocIdCommand = value;
            OnPropertyChanged(nameof(OpenDocumentWithGlobalDocIdCommand));
        }
    }

    private ICommand _openEquipmentCommand;

    private ICommand OpenEquipmentCommand
    {
        get => _openEquipmentCommand;
        set
        {
            if (Equals(_openEquipmentCommand, value)) return;
            _openEquipmentCommand = value;
            OnPropertyChanged(nameof(OpenEquipmentCommand));
        }
    }

    private ICommand _startProcessCommand;

    private ICommand StartProcessCommand
    {
        get => _startProcessCommand;
        set
        {
            if (Equals(_startProcessCommand, value)) return;
            _startProcessCommand = value;
            OnPropertyChanged(nameof(StartProcessCommand));
        }
    }

    private ICommand _addTmTagFromClipboardContextMenuCommand;

    private ICommand AddTmTagFromClipboardCommand
    {
        get => _addTmTagFromClipboardContextMenuCommand;
        set
        {
            if (Equals(_addTmTagFromClipboardContextMenuCommand, value)) return;
            _addTmTagFromClipboardContextMenuCommand = value;
            OnPropertyChanged(nameof(AddTmTagFromClipboardCommand));
        }
    }

    private ICommand _addDocumentFromClipboardContextMenuCommand;

    private ICommand AddDocumentFromClipboardCommand
    {
        get => _addDocumentFromClipboardContextMenuCommand;
        set
        {
            if (Equals(_addDocumentFromClipboardContextMenuCommand, value)) return;
            _addDocumentFromClipboardContextMenuCommand = value;
            OnPropertyChanged(nameof(AddDocumentFromClipboardCommand));
        }
    }

    private ICommand _addEquipmentFromClipboardContextMenuCommand;

    private ICommand AddEquipmentFromClipboardCommand
    {
        get => _addEquipmentFromClipboardContextMenuCommand;
        set
        {
            if (Equals(_addEquipmentFromClipboardContextMenuCommand, value)) return;
            _addEquipmentFromClipboardContextMenuCommand = value;
            OnPropertyChanged(nameof(AddEquipmentFromClipboardCommand));
        }
    }

    private ICommand _replacePlacemarkFeatureFromClipboardContextMenuCommand;

    private ICommand ReplacePlacemarkFeatureFromClipboardCommand
    {
        get => _replacePlacemarkFeatureFromClipboardContextMenuCommand;
        set
        {
            if (Equals(_replacePlacemarkFeatureFromClipboardContextMenuCommand, value)) return;
            _replacePlacemarkFeatureFromClipboardContextMenuCommand = value;
            OnPropertyChanged(nameof(ReplacePlacemarkFeatureFromClipboardCommand));
        }
    }

    private ICommand _deletePlacemarkContextMenuCommand;

    private ICommand DeletePlacemarkCommand
    {
        get => _deletePlacemarkContextMenuCommand;
        set
        {
            if (Equals(_deletePlacemarkContextMenuCommand, value)) return;
            _deletePlacemarkContextMenuCommand = value;
            OnPropertyChanged(nameof(DeletePlacemarkCommand));
        }
    }

    private ICommand _editPlacemarkBindingsContextMenuCommand;

    private ICommand EditPlacemarkBindingsCommand
    {
        get => _editPlacemarkBindingsContextMenuCommand;
        set
        {
            if (Equals(_editPlacemarkBindingsContextMenuCommand, value)) return;
            _editPlacemarkBindingsContextMenuCommand = value;
            OnPropertyChanged(nameof(EditPlacemarkBindingsCommand));
        }
    }


    /// <summary>
    /// Called once from the constructor. Handlers written as "_ =&gt; ..." ignore the command
    /// parameter. Handlers passed as method groups receive the CommandParameter that the menu
    /// builder stored on the item, such as a coordinate tuple or a binding id.
    /// </summary>
    private void RegisterContextMenuCommands()
    {
        UpdateTelemetryInfoCommand = new RelayCommand(UpdateTelemetryInfoContextMenu);
        // ResetCenterAndZoomLevel reads MapInfo. That is safe here because the extra menu that
        // offers this command is built only at the end of loading, after MapInfo has been set.
        ResetCenterAndZoomLevelCommand = new RelayCommand(_ => ResetCenterAndZoomLevel());
        FitPlacemarksToWindowCommand = new RelayCommand(_ => FitPlacemarksToWindow());
        CopyMapCoordsToClipboardCommand = new RelayCommand(CopyMapCoordsToClipboardContextMenu);
        ReverseGeocodeMapCoordsCommand = new RelayCommand(ReverseGeocodeMapCoordsContextMenu);
        ExportGeoJsonFileCommand = new RelayCommand(_ => ExportGeoJsonFile());
        SaveMapInfoCommand = new RelayCommand(_ => SaveMapInfo());
        ImportGeoJsonFromClipboardCommand = new RelayCommand(_ => ImportGeoJsonFromClipboard());
        ImportKmlFileCommand = new RelayCommand(_ => ImportKmlFile());
        ImportGeoJsonFileCommand = new RelayCommand(_ => ImportGeoJsonFile());
        DeleteAllPlacemarksCommand = new RelayCommand(_ => DeleteAllPlacemarks());
        CopyPlacemarkNameToClipboardCommand = new RelayCommand(CopyPlacemarkNameToClipboardContextMenu);
        CopyPlacemarkIdToClipboardCommand = new RelayCommand(CopyPlacemarkIdToClipboardContextMenu);
        CopyPlacemarkFeatureToClipboardCommand = new RelayCommand(CopyPlacemarkFeatureToClipboardContextMenu);
        OpenDocumentInThisTabCommand = new RelayCommand(OpenDocumentInThisTabContextMenu);
        OpenDocumentInNewTabCommand = new RelayCommand(OpenDocumentInNewTabContextMenu);
        OpenDocumentInOverviewCommand = new RelayCommand(OpenDocumentInOverviewContextMenu);
        OpenDocumentWithGlobalDocIdCommand = new RelayCommand(OpenDocumentWithGlobalDocIdContextMenu);
        OpenEquipmentCommand = new RelayCommand(OpenEquipmentContextMenu);
        StartProcessCommand = new RelayCommand(StartProcessContextMenu);
        AddTmTagFromClipboardCommand = new RelayCommand(AddTmTagFromClipboardContextMenu);
        AddDocumentFromClipboardCommand = new RelayCommand(AddDocumentFromClipboardContextMenu);
        AddEquipmentFromClipboardCommand = new RelayCommand(AddEquipmentFromClipboardContextMenu);
        ReplacePlacemarkFeatureFromClipboardCommand = new RelayCommand(ReplacePlacemarkFeatureFromClipboardContextMenu);
        DeletePlacemarkCommand = new RelayCommand(DeletePlacemarkContextMenu);
        EditPlacemarkBindingsCommand = new RelayCommand(EditPlacemarkBindingsContextMenu);
    }

    #endregion

    #region Context Menu

    /// <summary>
    /// Returns the live ExtraContextMenu collection rather than a copy. The collection stays empty
    /// until loading finishes, because BuildExtraContextMenu is called last in
    /// HandleCanChangeDocIdAsync.
    /// </summary>
    public override IList<ItemBase> CollectToolMenu()
    {
        return ExtraContextMenu;
    }

    private void BuildExtraContextMenu()
    {
        // Clearing first lets a repeated load rebuild the menu without doubling its items.
        ExtraContextMenu.Clear();

        AddExtraContextTelerikIconMenuItem("Вернуть расположение и масштаб карты по умолчанию", ResetCenterAndZoomLevelCommand, glyph: '\uE503');
        AddExtraContextTelerikIconMenuItem("Разместить карту с метками по размеру окна", FitPlacemarksToWindowCommand, glyph: '\uE504');
        AddExtraContextMenuSeparator();

        // The reset and fit items come first in both modes. After the separator, edit mode gets
        // its import and export items instead of the telemetry refresh.
        if (IsEditMode)
        {
            BuildExtraContextMenuInEditMode();
            return;
        }

        // UpdateTelemetryInfo returns at once when no tag is indexed. The item is offered on every
        // map in view mode, but on a map without telemetry it does nothing.
        AddExtraContextMenuItem("Обновить номенклатуру ТС и ТИ", UpdateTelemetryInfoCommand, belbenoGlyph: 'G');
    }

    private void BuildExtraContextMenuInEditMode()
    {
        // Each handler offered here checks IsEditMode again when it runs, so the edit actions stay
        // inert even if one of these commands is invoked outside edit mode.
        AddExtraContextMenuItem("Экспортировать метки в GeoJSON файл", ExportGeoJsonFileCommand, belbenoGlyph: 'b');
        AddExtraContextMenuSeparator();
        AddExtraContextMenuItem("Импортировать метки из GeoJSON файла", ImportGeoJsonFileCommand);
        AddExtraContextMenuItem("Импортировать метки из KML файла", ImportKmlFileCommand);
        AddExtraContextMenuItem("Импортировать метку из GeoJSON буфера обмена", ImportGeoJsonFromClipboardCommand);
        AddExtraContextMenuItem("Удалить все метки на карте", DeleteAllPlacemarksCommand, belbenoGlyph: 'M');
        AddExtraContextMenuSeparator();
        AddExtraContextMenuItem("Сохранить расположение и масштаб карты по умолчанию", SaveMapInfoCommand, belbenoGlyph: 'I');
    }

    /// <summary>
    /// Empties the right-click menu. The builders below also clear it before they fill it, so
    /// calling this is needed only to drop a menu without building a new one.
    /// </summary>
    public void ClearContextMenu()
    {
        ContextMenu.Clear();
    }

    /// <summary>
    /// The clicked coordinates are boxed as a (latitude, longitude) value tuple into each item's
    /// CommandParameter. The handlers unpack it through ITuple.
    /// </summary>
    private void BuildContextMenuForMap(double latitude, double longitude)
    {
        ContextMenu.Clear();

        if (IsEditMode)
        {
            BuildContextMenuForMapInEditMode(latitude, longitude);
            return;
        }

        AddContextMenuItemWithParameter("Копировать координаты в буфер обмена", CopyMapCoordsToClipboardCommand, (latitude, longitude), glyph: 'Q');
        // The reverse geocode item is always listed but is disabled when
        // MapSettings.IsReverseGeocodeAvailable is false.
        AddContextMenuItemTelerikIconWithParameter("Что здесь?", ReverseGeocodeMapCoordsCommand, (latitude, longitude), MapSettings.IsReverseGeocodeAvailable, '\uE402');
    }

    private void BuildContextMenuForMapInEditMode(double latitude, double longitude)
    {
        // The clipboard is read while the menu is built. The import item is enabled only when the
        // IsProbablyJson check passes on that text, and ImportGeoJsonFromClipboard parses the
        // clipboard again when clicked.
        AddContextMenuItem("Импортировать метку из GeoJSON буфера обмена", ImportGeoJsonFromClipboardCommand, Clipboard.GetText().IsProbablyJson());
        AddContextMenuSeparator();
        AddContextMenuItemWithParameter("Копировать координаты в буфер обмена", CopyMapCoordsToClipboardCommand, (latitude, longitude), glyph: 'Q');
        AddContextMenuItemTelerikIconWithParameter("Что здесь?", ReverseGeocodeMapCoordsCommand, (latitude, longitude), MapSettings.IsReverseGeocodeAvailable, '\uE402');
    }

    /// <summary>
    /// Rebuilt on each right click on a placemark. For a null placemark the menu is left empty.
    /// </summary>
    private void BuildContextMenuForPlacemark(MapPlacemark placemark)
    {
        ContextMenu.Clear();
        if (placemark == null) return;

        if (IsEditMode)
        {
            BuildContextMenuForPlacemarkInEditMode(placemark);
            return;
        }

        // These items carry no parameter. Their handlers act on LastSelectedPlacemark, which
        // HandlePlacemarkMouseRightButton sets just before calling this builder.
        AddContextMenuItem("Копировать наименование метки в буфер обмена", CopyPlacemarkNameToClipboardCommand, glyph: 'Q');
        AddContextMenuItem("Копировать идентификатор метки в буфер обмена", CopyPlacemarkIdToClipboardCommand, glyph: 'Q');

        AddContextMenuSeparator();

        // The item is disabled without the edit right, and OpenPlacemarkTechParamEditorDialog
        // checks the same right again when it runs.
        AddContextMenuItem("Изменить наименование и технические данные", EditPlacemarkBindingsCommand, CanUserEditMap, glyph: 'K');

        // Each document binding adds a group of four items, one per open location, all passing the
        // binding's DocumentId. The open handlers act only on a Guid parameter and otherwise just
        // clear the selection.
        foreach (var document in placemark.Bindings.Where(b => b.IsDocument))
        {
            AddContextMenuSeparator();
            AddContextMenuItemWithParameter($"{document.Name} - в текущей вкладке", OpenDocumentInThisTabCommand, document.DocumentId, glyph: 'g');
            AddContextMenuItemWithParameter($"{document.Name} - в новой вкладке", OpenDocumentInNewTabCommand, document.DocumentId, glyph: 'g');
            AddContextMenuItemWithParameter($"{document.Name} - в уникальной вкладке", OpenDocumentWithGlobalDocIdCommand, document.DocumentId, glyph: 'h');
            AddContextMenuItemWithParameter($"{document.Name} - во всплывающем окне", OpenDocumentInOverviewCommand, document.DocumentId, glyph: 'Z');
        }

        // Each equipment binding adds one item, which passes the binding's EquipmentId to
        // OpenEquipmentContextMenu.
        foreach (var equipment in placemark.Bindings.Where(b => b.IsEquipment))
        {
            AddContextMenuSeparator();
            AddContextMenuItemWithParameter($"{equipment.Name} - найти на схеме", OpenEquipmentCommand, equipment.EquipmentId, glyph: 'W');
        }

        // Each process binding adds an item captioned with its name. Its Value is passed as the
        // parameter, and StartProcessContextMenu turns it into a string.
        foreach (var process in placemark.Bindings.Where(b => b.IsProcess))
        {
            AddContextMenuSeparator();
            AddContextMenuItemWithParameter(process.Name, StartProcessCommand, process.Value, glyph: 'V');
        }
    }

    /// <summary>
    /// Edit mode offers no navigation items. It offers copying, pasting new bindings from the
    /// clipboard, replacing the geometry and deleting the placemark.
    /// </summary>
    private void BuildContextMenuForPlacemarkInEditMode(MapPlacemark placemark)
    {
        AddContextMenuItem("Копировать наименование метки в буфер обмена", CopyPlacemarkNameToClipboardCommand, glyph: 'Q');
        AddContextMenuItem("Копировать идентификатор метки в буфер обмена", CopyPlacemarkIdToClipboardCommand, glyph: 'Q');
        AddContextMenuItem("Копировать GeoJSON метки в буфер обмена", CopyPlacemarkFeatureToClipboardCommand, glyph: 'Q');

        // The clipboard is read once here. Each item is offered only when its text parses, and the
        // matching handler parses again when it runs.
        var clipboardText = Clipboard.GetText();

        if (TmAddr.TryParse(clipboardText, out _))
        {
            AddContextMenuSeparator();
            AddContextMenuItem("Вставить ТМ-адрес из буфера обмена", AddTmTagFromClipboardCommand);
        }

        if (Guid.TryParse(clipboardText, out _))
        {
            AddContextMenuSeparator();
            AddContextMenuItem("Вставить идентификатор документа из буфера обмена", AddDocumentFromClipboardCommand);
        }

        if (Tob.TryParse(clipboardText, out _))
        {
            AddContextMenuSeparator();
            AddContextMenuItem("Вставить адрес модели из буфера обмена", AddEquipmentFromClipboardCommand);
        }

        // Offering the item only means the text passed the IsProbablyJson check. The full GeoJSON
        // parse happens in ReplacePlacemarkFeature, which shows a toast if the parse fails.
        if (clipboardText.IsProbablyJson())
        {
            AddContextMenuSeparator();
            AddContextMenuItem("Заменить метку на GeoJSON из буфера обмена", ReplacePlacemarkFeatureFromClipboardCommand, glyph: 'R');
        }

        AddContextMenuSeparator();

        // The delete item is always last and always enabled. DeletePlacemark asks for confirmation
        // before anything is removed.
        AddContextMenuItem("Удалить метку", DeletePlacemarkCommand, glyph: 'M');
    }


    /// <summary>
    /// This is an async void handler, so exceptions from the catalogue fetch are not observed by
    /// the command.
    /// </summary>
    private async void UpdateTelemetryInfoContextMenu(object _)
    {
        // Refreshes only the catalogue data of the indexed tags. Live values are left to the
        // update service's polling loop.
        await UpdateTelemetryInfo();
    }

    private void CopyMapCoordsToClipboardContextMenu(object latitudeLongitude)
    {
        // The parameter must be the (latitude, longitude) tuple that BuildContextMenuForMap passes
        // as boxed doubles. Anything else is reported as an error.
        if (latitudeLongitude is ITuple { Length: 2 } tuple
            && tuple[0] is double latitude
            && tuple[1] is double longitude)
        {
            // The text is the latitude, a comma with no space, then the longitude, each formatted
            // by ToCoordString.
            Clipboard.SetText(latitude.ToCoordString() + "," + longitude.ToCoordString());
            ShowToast("Координаты скопированы в буфер обмена");
            return;
        }

        ShowToastError("Системная ошибка получения координат");
    }

    private async void ReverseGeocodeMapCoordsContextMenu(object latitudeLongitude)
    {
        // Uses the same tuple unpacking as the copy handler, so both accept only the parameter
        // built by the map menu.
        if (latitudeLongitude is ITuple { Length: 2 } tuple
            && tuple[0] is double latitude
            && tuple[1] is double longitude)
        {
            // RequestReverseGeocode returns without a request when the feature is off in settings.
            // The menu already disables the item in that case.
            await RequestReverseGeocode(latitude, longitude);
            return;
        }

        ShowToastError("Системная ошибка получения координат");
    }

    private void CopyPlacemarkNameToClipboardContextMenu(object _)
    {
        // Without a selection nothing happens, and no toast is shown.
        if (LastSelectedPlacemark == null) return;

        var text = LastSelectedPlacemark.Name;
        // A null or empty name leaves the clipboard untouched and shows an informational toast
        // instead.
        if (!string.IsNullOrEmpty(text))
        {
            Clipboard.SetText(text);
            ShowToast($"Наименование \"{text}\" скопировано в буфер обмена");
        }
        else
        {
            ShowToast("У выбранного элемента нет наименования");
        }

        // The selection is cleared after each placemark menu action, which also clears the
        // selection on the view.
        LastSelectedPlacemark = null;
    }

    private void CopyPlacemarkIdToClipboardContextMenu(object _)
    {
        if (LastSelectedPlacemark == null) return;

        Clipboard.SetText(LastSelectedPlacemark.Id.ToString());
        ShowToast("Идентификатор метки скопирован в буфер обмена");

        LastSelectedPlacemark = null;
    }

    private void CopyPlacemarkFeatureToClipboardContextMenu(object _)
    {
        if (LastSelectedPlacemark == null) return;

        // Uses the same GeoJSON serialization that the error logs use when a placemark cannot be
        // displayed.
        Clipboard.SetText(MapGeoJsonUtil.SerializePlacemarkFeature(LastSelectedPlacemark));
        ShowToast("GeoJSON метки скопирован в буфер обмена");

        LastSelectedPlacemark = null;
    }

    private async void EditPlacemarkBindingsContextMenu(object _)
    {
        if (LastSelectedPlacemark == null) return;

        // The await lasts until the dialog closes, so the placemark stays selected on the map
        // while it is being edited.
        await OpenPlacemarkTechParamEditorDialog();
        LastSelectedPlacemark = null;
    }

    /// <summary>
    /// The selection is cleared even when the parameter is not a Guid. A "not found" result is
    /// reported by OpenDocumentInThisTab itself.
    /// </summary>
    public async void OpenDocumentInThisTabContextMenu(object documentIdBinding)
    {
        if (documentIdBinding is Guid documentId)
        {
            await OpenDocumentInThisTab(documentId);
        }

        LastSelectedPlacemark = null;
    }

    public async void OpenDocumentInNewTabContextMenu(object documentIdBinding)
    {
        if (documentIdBinding is Guid documentId)
        {
            await OpenDocumentInNewTab(documentId);
        }

        LastSelectedPlacemark = null;
    }

    public async void OpenDocumentInOverviewContextMenu(object documentIdBinding)
    {
        if (documentIdBinding is Guid documentId)
        {
            await OpenDocumentInOverview(documentId);
        }

        LastSelectedPlacemark = null;
    }

    public async void OpenDocumentWithGlobalDocIdContextMenu(object documentIdBinding)
    {
        if (documentIdBinding is Guid documentId)
        {
            await OpenDocumentWithGlobalDocId(documentId);
        }

        LastSelectedPlacemark = null;
    }

    /// <summary>
    /// OpenEquipment opens the scheme at the GlobalDocId location and reports no error of its own.
    /// </summary>
    private async void OpenEquipmentContextMenu(object equipmentIdBinding)
    {
        if (equipmentIdBinding is Guid equipmentId)
        {
            await OpenEquipment(equipmentId);
        }

        LastSelectedPlacemark = null;
    }

    /// <summary>
    /// ToString throws when the bound process value is null.
    /// </summary>
    private void StartProcessContextMenu(object processInfo)
    {
        StartProcess(processInfo.ToString());
        LastSelectedPlacemark = null;
    }

    /// <summary>
    /// The selection is kept after adding a binding, so several bindings can be pasted onto the
    /// same placemark in a row.
    /// </summary>
    private async void AddTmTagFromClipboardContextMenu(object _)
    {
        if (LastSelectedPlacemark == null) return;
        // The clipboard is read again at click time. If its text changed after the menu was built
        // and no longer parses, the click silently does nothing.
        if (!TmAddr.TryParse(Clipboard.GetText(), out var tmAddr)) return;

        await AddTmTagToPlacemark(LastSelectedPlacemark, tmAddr);
    }

    private async void AddDocumentFromClipboardContextMenu(object _)
    {
        if (LastSelectedPlacemark == null) return;
        if (!Guid.TryParse(Clipboard.GetText(), out var documentId)) return;

        await AddDocumentToPlacemark(LastSelectedPlacemark, documentId);
    }

    private async void AddEquipmentFromClipboardContextMenu(object _)
    {
        if (LastSelectedPlacemark == null) return;
        // Only the parsed value's CimGuid is kept and stored as the equipment id of the binding.
        if (!Tob.TryParse(Clipboard.GetText(), out var tob)) return;

        await AddEquipmentToPlacemark(LastSelectedPlacemark, tob.CimGuid);
    }

    private async void ReplacePlacemarkFeatureFromClipboardContextMenu(object _)
    {
        if (LastSelectedPlacemark == null) return;

        // Passes the raw text to the string overload, which parses it and asks for confirmation
        // before replacing anything.
        await ReplacePlacemarkFeature(LastSelectedPlacemark, Clipboard.GetText());
        LastSelectedPlacemark = null;
    }

    private async void DeletePlacemarkContextMenu(object _)
    {
        if (LastSelectedPlacemark == null) return;
        // DeletePlacemark asks for confirmation. The selection is cleared afterwards whether the
        // placemark was deleted or not.
        await DeletePlacemark(LastSelectedPlacemark);

        LastSelectedPlacemark = null;
    }

    /// <summary>
    /// Puts the glyph into BelbenoGlyph. The "TelerikIcon" variants below put it into Glyph
    /// instead, and each menu item uses one of the two.
    /// </summary>
    private void AddContextMenuItem(string name, ICommand command, bool isEnabled = true, char glyph = default)
    {
        ContextMenu.Add(new CommandItem()
        {
            DisplayName = name,
            Command = command,
            IsEnabled = isEnabled,
            BelbenoGlyph = glyph
        });
    }

    private void AddContextMenuItemTelerikIcon(string name, ICommand command, bool isEnabled, char glyph)
    {
        ContextMenu.Add(new CommandItem()
        {
            DisplayName = name,
            Command = command,
            IsEnabled = isEnabled,
            Glyph = glyph
        });
    }

    /// <summary>
    /// Same as AddContextMenuItem but stores a CommandParameter, which the RelayCommand passes to
    /// its handler when the item is clicked.
    /// </summary>
    private void AddContextMenuItemWithParameter(string name, ICommand command, object commandParameter, bool isEnabled = true, char glyph = default)
    {
        ContextMenu.Add(new CommandItem()
        {
            DisplayName = name,
            Command = command,
            CommandParameter = commandParameter,
            IsEnabled = isEnabled,
            BelbenoGlyph = glyph
        });
    }

    private void AddContextMenuItemTelerikIconWithParameter(string name, ICommand command, object commandParameter, bool isEnabled = true, char glyph = default)
    {
        ContextMenu.Add(new CommandItem()
        {
            DisplayName = name,
            Command = command,
            CommandParameter = commandParameter,
            IsEnabled = isEnabled,
            Glyph = glyph
        });
    }

    /// <summary>
    /// Separators are added before each binding group, so a placemark with several bindings shows
    /// them as separate blocks.
    /// </summary>
    private void AddContextMenuSeparator()
    {
        ContextMenu.Add(new SeparatorItem());
    }

    /// <summary>
    /// Fills the tool menu returned by CollectToolMenu rather than the right-click menu.
    /// </summary>
    private void AddExtraContextMenuItem(string name, ICommand command, bool isEnabled = true, char belbenoGlyph = default)
    {
        ExtraContextMenu.Add(new CommandItem
        {
            DisplayName = name,
            Command = command,
            IsEnabled = isEnabled,
            BelbenoGlyph = belbenoGlyph
        });
    }

    private void AddExtraContextTelerikIconMenuItem(string name, ICommand command, bool isEnabled = true, char glyph = default)
    {
        ExtraContextMenu.Add(new CommandItem
        {
            DisplayName = name,
            Command = command,
            IsEnabled = isEnabled,
            Glyph = glyph
        });
    }

    private void AddExtraContextMenuSeparator()
    {
        ExtraContextMenu.Add(new SeparatorItem());
    }

    /// <summary>
    /// The item starts unchecked. The coerce hook calls the callback with the requested state and
    /// returns that state unchanged, so every toggle is accepted.
    /// </summary>
    private void AddExtraContextMenuToggleItem(string name, Action<bool> callback)
    {
        ExtraContextMenu.Add(new CheckableItem(false)
        {
            DisplayName = name,
            CoerceInputHook = isChecked =>
            {
                callback(isChecked);
                return isChecked;
            }
        });
    }

    #endregion

    #region Map

    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Manual;
    /// <summary>
    /// Matches the MapV2Context returned by CreateSerializationDocumentContext and expected by
    /// CustomizeImpl and the load routine.
    /// </summary>
    public override Type SerializableContextType => typeof(MapV2Context);

    /// <summary>
    /// Read once in the constructor from the application settings. Later changes to those settings
    /// reach only newly created documents.
    /// </summary>
    public MapSettings MapSettings { get; }

    private MapInfo _mapInfo;

    /// <summary>
    /// Holds the saved default centre and zoom. Loading sets it, SaveMapInfo replaces it, and
    /// ResetCenterAndZoomLevel and the geocode service read it.
    /// </summary>
    public MapInfo MapInfo
    {
        get => _mapInfo;
        private set
        {
            if (Equals(_mapInfo, value)) return;
            _mapInfo = value;
            OnPropertyChanged(nameof(MapInfo));
        }
    }

    /// <summary>
    /// A plain list with no change events. Additions and removals reach the map only through
    /// RefreshVisualPlacemarks, which builds a new virtualization source.
    /// </summary>
    public List<MapPlacemark> Placemarks { get; } = [];

    /// <summary>
    /// Keyed by the address packed with ToTma. Each value is the one tag instance shared by every
    /// binding with that address, and these are the instances that the update calls refresh.
    /// </summary>
    public Dictionary<int, TmStatus> IndexedTmStatuses { get; } = [];
    public Dictionary<int, TmAnalog> IndexedTmAnalogs { get; } = [];
    public Dictionary<int, TmAccum> IndexedTmAccums { get; } = [];

    /// <summary>
    /// Filled from the optional user file during loading. The location of each entry follows its
    /// latitude and longitude analogs.
    /// </summary>
    public IObservableCollection<MapDynamicPlacemark> DynamicPlacemarks { get; } = new BindableCollection<MapDynamicPlacemark>();

    /// <summary>
    /// Stays at 1 until InitMapProperties copies the minimum from the settings on the first polling
    /// activation.
    /// </summary>
    private int _minZoomLevel = 1;

    public int MinZoomLevel
    {
        get => _minZoomLevel;
        set
        {
            if (_minZoomLevel == value) return;
            _minZoomLevel = value;
            OnPropertyChanged(nameof(MinZoomLevel));
        }
    }

    private int _maxZoomLevel = 20;

    public int MaxZoomLevel
    {
        get => _maxZoomLevel;
        set
        {
            if (_maxZoomLevel == value) return;
            _maxZoomLevel = value;
            OnPropertyChanged(nameof(MaxZoomLevel));
        }
    }

    private int _zoomLevel = 1;

    /// <summary>
    /// The setter does no clamping. ZoomIn, ZoomOut and ResetZoomLevel keep the value within
    /// MinZoomLevel and MaxZoomLevel themselves.
    /// </summary>
    public int ZoomLevel
    {
        get => _zoomLevel;
        set
        {
            if (_zoomLevel == value) return;
            _zoomLevel = value;
            OnPropertyChanged(nameof(ZoomLevel));
        }
    }

    private Location _center;

    public Location Center
    {
        get => _center;
        set
        {
            // An assignment that Location.Equals finds equal raises no event, so assigning the
            // same location again causes no view update.
            if (Location.Equals(_center, value)) return;
            _center = value;
            OnPropertyChanged(nameof(Center));
        }
    }

    private bool _isBusy;

    /// <summary>
    /// Shared by loading and by reverse geocoding. Each of them turns it off on its own success and
    /// failure paths.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (_isBusy == value) return;
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    private string _busyContent;

    /// <summary>
    /// Changed at each loading stage, so the busy indicator names the step that is running.
    /// </summary>
    public string BusyContent
    {
        get => _busyContent;
        private set
        {
            if (string.Equals(_busyContent, value, StringComparison.Ordinal)) return;
            _busyContent = value;
            OnPropertyChanged(nameof(BusyContent));
        }
    }

    private string _loadErrorMessage;

    /// <summary>
    /// Cleared at the start of each load and filled only when the load throws. A successful load
    /// leaves it null.
    /// </summary>
    public string LoadErrorMessage
    {
        get => _loadErrorMessage;
        private set
        {
            if (string.Equals(_loadErrorMessage, value, StringComparison.Ordinal)) return;
            _loadErrorMessage = value;
            OnPropertyChanged(nameof(LoadErrorMessage));
        }
    }

    private bool _isContainerVisible;

    public bool IsContainerVisible
    {
        get => _isContainerVisible;
        private set
        {
            if (_isContainerVisible == value) return;
            _isContainerVisible = value;
            OnPropertyChanged(nameof(IsContainerVisible));
        }
    }


    private bool _isOpenStreetMapCopyrightVisible = true;

    public bool IsOpenStreetMapCopyrightVisible
    {
        get => _isOpenStreetMapCopyrightVisible;
        private set
        {
            if (_isOpenStreetMapCopyrightVisible == value) return;
            _isOpenStreetMapCopyrightVisible = value;
            OnPropertyChanged(nameof(IsOpenStreetMapCopyrightVisible));
        }
    }

    private MapPlacemark _lastSelectedPlacemark;

    /// <summary>
    /// The one placemark that the placemark menu actions, dialogs and side editor act on. The
    /// setter updates the selection on the view before raising its change event.
    /// </summary>
    private MapPlacemark LastSelectedPlacemark
    {
        get => _lastSelectedPlacemark;
        set
        {
            if (Equals(_lastSelectedPlacemark, value)) return;
            _lastSelectedPlacemark = value;
            OnLastSelectedPlacemarkChanged();
            OnPropertyChanged(nameof(LastSelectedPlacemark));
        }
    }

    /// <summary>
    /// ContextMenu is rebuilt on every right click. ExtraContextMenu is built once per load and
    /// returned by CollectToolMenu.
    /// </summary>
    public IObservableCollection<ItemBase> ContextMenu { get; } = new BindableCollection<ItemBase>();
    public IObservableCollection<ItemBase> ExtraContextMenu { get; } = new BindableCollection<ItemBase>();

    /// <summary>
    /// Computed from the three dictionaries, which raise no change events, so the load routine
    /// refreshes its binding by hand.
    /// </summary>
    public bool HasTelemetry => IndexedTmStatuses.Count > 0 || IndexedTmAnalogs.Count > 0 || IndexedTmAccums.Count > 0;
    public bool IsAckEnabled => _userService.CanAck() && HasTelemetry;
    /// <summary>
    /// Edit rights here are the user's right to edit global client settings. This check gates
    /// EnterEditMode and the tech parameter editor dialog.
    /// </summary>
    public bool CanUserEditMap => _userService.CanEditGlobalClientSettings();

    #endregion

    #region Layers List

    public IObservableCollection<MapLayer> Layers { get; } = new BindableCollection<MapLayer>();

    /// <summary>
    /// Layers from mapLayers.json, keyed by exact layer name. A placemark whose LayerName matches a
    /// key joins that instance rather than a newly created layer.
    /// </summary>
    readonly Dictionary<string, MapLayer> _predefinedLayers = [];

    #endregion

    #region Search

    public IObservableCollection<MapSearchResult> SearchResults { get; } = new BindableCollection<MapSearchResult>();

    #endregion

    #region Fields

    private readonly IInfrastructure _infr;
    private readonly IShell _shell;
    private readonly IOikDataApi _api;
    private readonly IUserService _userService;

    private readonly MapPlacemarkService _placemarkService;
    private readonly IMapGeocodeService _geocodeService;

    /// <summary>
    /// Null until OnViewLoaded. OnLastSelectedPlacemarkChanged is the only method here that
    /// tolerates a missing view, so the others that use it require the view to be loaded.
    /// </summary>
    private IMapV2DocumentView _view;

    /// <summary>
    /// These targets are taken from the opening context during loading and held until the first
    /// polling activation, when the view exists and focusing can work.
    /// </summary>
    private TmAddr _tmAddrToHighlight;
    private Guid? _placemarkToHighlight;

    #endregion

    #region Constructor

    [ImportingConstructor]
    public MapV2DocumentViewModel(
        IInfrastructure infr,
        IShell shell,
        IOikDataApi api,
        IUserService userService,
        MapPlacemarkService placemarkService,
        IMapGeocodeService geocodeService
    )
    {
        _infr = infr;
        _shell = shell;
        _api = api;
        _userService = userService;
        _placemarkService = placemarkService;
        _placemarkService.SetOwner(this);
        _geocodeService = geocodeService;
        _geocodeService.SetOwner(this);

        MapSettings = _infr.DataContext.GetAppSettings().MapToMapSettings();
        IsOpenStreetMapCopyrightVisible = MapSettings.Copyright == SettingsMapCopyright.OpenStreetMap;

        // Only the empty side screen is created here. Its panels depend on the edit mode and are
        // added at the end of loading.
        RegisterSideScreen();
        RegisterContextMenuCommands();
        RegisterHotKeysCommands();

        // Loading sets the display name again and appends the edit mode suffix when needed.
        DisplayName = "Карта";
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        // The view must implement IMapV2DocumentView. Otherwise the cast gives null and the next
        // call throws.
        _view = view as IMapV2DocumentView;
        _view.OnModelLoaded(this);
    }

    protected override object CreateSerializationDocumentContext()
    {
        // Only the edit mode is saved with the document. The highlight targets are used on opening
        // only and are not written back.
        return new MapV2Context() { IsEditMode = IsEditMode };
    }

    /// <summary>
    /// Restores only the edit mode from a saved context. Loading itself happens in
    /// CanChangeDocIdAsync.
    /// </summary>
    protected override void CustomizeImpl(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
    {
        if (documentContext is MapV2Context mapContext)
        {
            IsEditMode = mapContext.IsEditMode;
        }
    }

    /// <summary>
    /// Unlike loading, this focuses at once, so it needs the view and visuals in place. A null
    /// target returns quietly, while a target with no matching placemark shows the "not found"
    /// toast.
    /// </summary>
    public override void ApplyCustomSettings(object settings)
    {
        if (settings is MapV2Context mapContext)
        {
            TryFocusOnTmAddr(mapContext.TmAddrToHighlight);
            TryFocusOnPlacemark(mapContext.PlacemarkToHighlight);
        }
    }

    /// <summary>
    /// This returns false without loading when the id is null or unchanged, so reopening the same
    /// id does not reload. ReloadDocument goes through the shell instead.
    /// </summary>
    protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
    {
        if (VarKey.IsNull(newId) || VarKey.Equals(newId, DocId))
            return false;

        // The container is hidden while busy and stays hidden on failure, leaving only
        // LoadErrorMessage visible.
        IsContainerVisible = false;
        IsBusy = true;
        LoadErrorMessage = null;

        try
        {
            await HandleCanChangeDocIdAsync(newId, documentContext);

            // The container is shown only after every load step has succeeded.
            IsBusy = false;
            IsContainerVisible = true;
            return true;
        }
        catch (Exception ex)
        {
            IsBusy = false;
            LoadErrorMessage = $"Ошибка:{Environment.NewLine}{ex.Message}";

            return false;
        }
    }

    /// <summary>
    /// The load steps run in a fixed order. Placemarks come first, then layers and telemetry
    /// indexes built from them, then the catalogue fetch that needs the indexes. Any exception
    /// except one from layer loading aborts the load and is shown by CanChangeDocIdAsync.
    /// </summary>
    private async Task HandleCanChangeDocIdAsync(VarKey newId, object documentContext)
    {
        // Without a map context the document opens in view mode with no highlight targets, so
        // values from an earlier context are not reused.
        if (documentContext is MapV2Context mapContext)
        {
            IsEditMode = mapContext.IsEditMode;
            _tmAddrToHighlight = mapContext.TmAddrToHighlight;
            _placemarkToHighlight = mapContext.PlacemarkToHighlight;
        }
        else
        {
            IsEditMode = false;
            _tmAddrToHighlight = null;
            _placemarkToHighlight = null;
        }

        BusyContent = "Загружается карта...";
        // An exception from GetMapInfo aborts the whole load. MapInfo is also required later by
        // ResetCenterAndZoomLevel and geocoding.
        MapInfo = (await _infr.DbService.GetMapInfo()).MapToEntity();

        BusyContent = "Загружаются слои карты...";
        // A missing or malformed layers file is only logged. The map still opens, with layers
        // built from placemark layer names alone.
        try
        {
            LoadPredefinedLayers();
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка загрузки слоёв карты");
        }

        BusyContent = "Загружаются метки карты...";
        await LoadPlacemarks();
        LoadDynamicPlacemarks();

        // Layers are built before anything else reads placemark.Layer. Search, focus and the
        // virtualization source all check placemark.Layer.IsVisible.
        InitLayersFromPlacemarks();
        InitTelemetryFromPlacemarks();
        InitTelemetryFromDynamicPlacemarks();

        // Live values are fetched only outside edit mode. In edit mode only the catalogue data is
        // loaded, and OnPollingActivated starts no polling.
        if (HasTelemetry)
        {
            BusyContent = "Загружается номенклатура данных...";
            await UpdateTelemetryInfo();
            if (!IsEditMode)
            {
                BusyContent = "Загружаются текущие данные...";
                await UpdateTelemetry();
            }
        }

        // The name is reset before the suffix is added, so a repeated load does not stack
        // suffixes.
        DisplayName = "Карта";

        if (IsEditMode)
        {
            DisplayName += " — редактирование";
        }

        // The tool menu and the side screens are built only now, because both depend on the edit
        // mode that was settled at the start of the load.
        BuildExtraContextMenu();
        InitializeSideScreens();

        // HasTelemetry and IsAckEnabled are computed from the indexes filled above, which raise no
        // change events of their own, so the bindings are refreshed by hand here.
        NotifyOfPropertyChange(() => HasTelemetry);
        NotifyOfPropertyChange(() => IsAckEnabled);
    }

    /// <summary>
    /// The database fetch and the mapping to entities are timed separately at debug level. The
    /// mapped placemarks are appended to Placemarks.
    /// </summary>
    private async Task LoadPlacemarks()
    {
        IEnumerable<MapPlacemarkDto> placemarkDtos;
        using (Logger.OperationAt(LogEventLevel.Debug).Time("Placemarks: Loaded"))
        {
            placemarkDtos = await _infr.DbService.GetMapPlacemarks();
        }

        using (Logger.OperationAt(LogEventLevel.Debug).Time("Placemarks: Init"))
        {
            Placemarks.AddRange(placemarkDtos.Select(dto => dto.MapToEntity()));
        }
    }

    /// <summary>
    /// Collapses bindings that share a telemetry address onto one instance, so one poll updates
    /// every placemark bound to that address. The key is the address packed by ToTma, and the first
    /// binding seen for a key becomes the shared instance.
    /// </summary>
    private void InitTelemetryFromPlacemarks()
    {
        // предполагается использование одинаковых экземпляров для телесигналов и телеизмерений

        foreach (var placemark in Placemarks)
        {
            foreach (var binding in placemark.Bindings.Where(binding => binding.IsTmTag))
            {
                // Statuses, analogs and accums are indexed separately, so the same packed key may
                // appear in more than one dictionary without clashing. Bindings of any other tag
                // type are left as they are and are never polled.
                switch (binding.TmTag)
                {
                    case TmStatus tmStatus:
                        // The same packed int key form is used in all three dictionaries and for
                        // the dynamic placemark analogs.
                        var statusKey = tmStatus.TmAddr.ToTma();
                        if (IndexedTmStatuses.TryGetValue(statusKey, out var indexedStatus))
                        {
                            // The binding is repointed at the already indexed instance. Its own
                            // instance is dropped, and any state it held is lost.
                            binding.TmTag = indexedStatus;
                        }
                        else
                        {
                            IndexedTmStatuses.Add(statusKey, tmStatus);
                        }

                        break;
                    case TmAnalog tmAnalog:
                        var analogKey = tmAnalog.TmAddr.ToTma();
                        if (IndexedTmAnalogs.TryGetValue(analogKey, out var indexedAnalog))
                        {
                            binding.TmTag = indexedAnalog;
                        }
                        else
                        {
                            IndexedTmAnalogs.Add(analogKey, tmAnalog);
                        }

                        break;
                    case TmAccum tmAccum:
                        var accumKey = tmAccum.TmAddr.ToTma();
                        if (IndexedTmAccums.TryGetValue(accumKey, out var indexedAccum))
                        {
                            binding.TmTag = indexedAccum;
                        }
                        else
                        {
                            IndexedTmAccums.Add(accumKey, tmAccum);
                        }

                        break;
                }
            }
        }
    }

    /// <summary>
    /// This runs after InitTelemetryFromPlacemarks, so a coordinate analog that is also bound to a
    /// placemark shares the placemark's instance. The latitude and longitude analogs are keyed one
    /// by one, so two dynamic placemarks on the same addresses move together.
    /// </summary>
    private void InitTelemetryFromDynamicPlacemarks()
    {
        // предполагается использование одинаковых экземпляров для телеизмерений

        foreach (var dynamicPlacemark in DynamicPlacemarks)
        {
            // A dynamic placemark with a null latitude or longitude analog throws here.
            // LoadDynamicPlacemarks only filters out null entities, not entities with null
            // analogs.
            var latitudeKey = dynamicPlacemark.TmAnalogLatitude.TmAddr.ToTma();
            if (IndexedTmAnalogs.TryGetValue(latitudeKey, out var indexedLatitude))
            {
                dynamicPlacemark.TmAnalogLatitude = indexedLatitude;
            }
            else
            {
                // A coordinate address that no placemark binds is indexed here. Dynamic placemarks
                // alone therefore make HasTelemetry true and start polling.
                IndexedTmAnalogs.Add(latitudeKey, dynamicPlacemark.TmAnalogLatitude);
            }

            var longitudeKey = dynamicPlacemark.TmAnalogLongitude.TmAddr.ToTma();
            if (IndexedTmAnalogs.TryGetValue(longitudeKey, out var indexedLongitude))
            {
                dynamicPlacemark.TmAnalogLongitude = indexedLongitude;
            }
            else
            {
                IndexedTmAnalogs.Add(longitudeKey, dynamicPlacemark.TmAnalogLongitude);
            }
        }
    }

    /// <summary>
    /// The first activation needs the view, which OnViewLoaded sets, and the loaded MapInfo. The
    /// view's provider and zoom thresholds have to be set before placemarks are virtualized.
    /// </summary>
    protected override void OnPollingActivated(bool isFirst)
    {
        if (isFirst)
        {
            // Needs MapInfo from the completed load and the settings read in the constructor.
            _geocodeService.Prepare(MapSettings, MapInfo);

            InitMapProperties();
            InitVisualPlacemarks();
            InitDynamicPlacemarks();

            // The centre and zoom are reset before the virtualization source is created, so the
            // first query uses the saved default view rather than the control's initial one.
            ResetCenterAndZoomLevel();
            RefreshVisualPlacemarks();

            // Focusing works from here on, because the visuals exist and the virtualization source
            // has just been set.
            TryFocusOnTmAddr(_tmAddrToHighlight);
            TryFocusOnPlacemark(_placemarkToHighlight);

            // The pending highlight targets are used once only, and later activations do not
            // refocus on them.
            _tmAddrToHighlight = null;
            _placemarkToHighlight = null;
        }

        if (HasTelemetry && !IsEditMode)
        {
            // A new update service is created on every activation. OnPollingDeactivated stops it
            // without awaiting, so a poll already running may finish after deactivation.
            _updateService = new UpdateService(this);
            // The start is not awaited, and the loop runs on its own until OnPollingDeactivated
            // stops this instance.
            _updateService.StartAsync();
        }
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        if (HasTelemetry && !IsEditMode)
        {
            // The null-conditional call covers a deactivation that comes before any activation has
            // created a service.
            _updateService?.StopAsync();
        }

        if (isLast)
        {
            // The map control is released only on the last deactivation. After that the view must
            // not be used.
            _view.DisposeMap();
        }
    }

    /// <summary>
    /// The virtualization thresholds are the distinct zoom levels at which layer visibility or
    /// label visibility changes, together with the minimum zoom. For example, a minimum of 3 and
    /// layers at 10 and 14 with a label level of 14 give thresholds 3, 10, 14. Layer values of 0 or
    /// below mean no threshold and are skipped.
    /// </summary>
    private void InitMapProperties()
    {
        // The zoom bounds come from the settings, and the tile provider is built from the tile URL
        // format in the settings.
        MinZoomLevel = MapSettings.MinZoomLevel;
        MaxZoomLevel = MapSettings.MaxZoomLevel;
        _view.SetProvider(new MapV2Provider(new MapV2Source(MapSettings.TileUrlFormat)));

        List<int> zoomLevelThresholds = [MapSettings.MinZoomLevel];

        foreach (var layer in Layers)
        {
            if (layer.MinZoomLevel > 0) zoomLevelThresholds.Add(layer.MinZoomLevel);
            if (layer.LabelMinZoomLevel > 0) zoomLevelThresholds.Add(layer.LabelMinZoomLevel);
        }

        // Duplicates are removed before sorting ascending, so a layer level that equals the
        // minimum zoom adds no extra threshold.
        _view.SetVirtualizationZoomThresholds(zoomLevelThresholds.Distinct().OrderBy(z => z));
    }

    private void InitVisualPlacemarks()
    {
        using var t = Logger.OperationAt(LogEventLevel.Debug).Time("Visual Placemarks: Init");
        foreach (var placemark in Placemarks)
        {
            // A placemark that cannot be displayed stays in Placemarks and in its layer. It is
            // only logged, with its id and GeoJSON.
            if (!InitVisualsFromPlacemark(placemark))
            {
                Logger.Error("Невозможно отобразить на карте метку {Id}   {Feature}", placemark.Id, MapGeoJsonUtil.SerializePlacemarkFeature(placemark));
            }
        }
    }

    /// <summary>
    /// This returns false when the geometry cannot be turned into a visual. In that case the
    /// placemark keeps its previous visuals, if it had any.
    /// </summary>
    private bool InitVisualsFromPlacemark(MapPlacemark placemark)
    {
        // Returns null for geometry that cannot be drawn. The UseLineAreaToHighlight setting is
        // passed to the visual's creation.
        var visualPlacemark = placemark.CreateVisualPlacemark(MapSettings.UseLineAreaToHighlight);
        if (visualPlacemark == null) return false;
        var visualLabel = placemark.CreatePlacemarkLabel(visualPlacemark);
        MapUtil.LinkPlacemarkWithVisuals(placemark, visualPlacemark, visualLabel);
        return true;
    }

    /// <summary>
    /// Notifications are suspended while every placemark's location and subscriptions are set, and
    /// then one Refresh replaces the per-item change events.
    /// </summary>
    private void InitDynamicPlacemarks()
    {
        DynamicPlacemarks.IsNotifying = false;
        foreach (var placemark in DynamicPlacemarks)
        {
            // Both calls rely on the shared analog instances assigned in
            // InitTelemetryFromDynamicPlacemarks, so later polls of those instances reach these
            // placemarks.
            placemark.UpdateLocation();
            placemark.SubscribeToTmChanges();
        }

        DynamicPlacemarks.IsNotifying = true;
        DynamicPlacemarks.Refresh();
    }

    /// <summary>
    /// Picks the first placemark, in Placemarks order, that has a telemetry binding with an equal
    /// address. Other placemarks bound to the same address are never focused this way.
    /// </summary>
    public bool TryFocusOnTmAddr(TmAddr tmAddr)
    {
        if (tmAddr == null) return false;

        var placemark = Placemarks
            .FirstOrDefault(pl => pl.Bindings
                .Any(b => b.IsTmTag && b.TmTag.TmAddr.Equals(tmAddr)));

        return TryFocusOnPlacemark(placemark);
    }

    private bool TryFocusOnPlacemark(Guid? id)
    {
        if (id == null) return false;

        // Matches the first placemark with an equal Id. A missing id passes null on to the
        // overload below, which shows the "not found" toast.
        var placemark = Placemarks.FirstOrDefault(pl => pl.Id == id);

        return TryFocusOnPlacemark(placemark);
    }

    /// <summary>
    /// Focus is refused for placemarks on hidden layers, because the virtualization source leaves
    /// them off the map. Each failure shows its own toast.
    /// </summary>
    private bool TryFocusOnPlacemark(MapPlacemark placemark)
    {
        if (placemark == null)
        {
            ShowToastError("Не найдена метка для перехода");
            return false;
        }

        if (!placemark.Layer.IsVisible)
        {
            ShowToastError("Метка для перехода не видна на карте из-за настройки слоя");
            return false;
        }

        // Selecting first makes the view mark the placemark before the camera moves to it.
        LastSelectedPlacemark = placemark;
        _view.FocusVisualPlacemark(placemark.VisualPlacemark, MapSettings.KeepZoomWhenFocusing);
        return true;
    }

    /// <summary>
    /// Dynamic placemarks have no layer check and do not change LastSelectedPlacemark. Only the
    /// view's focus is used.
    /// </summary>
    private bool TryFocusOnDynamicPlacemark(MapDynamicPlacemark dynamicPlacemark)
    {
        if (dynamicPlacemark == null)
        {
            ShowToastError("Не найдена метка для перехода");
            return false;
        }

        _view.FocusDynamicPlacemark(dynamicPlacemark, MapSettings.KeepZoomWhenFocusing);
        return true;
    }

    /// <summary>
    /// A new source object is built on each call and reads Placemarks and layer visibility at that
    /// moment. Every change to either must be followed by this call.
    /// </summary>
    public void RefreshVisualPlacemarks()
    {
        _view.SetVirtualizationSource(new MapV2PlacemarkVirtualizationSource(this));
    }

    private void ResetCenterAndZoomLevel()
    {
        // A new Location is assigned, so Center's setter compares it and raises a change when it
        // differs.
        Center = new Location(MapInfo.CenterLatitude, MapInfo.CenterLongitude);
        ResetZoomLevel();
    }

    /// <summary>
    /// The saved zoom is clamped into the current range. For example, a saved 22 with a maximum of
    /// 20 gives 20. The checks assume MinZoomLevel is not greater than MaxZoomLevel.
    /// </summary>
    private void ResetZoomLevel()
    {
        var zoomLevel = MapInfo.ZoomLevel;
        if (zoomLevel < MinZoomLevel) zoomLevel = MinZoomLevel;
        if (zoomLevel > MaxZoomLevel) zoomLevel = MaxZoomLevel;

        ZoomLevel = zoomLevel;
    }

    /// <summary>
    /// The shift halves with each zoom step. At zoom 10 one step moves 17.5 / 1024 ≈ 0.017° of
    /// longitude or 10 / 1024 ≈ 0.0098° of latitude. Despite its name, degreesPerPixel is 2^zoom.
    /// Longitude is subtracted for a positive x, so MoveLeft, which passes x = -1, increases it.
    /// </summary>
    private void Move(int x, int y)
    {
        var degreesPerPixel = Math.Pow(2, ZoomLevel);

        // Location is copied into a local and assigned back, so Center's setter runs and raises
        // its change event. Changing Center.Latitude in place would not raise it.
        var center = Center;
        if (x != 0) center.Longitude -= (x * 17.5) / degreesPerPixel;
        if (y != 0) center.Latitude += (y * 10) / degreesPerPixel;
        Center = center;
    }

    /// <summary>
    /// Zooms to MaxZoomLevel unless KeepZoomWhenFocusing is set. The centre is then highlighted on
    /// the view.
    /// </summary>
    public void MoveToAndHighlight(double latitude, double longitude)
    {
        Center = new Location(latitude, longitude);

        if (!MapSettings.KeepZoomWhenFocusing)
        {
            ZoomLevel = MaxZoomLevel;
        }

        _view.HighlightCenter();
    }

    private void ZoomIn()
    {
        // The >= check leaves a zoom above the maximum unchanged instead of raising it further.
        if (ZoomLevel >= MaxZoomLevel) return;
        ZoomLevel++;
    }

    private void ZoomOut()
    {
        if (ZoomLevel <= MinZoomLevel) return;
        ZoomLevel--;
    }

    private void FitPlacemarksToWindow()
    {
        _view.FitPlacemarksToWindow();
    }


    /// <summary>
    /// The view is null before it has loaded, so selection changes made then are not shown on it.
    /// </summary>
    public void OnLastSelectedPlacemarkChanged()
    {
        if (LastSelectedPlacemark != null)
        {
            _view?.SelectVisualPlacemark(LastSelectedPlacemark.VisualPlacemark);
        }
        else
        {
            _view?.ClearSelection();
        }
    }

    public void HandleOutsideMouseLeftButton()
    {
        LastSelectedPlacemark = null;
    }

    public void HandleOutsideMouseRightButton(double latitude, double longitude)
    {
        BuildContextMenuForMap(latitude, longitude);
    }

    /// <summary>
    /// In view mode the dialog is started without awaiting, so this handler returns while the
    /// dialog is open. OpenPlacemarkDialog clears the selection once the dialog closes.
    /// </summary>
    public void HandlePlacemarkMouseLeftButton(MapPlacemark placemark)
    {
        if (placemark == null) return;

        LastSelectedPlacemark = placemark;
        if (IsEditMode)
        {
            HandlePlacemarkMouseLeftButtonInEditMode();
            return;
        }

        OpenPlacemarkDialog();
    }

    /// <summary>
    /// Selecting before building the menu matters, because the menu's handlers act on
    /// LastSelectedPlacemark rather than on a parameter.
    /// </summary>
    public void HandlePlacemarkMouseRightButton(MapPlacemark placemark)
    {
        if (placemark == null) return;

        LastSelectedPlacemark = placemark;
        BuildContextMenuForPlacemark(LastSelectedPlacemark);
    }

    /// <summary>
    /// This returns silently when reverse geocoding is off in settings, even for callers that do
    /// not check the flag, such as the dynamic placemark click.
    /// </summary>
    private async Task RequestReverseGeocode(double latitude, double longitude, string customHeader = null)
    {
        if (!MapSettings.IsReverseGeocodeAvailable) return;
        // The busy text is set before the indicator turns on, so the indicator never shows stale
        // loading text.
        BusyContent = "Выполняется поиск...";
        IsBusy = true;
        try
        {
            var result = await _geocodeService.GetReverseGeocodeResult(latitude, longitude);
            // The busy state is cleared before the dialog opens, because the dialog await lasts
            // until the user closes it.
            IsBusy = false;
            await OpenReverseGeocodeDialog(result, customHeader);
        }
        catch (Exception e)
        {
            IsBusy = false;
            ShowToastError("Ошибка запроса: " + e.Message);
        }
    }

    #endregion

    #region Telemetry

    /// <summary>
    /// Nothing is returned. The results land on the indexed tag instances, which every binding
    /// shares.
    /// </summary>
    private async Task UpdateTelemetryInfo()
    {
        if (!HasTelemetry) return;

        // The three kinds are fetched concurrently. If any one fails, the exception reaches the
        // caller after all of them have finished.
        await Task.WhenAll(
            _api.UpdateStatusesPropertiesAndClassData(IndexedTmStatuses),
            _api.UpdateAnalogsPropertiesAndClassData(IndexedTmAnalogs),
            _api.UpdateAccumsPropertiesAndClassData(IndexedTmAccums)
        );
    }

    private async Task UpdateTelemetry()
    {
        if (!HasTelemetry) return;

        // Copies of the value lists are passed. This runs once during loading outside edit mode
        // and then after every UpdateInterval in the update service loop.
        await Task.WhenAll(
            _api.UpdateStatuses(IndexedTmStatuses.Values.ToList()),
            _api.UpdateAnalogs(IndexedTmAnalogs.Values.ToList()),
            _api.UpdateAccums(IndexedTmAccums.Values.ToList())
        );
    }

    /// <summary>
    /// Collects the addresses of the indexed statuses and analogs, leaving out accums. With none, a
    /// toast is shown and no archive is opened.
    /// </summary>
    public void OpenEventsArchive()
    {
        var tmAddrs = IndexedTmStatuses.Values.Select(a => a.TmAddr)
            .Concat(IndexedTmAnalogs.Values.Select(a => a.TmAddr))
            .ToList();

        if (tmAddrs.Count == 0)
        {
            ShowToast("На схеме отсутствуют сигналы и измерения");
            return;
        }

        _shell.OpenEventsArchiveInNewTab(tmAddrs);
    }

    #endregion

    #region Context Menu Actions

    /// <summary>
    /// The four open methods differ only in the location passed. A false result from
    /// TryOpenDocumentInLocation is reported as the document not being in the database.
    /// </summary>
    private async Task OpenDocumentInThisTab(Guid documentId)
    {
        var result = await TryOpenDocumentInLocation(DocumentOpenLocation.ActiveTab, documentId);

        if (!result)
        {
            ShowToastError("Ошибка: документ не найден в базе");
        }
    }

    private async Task OpenDocumentInNewTab(Guid documentId)
    {
        var result = await TryOpenDocumentInLocation(DocumentOpenLocation.NewTab, documentId);

        if (!result)
        {
            ShowToastError("Ошибка: документ не найден в базе");
        }
    }

    private async Task OpenDocumentInOverview(Guid documentId)
    {
        var result = await TryOpenDocumentInLocation(DocumentOpenLocation.Overview, documentId);

        if (!result)
        {
            ShowToastError("Ошибка: документ не найден в базе");
        }
    }

    private async Task OpenDocumentWithGlobalDocId(Guid documentId)
    {
        var result = await TryOpenDocumentInLocation(DocumentOpenLocation.GlobalDocId, documentId);

        if (!result)
        {
            ShowToastError("Ошибка: документ не найден в базе");
        }
    }

    private async Task OpenEquipment(Guid equipmentId)
    {
        await OpenSchemeInLocation(DocumentOpenLocation.GlobalDocId, equipmentId);
    }

    /// <summary>
    /// SplitFilenameArguments divides the bound value into a file name and arguments. The arguments
    /// then pass through ProcessServiceArguments before the process starts.
    /// </summary>
    private void StartProcess(string processInfo)
    {
        var (filename, arguments) = processInfo.SplitFilenameArguments();

        ProcessUtil.Start(filename, _infr.ProcessServiceArguments(arguments));
    }

    /// <summary>
    /// Acknowledgement goes one tag at a time in sequence, statuses before analogs. Accums are
    /// never acknowledged. An exception stops the loop partway and, since the method is async void,
    /// escapes unhandled.
    /// </summary>
    public async void AckAll()
    {
        if (!_userService.CanAck())
        {
            ShowToastError("Недостаточно прав для квитирования");
            return;
        }

        // Tags not yet initialized are skipped, because their unacked flag does not yet reflect
        // server state.
        var unackedStatuses = IndexedTmStatuses.Values
            .Where(static s => s.IsInit && s.IsUnacked);

        foreach (var unackedStatus in unackedStatuses)
        {
            await _api.AckStatus(unackedStatus);
        }

        var unackedAnalogs = IndexedTmAnalogs.Values
            .Where(static a => a.IsInit && a.IsUnacked);

        foreach (var unackedAnalog in unackedAnalogs)
        {
            await _api.AckAnalog(unackedAnalog);
        }

        // Shown once both loops have finished, including when no tag needed acknowledgement.
        ShowToast("Команда квитирования на схеме подана");
    }

    /// <summary>
    /// The map is reopened in the same tab with a new context. This is the only way the mode
    /// switches, because the load routine sets up the menus and side screens for one mode only.
    /// </summary>
    private void ReloadDocument(bool isEditMode)
    {
        // The new context carries only the edit mode, so the reopened map has no highlight
        // targets.
        _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), VarKeys.MapV2, VarKeys.MapV2, new MapV2Context { IsEditMode = isEditMode });
    }

    public void HideOpenStreetMapCopyright()
    {
        IsOpenStreetMapCopyrightVisible = false;
    }

    #endregion

    #region Exports

    /// <summary>
    /// The workspace bar tools are given this view model, so they act on this map instance.
    /// </summary>
    protected override ICustomTools CreateToolsForExportToWorkspaceBar()
    {
        return new MapV2Tools(this);
    }

    #endregion

    #region Properties Container

    private bool _isDynamicPlacemarksContainerVisible;

    public bool IsDynamicPlacemarksContainerVisible
    {
        get => _isDynamicPlacemarksContainerVisible;
        set
        {
            if (_isDynamicPlacemarksContainerVisible == value) return;
            _isDynamicPlacemarksContainerVisible = value;
            OnPropertyChanged(nameof(IsDynamicPlacemarksContainerVisible));
        }
    }

    /// <summary>
    /// A missing file means no dynamic placemarks. A malformed file throws into the load and fails
    /// the whole map, unlike the layers file. A null JSON root is treated as empty.
    /// </summary>
    private void LoadDynamicPlacemarks()
    {
        var dynamicPlacemarksFilename = Path.Combine(_infr.UserDirPath, "mapDynamicPlacemarks.json");
        // Without the file the map simply has no dynamic placemarks, and the panel list stays
        // empty.
        if (!File.Exists(dynamicPlacemarksFilename)) return;

        var dynamicPlacemarkDtos =
            JsonConvert.DeserializeObject<Collection<MapDynamicPlacemarkDto>>(File.ReadAllText(dynamicPlacemarksFilename));

        // Entities that MapToEntity returns as null are dropped, so one invalid entry does not
        // fail the load.
        var placemarks = dynamicPlacemarkDtos
                ?.Select(dto => dto.MapToEntity())
                .Where(dynamicPlacemark => dynamicPlacemark != null)
                .ToList()
            ;

        if (placemarks != null && placemarks.Count > 0)
        {
            DynamicPlacemarks.AddRange(placemarks);
        }
    }

    /// <summary>
    /// The other overlays are closed first. This panel is excluded so that the toggle alone decides
    /// its new state.
    /// </summary>
    public void ToggleDynamicPlacemarksContainer()
    {
        CloseExtra(closeDynamicPlacemarksContainer: false);
        IsDynamicPlacemarksContainerVisible = !IsDynamicPlacemarksContainerVisible;
    }

    public void HighlightDynamicPlacemark(MapDynamicPlacemark dynamicPlacemark)
    {
        TryFocusOnDynamicPlacemark(dynamicPlacemark);
    }

    /// <summary>
    /// Ignored in edit mode. The placemark's name becomes the dialog header, and its current
    /// Location gives the coordinates.
    /// </summary>
    public async void HandleDynamicPlacemarkMouseLeftButton(MapDynamicPlacemark dynamicPlacemark)
    {
        if (IsEditMode) return;
        if (dynamicPlacemark == null) return;
        await RequestReverseGeocode(dynamicPlacemark.Location.Latitude, dynamicPlacemark.Location.Longitude, dynamicPlacemark.Name);
    }

    #endregion

    #region Edit Mode

    private bool _isEditMode;

    /// <summary>
    /// Set from the context during loading. Switching modes goes through EnterEditMode and
    /// ExitEditMode, which reopen the document.
    /// </summary>
    public bool IsEditMode
    {
        get => _isEditMode;
        set
        {
            if (_isEditMode == value) return;
            _isEditMode = value;
            OnPropertyChanged(nameof(IsEditMode));
        }
    }

    /// <summary>
    /// Only entering edit mode needs the edit right. ExitEditMode reloads with no check.
    /// </summary>
    public void EnterEditMode()
    {
        if (!CanUserEditMap)
        {
            ShowToastError("Недостаточно прав");
            return;
        }

        ReloadDocument(true);
    }

    public void ExitEditMode()
    {
        ReloadDocument(false);
    }

    /// <summary>
    /// In edit mode a left click opens the side editor for the placemark that
    /// HandlePlacemarkMouseLeftButton has just selected.
    /// </summary>
    private void HandlePlacemarkMouseLeftButtonInEditMode()
    {
        ShowSideScreenPlacemarkEditor();
    }

    private async void SaveMapInfo()
    {
        if (!IsEditMode) return;

        // MapInfo is replaced before the save. If SetMapInfo throws, the in-memory default still
        // holds the new centre and zoom until the next load.
        MapInfo = new MapInfo
        {
            ZoomLevel = ZoomLevel,
            CenterLatitude = Center.Latitude,
            CenterLongitude = Center.Longitude,
        };

        try
        {
            await _infr.DbService.SetMapInfo(MapInfo.MapToDto());

            await ReloadDocumentAfterConfirm("Расположение и масштаб карты по умолчанию сохранены");
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка сохранения карты");
            ShowToastError("Ошибка сохранения: " + e.Message);
        }
    }

    /// <summary>
    /// All selected files are parsed before anything is stored, so a bad file aborts the whole
    /// import and nothing is written. Extensions are matched case-sensitively, so ".KML" is
    /// ignored.
    /// </summary>
    public async void ImportFilesDragDrop(DragEventArgs eventArgs)
    {
        if (!IsEditMode) return;

        if (!eventArgs.Data.GetDataPresent(DataFormats.FileDrop)) return;
        if (eventArgs.Data.GetData(DataFormats.FileDrop) is not string[] filenames) return;

        // Dropping a.kml, b.json and c.txt gives one KML and one GeoJSON file, a count of 2, and
        // c.txt is ignored without a message.
        var filenamesKml = filenames.Where(f => Path.GetExtension(f) == ".kml").ToList();
        var filenamesGeoJson = filenames.Where(f => Path.GetExtension(f) is ".geojson" or ".json").ToList();

        var filesCount = filenamesKml.Count + filenamesGeoJson.Count;
        if (filesCount == 0)
        {
            ShowToast("Не импортировано ни одного подходящего файла (KML или GeoJSON)");
            return;
        }

        // The confirmation shows only the count of matching files, before any of them is parsed.
        var result = await PrepareModalService().ConfirmAsync($"Подтвердите импорт меток из файлов: {filesCount}", "Импортировать метки");
        if (!result) return;

        // KML placemarks are collected before GeoJSON ones, and all of them are stored in one
        // AddOrUpdateMapPlacemarks call.
        List<MapPlacemarkDto> placemarkDtos = [];
        try
        {
            foreach (var filenameKml in filenamesKml)
            {
                placemarkDtos.AddRange(MapKmlUtil.ImportFromKmlFile(filenameKml));
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка импорта меток из KML файла");
            ShowToastError("Ошибка импорта: " + e.Message);
            return;
        }

        try
        {
            foreach (var filenameGeoJson in filenamesGeoJson)
            {
                placemarkDtos.AddRange(MapGeoJsonUtil.ImportFromGeoJsonFile(filenameGeoJson));
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка импорта меток из GeoJSON файла");
            ShowToastError("Ошибка импорта: " + e.Message);
            return;
        }

        try
        {
            // The count published and shown is the one returned by storage, not the number of
            // parsed placemarks.
            var count = await _infr.DbService.AddOrUpdateMapPlacemarks(placemarkDtos);
            // The count from storage is passed to PublishMapPlacemarksImported and then shown in
            // the reload prompt.
            await _infr.MqService.PublishMapPlacemarksImported(count);

            await ReloadDocumentAfterConfirm($"Метки импортированы: {count}");
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка импорта меток");
            ShowToastError("Ошибка импорта: " + e.Message);
        }
    }

    /// <summary>
    /// Imports one file chosen in a dialog. An empty result shows an error and writes nothing.
    /// </summary>
    private async void ImportKmlFile()
    {
        if (!IsEditMode) return;
        if (!_infr.TryGetOpenFileName("kml", "Kml|*.kml", null, out var filename, "Импортировать метки из KML файла")) return;

        try
        {
            var placemarkDtos = MapKmlUtil.ImportFromKmlFile(filename);

            if (placemarkDtos.Count == 0)
            {
                ShowToastError("Не найдено меток для импорта");
                return;
            }

            var count = await _infr.DbService.AddOrUpdateMapPlacemarks(placemarkDtos);
            await _infr.MqService.PublishMapPlacemarksImported(count);

            await ReloadDocumentAfterConfirm($"Метки импортированы: {count}");
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка импорта меток из KML файла");
            ShowToastError("Ошибка импорта: " + e.Message);
        }
    }

    /// <summary>
    /// Works like ImportKmlFile but reads GeoJSON. Its file filter offers only *.geojson, although
    /// drag and drop also accepts .json.
    /// </summary>
    private async void ImportGeoJsonFile()
    {
        if (!IsEditMode) return;
        if (!_infr.TryGetOpenFileName("geojson", "GeoJSON|*.geojson", null, out var filename, "Импортировать метки из GeoJSON файла")) return;

        try
        {
            var placemarkDtos = MapGeoJsonUtil.ImportFromGeoJsonFile(filename);

            if (placemarkDtos.Count == 0)
            {
                ShowToastError("Не найдено меток для импорта");
                return;
            }

            var count = await _infr.DbService.AddOrUpdateMapPlacemarks(placemarkDtos);
            await _infr.MqService.PublishMapPlacemarksImported(count);

            await ReloadDocumentAfterConfirm($"Метки импортированы: {count}");
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка импорта меток из GeoJSON файла");
            ShowToastError("Ошибка импорта: " + e.Message);
        }
    }

    /// <summary>
    /// The file dialog comes before the empty check, so on an empty map the user picks a file and
    /// then sees the error.
    /// </summary>
    private void ExportGeoJsonFile()
    {
        if (!IsEditMode) return;
        if (!_infr.TryGetSaveFileName("geojson", "GeoJSON|*.geojson", null, out var filename, "Экспортировать метки в GeoJSON файл")) return;

        try
        {
            if (Placemarks.Count == 0)
            {
                ShowToastError("На карте отсутствуют метки для экспорта");
                return;
            }

            // Exports the whole Placemarks list, including placemarks on hidden layers and ones
            // that could not be displayed.
            MapGeoJsonUtil.ExportToGeoJsonFile(filename, Placemarks);

            ShowToast($"Метки экспортированы: {Placemarks.Count}");
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка экспорта меток в GeoJSON файл");
            ShowToastError("Ошибка экспорта: " + e.Message);
        }
    }

    /// <summary>
    /// Deletion requires both the dialog's OK and the extra checkbox. The checkbox value comes back
    /// through the callback, not through the result.
    /// </summary>
    private async void DeleteAllPlacemarks()
    {
        if (!IsEditMode) return;

        var isExtraConfirmed = false;
        // The callback writes the checkbox state into a local, which is checked together with the
        // dialog result.
        var result = await PrepareModalService().ConfirmWithExtraToggleAsync(extraResult => isExtraConfirmed = extraResult, new ConfirmDialogOptions
        {
            Content = "Подтвердите удаление всех меток карты. Восстановить их будет невозможно",
            ExtraToggleContent = "Я подтверждаю, что хочу удалить все метки карты",
            Title = "Удалить все метки",
        });

        if (!result || !isExtraConfirmed) return;

        try
        {
            // The count is taken before deletion for the broadcast, because Placemarks is not
            // cleared until reload.
            var count = Placemarks.Count;
            // The database delete comes first. If it throws, nothing is published and only the
            // exception message is shown.
            await _infr.DbService.DeleteAllMapPlacemarks();
            await _infr.MqService.PublishMapPlacemarksRemovedAll(count);

            await ReloadDocumentAfterConfirm("Метки удалены");
        }
        catch (Exception e)
        {
            ShowToastError(e.Message);
        }
    }

    /// <summary>
    /// The placemark is removed locally only when the service reports success. It stays in its
    /// layer's Placemarks list until reload.
    /// </summary>
    public async Task DeletePlacemark(MapPlacemark placemark)
    {
        // Public and guarded by edit mode. The confirmation text includes the placemark's name.
        if (!IsEditMode) return;

        var result = await PrepareModalService()
            .ConfirmAsync("Подтвердите удаление метки " + placemark.Name + ". Восстановить её будет невозможно", "Удалить метку");
        if (!result) return;

        // A false result from the service leaves the list unchanged and shows no toast here.
        if (await _placemarkService.Delete(placemark))
        {
            Placemarks.Remove(placemark);
            RefreshVisualPlacemarks();
            ShowToast("Метка удалена");
        }
    }

    private async Task AddTmTagToPlacemark(MapPlacemark placemark, TmAddr tmAddr)
    {
        if (!IsEditMode) return;

        if (await _placemarkService.AddTmTagBinding(placemark, tmAddr))
        {
            ShowToast("Привязка добавлена");
        }
    }

    private async Task AddDocumentToPlacemark(MapPlacemark placemark, Guid documentId)
    {
        if (!IsEditMode) return;
        // The document must exist in the database, because the binding stores the document's name
        // as well as its id.
        var documentDto = await _infr.DbService.GetDocument(documentId);
        if (documentDto == null)
        {
            ShowToastError("Невозможно добавить привязку - документ не найден в базе");
            return;
        }

        if (await _placemarkService.AddDocumentBinding(placemark, documentId, documentDto.Name))
        {
            ShowToast("Привязка добавлена");
        }
    }

    private async Task AddEquipmentToPlacemark(MapPlacemark placemark, Guid equipmentId)
    {
        if (!IsEditMode) return;

        // The name comes from the loaded equipment model. An id missing from it gets the generic
        // name "Оборудование".
        var name = _infr.DataContext.CimModel.Equipment.TryGetValue(equipmentId, out var equipment)
            ? equipment.Name
            : "Оборудование";

        if (await _placemarkService.AddEquipmentBinding(placemark, equipmentId, name))
        {
            ShowToast("Привязка добавлена");
        }
    }

    /// <summary>
    /// When a clipboard feature carries the id of an existing placemark, that placemark is
    /// replaced. Otherwise a new placemark is added. Each branch asks for its own confirmation.
    /// </summary>
    private async void ImportGeoJsonFromClipboard()
    {
        if (!IsEditMode) return;

        var text = Clipboard.GetText();
        if (string.IsNullOrEmpty(text))
        {
            ShowToast("В буфере обмена отсутствует текст");
            return;
        }

        MapPlacemark placemark;
        try
        {
            // Any failure while parsing the feature or building the placemark is reported as
            // clipboard text that is not a GeoJSON placemark.
            placemark = MapPlacemark.CreateFromFeature(MapGeoJsonUtil.DeserializeFeature(text));
        }
        catch (Exception)
        {
            ShowToast("В буфере обмена не GeoJSON метка");
            return;
        }

        // если метка есть в коллекции, то замена её геометрии
        var existingPlacemarkWithSameId = Placemarks.FirstOrDefault(p => p.Id == placemark.Id);
        if (existingPlacemarkWithSameId != null)
        {
            var resultImportGeoJsonWithBinding = await PrepareModalService()
                .ConfirmAsync("Найдена метка с совпадающим идентификатором. Заменить её данные? Восстановить её будет невозможно",
                    "Заменить метку");

            if (!resultImportGeoJsonWithBinding) return;

            // The Feature overload asks nothing more, so this confirmation is the only one shown
            // in the replace branch.
            await ReplacePlacemarkFeature(existingPlacemarkWithSameId, placemark.Feature);
            return;
        }

        // иначе добавление новой метки

        var resultImportGeoJson = await PrepareModalService()
            .ConfirmAsync("Подтвердите импорт метки из буфера обмена", "Импортировать метку");

        if (!resultImportGeoJson) return;

        try
        {
            // Visuals are built before storing, so geometry that cannot be displayed is rejected
            // without writing anything.
            if (!InitVisualsFromPlacemark(placemark))
            {
                Logger.Error("Невозможно отобразить на карте метку {Id}   {Feature}", placemark.Id, MapGeoJsonUtil.SerializePlacemarkFeature(placemark));
                // The thrown message reaches the user through the catch below.
                throw new Exception("Неизвестная геометрия метки");
            }

            // A false result from the service leaves Placemarks and the layers unchanged and shows
            // no toast here.
            if (await _placemarkService.Add(placemark))
            {
                // Joining a layer can reset the visuals created above, so they are rebuilt when
                // the label is gone.
                InitLayerFromPlacemark(placemark);

                // слой мог сбросить созданную метку
                if (placemark.VisualLabel == null) InitVisualsFromPlacemark(placemark);

                // The placemark joins Placemarks only after the service accepts it, so a failed
                // add leaves local state unchanged apart from the visuals.
                Placemarks.Add(placemark);

                RefreshVisualPlacemarks();

                ShowToast("Метка успешно добавлена");
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка импорта метки из GeoJSON буфера обмена");
            ShowToastError("Ошибка импорта: " + e.Message);
        }
    }

    /// <summary>
    /// Parsing comes before the confirmation, so invalid text is rejected without showing a dialog.
    /// </summary>
    private async Task ReplacePlacemarkFeature(MapPlacemark placemark, string featureText)
    {
        Feature feature;
        try
        {
            feature = MapGeoJsonUtil.DeserializeFeature(featureText);
        }
        catch (Exception)
        {
            ShowToast("В буфере обмена не GeoJSON метка");
            return;
        }

        var result = await PrepareModalService()
            .ConfirmAsync("Подтвердите замену данных метки на карте. Восстановить её будет невозможно", "Заменить метку");

        if (!result) return;

        await ReplacePlacemarkFeature(placemark, feature);
    }

    /// <summary>
    /// The feature and properties are changed in place before storing. If Update fails or throws,
    /// the in-memory placemark keeps the new data until reload.
    /// </summary>
    private async Task ReplacePlacemarkFeature(MapPlacemark placemark, Feature feature)
    {
        try
        {
            placemark.Feature = feature;
            // Properties derived from the feature are refreshed before the visuals are rebuilt
            // from it.
            MapGeoJsonUtil.UpdatePlacemarkPropertiesWithFeature(placemark);

            // When the geometry cannot be drawn, the exception below skips the database update,
            // and only its message is shown.
            if (!InitVisualsFromPlacemark(placemark))
            {
                Logger.Error("Невозможно отобразить на карте метку {Id}   {Feature}", placemark.Id, MapGeoJsonUtil.SerializePlacemarkFeature(placemark));
                throw new Exception("Некорректный формат геометрии");
            }

            if (await _placemarkService.Update(placemark))
            {
                // The placemark is added to a layer again without being taken out of its old one,
                // so after a layer change it is listed in both until reload.
                InitLayerFromPlacemark(placemark);
                RefreshVisualPlacemarks();

                ShowToast("Метка успешно заменена");
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Ошибка замены метки из GeoJSON буфера обмена");
            ShowToastError(e.Message);
        }
    }

    /// <summary>
    /// Changes made by imports, deletions and view saves are shown only after reload. Declining
    /// leaves the current state loaded.
    /// </summary>
    private async Task ReloadDocumentAfterConfirm(string confirmMessage)
    {
        // Reloading keeps the current mode. Choosing the later option leaves the changes stored
        // but not yet shown.
        var result = await PrepareModalService().ConfirmAsync(new ConfirmDialogOptions
        {
            Content = confirmMessage + ". Требуется перезагрузить карту, чтобы увидеть изменения",
            OkButtonContent = "Перезагрузить сейчас",
            CancelButtonContent = "Перезагружу самостоятельно позже",
        });

        if (result)
        {
            ReloadDocument(IsEditMode);
        }
    }

    #endregion

    #region Shortcuts

    /// <summary>
    /// The shortcut commands follow the same private property pattern as the menu commands and are
    /// created in RegisterHotKeysCommands.
    /// </summary>
    private ICommand _openSearchContainerCommand;

    private ICommand OpenSearchContainerCommand
    {
        get => _openSearchContainerCommand;
        set
        {
            if (Equals(_openSearchContainerCommand, value)) return;
            _openSearchContainerCommand = value;
            OnPropertyChanged(nameof(OpenSearchContainerCommand));
        }
    }

    private ICommand _searchNextCommand;

    private ICommand SearchNextCommand
    {
        get => _searchNextCommand;
        set
        {
            if (Equals(_searchNextCommand, value)) return;
            _searchNextCommand = value;
            OnPropertyChanged(nameof(SearchNextCommand));
        }
    }

    private ICommand _toggleIsSearchCaseSensitiveCommand;

    private ICommand ToggleIsSearchCaseSensitiveCommand
    {
        get => _toggleIsSearchCaseSensitiveCommand;
        set
        {
            if (Equals(_toggleIsSearchCaseSensitiveCommand, value)) return;
            _toggleIsSearchCaseSensitiveCommand = value;
            OnPropertyChanged(nameof(ToggleIsSearchCaseSensitiveCommand));
        }
    }

    private ICommand _toggleIsSearchWholeWordCommand;

    private ICommand ToggleIsSearchWholeWordCommand
    {
        get => _toggleIsSearchWholeWordCommand;
        set
        {
            if (Equals(_toggleIsSearchWholeWordCommand, value)) return;
            _toggleIsSearchWholeWordCommand = value;
            OnPropertyChanged(nameof(ToggleIsSearchWholeWordCommand));
        }
    }

    private ICommand _zoomInCommand;

    private ICommand ZoomInCommand
    {
        get => _zoomInCommand;
        set
        {
            if (Equals(_zoomInCommand, value)) return;
            _zoomInCommand = value;
            OnPropertyChanged(nameof(ZoomInCommand));
        }
    }

    private ICommand _zoomOutCommand;

    private ICommand ZoomOutCommand
    {
        get => _zoomOutCommand;
        set
        {
            if (Equals(_zoomOutCommand, value)) return;
            _zoomOutCommand = value;
            OnPropertyChanged(nameof(ZoomOutCommand));
        }
    }

    private ICommand _zoom1Command;

    private ICommand Zoom1Command
    {
        get => _zoom1Command;
        set
        {
            if (Equals(_zoom1Command, value)) return;
            _zoom1Command = value;
            OnPropertyChanged(nameof(Zoom1Command));
        }
    }

    private ICommand _moveLeftCommand;

    private ICommand MoveLeftCommand
    {
        get => _moveLeftCommand;
        set
        {
            if (Equals(_moveLeftCommand, value)) return;
            _moveLeftCommand = value;
            OnPropertyChanged(nameof(MoveLeftCommand));
        }
    }

    private ICommand _moveUpCommand;

    private ICommand MoveUpCommand
    {
        get => _moveUpCommand;
        set
        {
            if (Equals(_moveUpCommand, value)) return;
            _moveUpCommand = value;
            OnPropertyChanged(nameof(MoveUpCommand));
        }
    }

    private ICommand _moveRightCommand;

    private ICommand MoveRightCommand
    {
        get => _moveRightCommand;
        set
        {
            if (Equals(_moveRightCommand, value)) return;
            _moveRightCommand = value;
            OnPropertyChanged(nameof(MoveRightCommand));
        }
    }

    private ICommand _moveDownCommand;

    private ICommand MoveDownCommand
    {
        get => _moveDownCommand;
        set
        {
            if (Equals(_moveDownCommand, value)) return;
            _moveDownCommand = value;
            OnPropertyChanged(nameof(MoveDownCommand));
        }
    }

    /// <summary>
    /// Maps Ctrl with numpad plus, minus and 0, Ctrl with the arrows, Ctrl+F, F3, Alt+C and Alt+W
    /// to the commands. The command properties are read when this runs, so RegisterHotKeysCommands
    /// must have run first.
    /// </summary>
    protected override IList<HotKeyPresentation> CreateHotKeys()
    {
        return
        [
            HotKeyPresentation.CreateWithCtrl(Key.Add, ZoomInCommand, "Увеличить масштаб", 101),
            HotKeyPresentation.CreateWithCtrl(Key.Subtract, ZoomOutCommand, "Уменьшить масштаб", 102),
            HotKeyPresentation.CreateWithCtrl(Key.NumPad0, Zoom1Command, "Установить масштаб по умолчанию", 103),

            HotKeyPresentation.CreateWithCtrl(Key.Left, MoveLeftCommand, "Переместить карту налево", 104),
            HotKeyPresentation.CreateWithCtrl(Key.Up, MoveUpCommand, "Переместить карту наверх", 105),
            HotKeyPresentation.CreateWithCtrl(Key.Right, MoveRightCommand, "Переместить карту направо", 106),
            HotKeyPresentation.CreateWithCtrl(Key.Down, MoveDownCommand, "Переместить карту вниз", 107),

            HotKeyPresentation.CreateWithCtrl(Key.F, OpenSearchContainerCommand, "Найти текст на карте", 108),
            HotKeyPresentation.Create(Key.F3, SearchNextCommand, "Найти текст далее", 109),
            HotKeyPresentation.CreateWithAlt(Key.C, ToggleIsSearchCaseSensitiveCommand, "Искать с учетом регистра", 110),
            HotKeyPresentation.CreateWithAlt(Key.W, ToggleIsSearchWholeWordCommand, "Искать только слово целиком", 111),
        ];
    }

    private void RegisterHotKeysCommands()
    {
        OpenSearchContainerCommand = new RelayCommand(_ => OpenSearchContainer());
        SearchNextCommand = new RelayCommand(_ => SearchNext());
        // The toggles go through the properties, so their change handlers refresh the results
        // while the search panel is open.
        ToggleIsSearchCaseSensitiveCommand = new RelayCommand(_ => IsSearchCaseSensitive = !IsSearchCaseSensitive);
        ToggleIsSearchWholeWordCommand = new RelayCommand(_ => IsSearchWholeWord = !IsSearchWholeWord);
        ZoomInCommand = new RelayCommand(_ => ZoomIn());
        ZoomOutCommand = new RelayCommand(_ => ZoomOut());
        // Despite the command's name, it restores the saved default zoom from MapInfo, clamped to
        // the range, rather than zoom level 1.
        Zoom1Command = new RelayCommand(_ => ResetZoomLevel());
        MoveLeftCommand = new RelayCommand(_ => Move(-1, 0));
        // Move subtracts y from nothing and adds it to latitude, so y = -1 lowers the centre
        // latitude and the map content shifts up on screen.
        MoveUpCommand = new RelayCommand(_ => Move(0, -1));
        MoveRightCommand = new RelayCommand(_ => Move(1, 0));
        MoveDownCommand = new RelayCommand(_ => Move(0, 1));
    }

    #endregion

    #region Layers Container

    private bool _isLayersContainerVisible;

    public bool IsLayersContainerVisible
    {
        get => _isLayersContainerVisible;
        set
        {
            if (_isLayersContainerVisible == value) return;
            _isLayersContainerVisible = value;
            OnPropertyChanged(nameof(IsLayersContainerVisible));
        }
    }

    private MapLayer _highlightedPlacemarkLayer;

    /// <summary>
    /// Remembers the layer last stepped through in the layers panel. Together with the index below,
    /// it lets repeated clicks walk that layer's placemarks.
    /// </summary>
    public MapLayer HighlightedPlacemarkLayer
    {
        get => _highlightedPlacemarkLayer;
        private set
        {
            if (Equals(_highlightedPlacemarkLayer, value)) return;
            _highlightedPlacemarkLayer = value;
            OnPropertyChanged(nameof(HighlightedPlacemarkLayer));
        }
    }

    private int _highlightedPlacemarkIndexInLayer;

    public int HighlightedPlacemarkIndexInLayer
    {
        get => _highlightedPlacemarkIndexInLayer;
        private set
        {
            if (_highlightedPlacemarkIndexInLayer == value) return;
            _highlightedPlacemarkIndexInLayer = value;
            OnPropertyChanged(nameof(HighlightedPlacemarkIndexInLayer));
        }
    }

    /// <summary>
    /// The file order is reversed before numbering, so the first layer in the file gets the highest
    /// OrderIx. The default sort is by OrderIx descending, so file order is kept. Duplicate layer
    /// names throw and are caught by the caller.
    /// </summary>
    private void LoadPredefinedLayers()
    {
        var layersFilename = Path.Combine(_infr.UserDirPath, "mapLayers.json");
        if (!File.Exists(layersFilename)) return;

        // A file holding [A, B, C] is reversed to C, B, A and numbered C = 1, B = 2, A = 3. A null
        // JSON root also throws here and is logged by the caller.
        JsonConvert.DeserializeObject<Collection<MapLayerDto>>(File.ReadAllText(layersFilename))
            .Reverse()
            .ForEach((dto, idx) =>
            {
                var layer = dto.MapToEntity();
                layer.OrderIx = idx + 1;
                _predefinedLayers.Add(layer.Name, layer);
            });
    }

    /// <summary>
    /// Every predefined layer is listed even when it has no placemarks, and each placemark's layer
    /// is created on first use. Colours are assigned by position after sorting, so unset colours
    /// depend on the sort order.
    /// </summary>
    private void InitLayersFromPlacemarks()
    {
        // The first placemark seen with a layer name decides that layer's instance, either the
        // predefined one or a new one. Later placemarks with the same name join it.
        Dictionary<string, MapLayer> layers = [];

        foreach (var placemark in Placemarks)
        {
            if (!layers.ContainsKey(placemark.LayerName))
            {
                layers[placemark.LayerName] = _predefinedLayers.TryGetValue(placemark.LayerName, out var predefinedLayer)
                    ? predefinedLayer
                    : MapLayer.Create(placemark.LayerName)
                    ;
            }

            layers[placemark.LayerName].Placemarks.Add(placemark);
            placemark.Layer = layers[placemark.LayerName];
        }

        // Predefined layers with no placemarks are added so they still appear in the panel.
        foreach (var keyValuePair in _predefinedLayers)
        {
            if (!layers.ContainsKey(keyValuePair.Key))
            {
                layers[keyValuePair.Key] = keyValuePair.Value;
            }
        }

        Layers.Clear();
        // Colours are assigned in sorted order. The index passed to SetLayerColorIfNotSpecified is
        // each layer's position in that order.
        Layers.AddRange(
            SortLayers(layers.Values)
                .ForEach(SetLayerColorIfNotSpecified)
        );
    }

    /// <summary>
    /// Name sorts alphabetically, PlacemarksCount puts the fullest layer first, and any other
    /// setting uses OrderIx descending with names breaking ties.
    /// </summary>
    IEnumerable<MapLayer> SortLayers(IEnumerable<MapLayer> layers)
    {
        return MapSettings.LayersOrder switch
        {
            SettingsMapLayersOrder.Name => layers.OrderBy(l => l.Name),
            SettingsMapLayersOrder.PlacemarksCount => layers.OrderByDescending(l => l.Placemarks.Count),
            _ => layers.OrderByDescending(l => l.OrderIx).ThenBy(l => l.Name),
        };
    }

    void SetLayerColorIfNotSpecified(MapLayer layer, int idx)
    {
        if (layer.Color.IsEmpty())
        {
            // Colours cycle through the palette by position. With a palette of 8, the 10th layer
            // (index 9) gets colour 1.
            layer.Color = MapDefs.Colors[idx % MapDefs.Colors.Length];
        }

        if (layer.HoverColor.IsEmpty())
        {
            // The hover colour is the base colour scaled by 1.75. Because Color.Multiply scales
            // alpha too, a semi-transparent colour also becomes more opaque.
            layer.HoverColor = System.Windows.Media.Color.Multiply(layer.Color, 1.75f);
        }
    }

    /// <summary>
    /// Unlike InitLayersFromPlacemarks, a layer added here is appended at the end of the list
    /// rather than sorted, and it keeps whatever colour it has.
    /// </summary>
    public void InitLayerFromPlacemark(MapPlacemark placemark)
    {
        // Matching is by exact name in the current Layers list.
        var layer = Layers.FirstOrDefault(l => l.Name == placemark.LayerName);
        if (layer != null)
        {
            layer.Placemarks.Add(placemark);
            placemark.Layer = layer;
            return;
        }

        var newLayer = _predefinedLayers.TryGetValue(placemark.LayerName, out var predefinedLayer) ? predefinedLayer : MapLayer.Create(placemark.LayerName);
        newLayer.Placemarks.Add(placemark);
        placemark.Layer = newLayer;
        Layers.Add(newLayer);
    }

    /// <summary>
    /// Returns a snapshot, so later additions to Layers are not seen by the caller's list.
    /// </summary>
    public List<MapLayer> GetLayers()
    {
        return Layers.ToList();
    }

    public void ToggleLayersContainer()
    {
        CloseExtra(closeLayersContainer: false);
        IsLayersContainerVisible = !IsLayersContainerVisible;
    }

    /// <summary>
    /// Search results are rebuilt even when the search panel is closed, because hidden layers must
    /// drop out of them. This also resets the result index.
    /// </summary>
    public void ToggleLayerVisibility(MapLayer layer)
    {
        layer.IsVisible = !layer.IsVisible;

        RefreshVisualPlacemarks();
        UpdateSearchResults();
    }

    public void ShowAllLayers()
    {
        // Returning when nothing would change avoids a needless rebuild of the source and the
        // results.
        if (Layers.All(l => l.IsVisible)) return;

        foreach (var l in Layers) l.IsVisible = true;

        RefreshVisualPlacemarks();
        UpdateSearchResults();
    }

    public void HideAllLayers()
    {
        if (Layers.All(l => !l.IsVisible)) return;

        foreach (var l in Layers) l.IsVisible = false;

        RefreshVisualPlacemarks();
        UpdateSearchResults();
    }

    /// <summary>
    /// Clicking a layer again steps to its next placemark and wraps to the first. Choosing another
    /// layer restarts at index 0. An empty layer produces the "not found" toast.
    /// </summary>
    public void HighlightNextPlacemarkInLayer(MapLayer layer)
    {
        // A hidden layer is ignored without a toast, and the stepping state is left as it was.
        if (!layer.IsVisible) return;

        if (HighlightedPlacemarkLayer != layer)
        {
            HighlightedPlacemarkLayer = layer;
            HighlightedPlacemarkIndexInLayer = 0;
        }
        else
        {
            HighlightedPlacemarkIndexInLayer++;

            // With three placemarks, repeated clicks focus indexes 0, 1, 2, 0.
            if (HighlightedPlacemarkIndexInLayer >= layer.Placemarks.Count)
            {
                HighlightedPlacemarkIndexInLayer = 0;
            }
        }

        TryFocusOnPlacemark(layer.Placemarks.ElementAtOrDefault(HighlightedPlacemarkIndexInLayer));
    }

    #endregion

    #region Search Container

    private bool _isSearchContainerVisible;

    public bool IsSearchContainerVisible
    {
        get => _isSearchContainerVisible;
        private set
        {
            if (_isSearchContainerVisible == value) return;
            _isSearchContainerVisible = value;
            OnPropertyChanged(nameof(IsSearchContainerVisible));
        }
    }

    private string _searchText = string.Empty;

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;
            _searchText = value;
            // The results are refreshed before the change event, so bindings that react to
            // SearchText already see the new results.
            OnSearchTextChanged();
            OnPropertyChanged(nameof(SearchText));
        }
    }

    private bool _isSearchCaseSensitive;

    public bool IsSearchCaseSensitive
    {
        get => _isSearchCaseSensitive;
        set
        {
            if (_isSearchCaseSensitive == value) return;
            _isSearchCaseSensitive = value;
            OnIsSearchCaseSensitiveChanged();
            OnPropertyChanged(nameof(IsSearchCaseSensitive));
        }
    }

    private bool _isSearchWholeWord;

    public bool IsSearchWholeWord
    {
        get => _isSearchWholeWord;
        set
        {
            if (_isSearchWholeWord == value) return;
            _isSearchWholeWord = value;
            OnIsSearchWholeWordChanged();
            OnPropertyChanged(nameof(IsSearchWholeWord));
        }
    }

    private int _currentSearchResultIndex;

    public int CurrentSearchResultIndex
    {
        get => _currentSearchResultIndex;
        private set
        {
            if (_currentSearchResultIndex == value) return;
            _currentSearchResultIndex = value;
            OnPropertyChanged(nameof(CurrentSearchResultIndex));
        }
    }

    /// <summary>
    /// Computed from SearchResults, so it is re-notified by hand wherever the results change or the
    /// panel opens.
    /// </summary>
    public bool CanSearchNext => SearchResults.Count > 0;

    /// <summary>
    /// Opening the search panel closes the other overlays through OpenSearchContainer. Closing it
    /// leaves them as they are.
    /// </summary>
    public void ToggleSearchContainer()
    {
        if (IsSearchContainerVisible)
        {
            CloseSearchContainer();
            return;
        }

        OpenSearchContainer();
    }

    private void OpenSearchContainer()
    {
        // CloseExtra also closes the search panel, and it is then reopened here. The earlier
        // results are kept until the text or an option changes.
        CloseExtra();
        IsSearchContainerVisible = true;
        _view.FocusOnSearchText();
        NotifyOfPropertyChange(() => CanSearchNext);
    }

    /// <summary>
    /// Closing keeps the text and the results, so reopening shows them again.
    /// </summary>
    public void CloseSearchContainer()
    {
        IsSearchContainerVisible = false;
    }

    public void OnSearchTextChanged()
    {
        UpdateSearchResultsIfContainerIsVisible();
    }

    public void OnIsSearchCaseSensitiveChanged()
    {
        UpdateSearchResultsIfContainerIsVisible();
    }

    public void OnIsSearchWholeWordChanged()
    {
        UpdateSearchResultsIfContainerIsVisible();
    }

    private void UpdateSearchResultsIfContainerIsVisible()
    {
        if (!IsSearchContainerVisible) return;
        UpdateSearchResults();
    }

    /// <summary>
    /// A refresh restarts stepping from the first result.
    /// </summary>
    private void UpdateSearchResults()
    {
        // The match is run first and the collection is replaced in one clear and add.
        var searchResults = FindPlacemarksBySearch(SearchText, IsSearchCaseSensitive, IsSearchWholeWord);

        SearchResults.Clear();
        SearchResults.AddRange(searchResults);
        CurrentSearchResultIndex = 0;
        NotifyOfPropertyChange(() => CanSearchNext);
    }

    /// <summary>
    /// The index is 1-based, with 0 meaning nothing shown yet. Each call advances it and wraps
    /// after the last result. For example, with 3 results it goes 1, 2, 3, 1.
    /// </summary>
    public void SearchNext()
    {
        // Empty text does nothing and shows no toast.
        if (string.IsNullOrEmpty(SearchText)) return;

        if (SearchResults.Count == 0)
        {
            ShowToast("По тексту поиска ничего не найдено");
            return;
        }

        CurrentSearchResultIndex++;
        if (CurrentSearchResultIndex > SearchResults.Count)
        {
            CurrentSearchResultIndex = 1;
        }

        // The 1-based index is turned into a list position. Focusing can still fail with a toast
        // if the placemark's layer has been hidden since the results were built.
        TryFocusOnPlacemark(SearchResults.ElementAtOrDefault(CurrentSearchResultIndex - 1)?.Placemark);
    }

    /// <summary>
    /// A placemark gets one result per matching text, its name or a tech parameter, so it can
    /// appear more than once. Placemarks on hidden layers are skipped.
    /// </summary>
    List<MapSearchResult> FindPlacemarksBySearch(string searchText, bool isCaseSensitive, bool isWholeWord)
    {
        List<MapSearchResult> result = [];

        // Whitespace-only text gives no results, so CanSearchNext becomes false.
        if (string.IsNullOrWhiteSpace(searchText)) return result;

        // The whole-word search escapes the text, so regex metacharacters are matched literally.
        var regex = isWholeWord ? new Regex($@"\b{Regex.Escape(searchText)}\b", isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase) : null;
        // The comparison is used only for substring search. Whole-word search uses the regex
        // options instead.
        var stringComparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        foreach (var placemark in Placemarks)
        {
            CheckText(placemark, placemark.Name);

            foreach (var binding in placemark.Bindings.Where(b => b.IsTechParam))
            {
                CheckText(placemark, binding.Value);
            }
        }

        // OrderByDescending is stable, so equally relevant results keep the placemark and binding
        // order.
        return result.OrderByDescending(static r => r.Relevance).ToList();

        void CheckText(MapPlacemark placemark, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            // The layer is checked for each text, so a placemark on a hidden layer yields no
            // result at all.
            if (!placemark.Layer.IsVisible) return;

            if (isWholeWord ? regex?.IsMatch(text) == true : text.Contains(searchText, stringComparison))
            {
                result.Add(new MapSearchResult(placemark, text, WholeWordMultiplier(text)));
            }
        }

        // Relevance is the share of the matched text that the query covers. Searching "pump" in
        // "pump 2" gives 4 / 6 ≈ 0.67, so exact matches (1.0) sort first.
        float WholeWordMultiplier(string foundText)
        {
            return (float)searchText.Length / foundText.Length;
        }
    }

    #endregion

    #region Side Screen

    /// <summary>
    /// The telemetry and editor pairs stay null in the mode that does not create them.
    /// </summary>
    private SideScreenItem _tmScreen;
    private IMapV2TmDocument _tmDocument;

    private SideScreenItem _geocodeScreen;
    private IMapV2GeocodeDocument _geocodeDocument;

    private SideScreenItem _placemarkEditorScreen;
    private IMapV2PlacemarkEditorDocument _placemarkEditorDocument;

    private SideScreen _sideScreen;

    public SideScreen SideScreen
    {
        get => _sideScreen;

        private set
        {
            if (Equals(_sideScreen, value)) return;
            _sideScreen = value;
            OnPropertyChanged(nameof(SideScreen));
        }
    }

    /// <summary>
    /// The side screen is created in the constructor, but its items are added only after loading,
    /// because which items are added depends on the edit mode.
    /// </summary>
    private void RegisterSideScreen()
    {
        // The side screen keeps this view model as its parent.
        SideScreen = new SideScreen
        {
            Parent = this
        };
    }

    private void InitializeSideScreens()
    {
        InitializeTmDocument();
        InitializeGeocodeDocument();
        InitializePlacemarkEditorDocument();
    }

    /// <summary>
    /// The telemetry panel exists only in view mode and the editor panel only in edit mode.
    /// ToggleTm and ShowSideScreenPlacemarkEditor guard on the same flag, because their fields are
    /// unset in the other mode.
    /// </summary>
    private void InitializeTmDocument()
    {
        if (IsEditMode) return;

        _tmScreen = SideScreen.AddItem(VarKeys.MapV2Tm);
        // The cast yields null if the item has no document of the expected type, and the
        // null-conditional call then skips setting the owner.
        _tmDocument = _tmScreen?.GetDocument() as IMapV2TmDocument;

        _tmDocument?.SetOwner(this);
    }

    private void InitializeGeocodeDocument()
    {
        // The geocode panel exists in both modes and is given the same geocode service that this
        // view model uses.
        _geocodeScreen = SideScreen.AddItem(VarKeys.MapV2Geocode);
        _geocodeDocument = _geocodeScreen?.GetDocument() as IMapV2GeocodeDocument;

        _geocodeDocument?.SetOwner(this).SetService(_geocodeService);
    }

    private void InitializePlacemarkEditorDocument()
    {
        if (!IsEditMode) return;

        _placemarkEditorScreen = SideScreen.AddItem(VarKeys.MapV2PlacemarkEditor);
        _placemarkEditorDocument = _placemarkEditorScreen?.GetDocument() as IMapV2PlacemarkEditorDocument;

        _placemarkEditorDocument?.SetOwner(this);
    }

    /// <summary>
    /// Every overlay is closed by default. Each caller passes false for the one it is toggling so
    /// that the toggle decides it.
    /// </summary>
    private void CloseExtra(bool closeLayersContainer = true, bool closeDynamicPlacemarksContainer = true, bool closeSideScreen = true, bool closeSearchContainer = true)
    {
        // Each overlay is closed by setting its own flag or calling its own close method.
        if (closeLayersContainer)
        {
            IsLayersContainerVisible = false;
        }

        if (closeDynamicPlacemarksContainer)
        {
            IsDynamicPlacemarksContainerVisible = false;
        }

        if (closeSideScreen)
        {
            SideScreen.HidePanel();
        }

        if (closeSearchContainer)
        {
            CloseSearchContainer();
        }
    }

    public void ToggleTm()
    {
        if (IsEditMode) return;

        CloseExtra(closeSideScreen: false);
        // Fresh copies of the indexed tags are passed on every toggle, and the panel then opens or
        // closes.
        _tmDocument.SetInput(IndexedTmStatuses.Values.ToList(), IndexedTmAnalogs.Values.ToList(), IndexedTmAccums.Values.ToList());
        SideScreen.TogglePanel(_tmScreen);
    }

    public void ToggleGeocode()
    {
        // Available in both modes. Every other overlay is closed, and the side screen is left to
        // the toggle.
        CloseExtra(closeSideScreen: false);
        SideScreen.TogglePanel(_geocodeScreen);
    }

    private void ShowSideScreenPlacemarkEditor()
    {
        if (!IsEditMode) return;
        if (LastSelectedPlacemark == null) return;

        // Shows rather than toggles, so clicking another placemark keeps the panel open with the
        // new placemark as input.
        _placemarkEditorDocument.SetInput(LastSelectedPlacemark);
        SideScreen.ShowPanel(_placemarkEditorScreen);
    }

    private async Task OpenPlacemarkDialog()
    {
        // A new dialog document is created from the container on each call, with the current
        // selection as input.
        await PrepareModalService().ShowAsync(_infr
            .MakeDocumentByIoC<IMapV2Placemark>()
            .SetOwner(this)
            .SetInput(LastSelectedPlacemark));

        LastSelectedPlacemark = null;
    }

    private async Task OpenPlacemarkTechParamEditorDialog()
    {
        if (!CanUserEditMap)
        {
            ShowToastError("Недостаточно прав");
            return;
        }

        // The tech-parameters-only editor does not clear the selection itself.
        // EditPlacemarkBindingsContextMenu clears it after the dialog closes.
        await PrepareModalService().ShowAsync(_infr
            .MakeDocumentByIoC<IMapV2PlacemarkEditorDocument>()
            .SetOwner(this)
            .SetTechParamsOnly()
            .SetInput(LastSelectedPlacemark)
        );
    }

    private async Task OpenReverseGeocodeDialog(MapGeocodeResult geocodeResult, string customHeader = null)
    {
        // A null header is passed on for map clicks. Dynamic placemark clicks pass the placemark's
        // name.
        await PrepareModalService().ShowAsync(_infr
            .MakeDocumentByIoC<IMapV2ReverseGeocode>()
            .SetOwner(this)
            .SetCustomHeader(customHeader)
            .SetInput(geocodeResult));
    }

    /// <summary>
    /// Any open workspace dialogs are closed before a new one is shown, so only one dialog is up at
    /// a time.
    /// </summary>
    public IModalService PrepareModalService()
    {
        // The relevant modal service comes from the base document.
        var modalService = GetRelevantModalService();
        if (modalService is IWorkspaceModalService wks)
        {
            wks.CloseDialogs();
        }

        return modalService;
    }

    #endregion

    #region Update Service

    /// <summary>
    /// The interval between telemetry polls, in milliseconds.
    /// </summary>
    private const int UpdateInterval = 2000;

    /// <summary>
    /// Replaced on every polling activation and stopped on deactivation.
    /// </summary>
    private UpdateService _updateService;

    private class UpdateService : BackgroundService
    {
        /// <summary>
        /// Holds the view model so that the loop can call its private UpdateTelemetry.
        /// </summary>
        private readonly MapV2DocumentViewModel _owner;

        public UpdateService(MapV2DocumentViewModel owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Each poll waits the full interval after the previous one finishes, so polls never
        /// overlap. Cancellation during the delay ends the loop through the delay's exception.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // An exception from UpdateTelemetry leaves the loop, and this instance runs no
                // further polls.
                await _owner.UpdateTelemetry();

                await Task.Delay(UpdateInterval, stoppingToken);
            }
        }
    }

    #endregion
}
