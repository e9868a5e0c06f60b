/*
 * Drives a document-catalog tab: it loads the catalog from DbService, maps each record to a
 * DocumentEntity, gives it automatic tags and exposes the list through a filtered CatalogView.
 * Filtering combines a name substring with a set of tags. The tag lists beside the catalog are
 * shown or hidden to match what the current filter leaves visible. User actions create, edit,
 * delete, download and upload documents through a per-type DocumentHelper, then change the local
 * Catalog and refresh the view. Custom tag changes go to the database first, are then published
 * through IMqService, and only then are applied locally. Tool-menu commands run bulk scheme
 * conversions that write to the database and publish messages for each scheme; IsBusy and
 * BusyContent show progress throughout.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Tm.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsCatalog;

/// <summary>
/// Exported to MEF with a NonShared creation policy, so each import of IDocumentsCatalogDocument
/// gets its own instance with its own catalog, filters and tag lists.
/// </summary>
[RegularDocument(FactoryId = FactoryIds.DocumentsCatalog, DocumentType = typeof(IDocumentsCatalogDocument), FactoryName = "Каталог документов", IconKey = "|TabDocumentCatalog")]
[Export(typeof(IDocumentsCatalogDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class DocumentsCatalogDocumentViewModel : Document, IDocumentsCatalogDocument
{
    private readonly IInfrastructure _infr;
    private readonly IShell _shell;
    private readonly DbService _dbService;
    private readonly IUserService _userService;
    private readonly IMqService _mqService;
    
    private ICollectionView _catalogView;
    private bool _isBusy;
    private string _busyContent;
    private bool _areEditorsAvailable;
    private bool _skipDeleteConfirmation;
    private bool _isEditMode;
    /// <summary>
    /// Read once in the constructor from the app settings; it decides whether Delete shows the
    /// confirmation that has a "don't ask again" toggle or the plain confirmation.
    /// </summary>
    private readonly bool _canSkipDeleteConfirmation; // modus only
    
    /// <summary>
    /// With AfterFirstOpen, OnPollingActivated(isFirst: true) runs on first open, and that is where
    /// CatalogView is created, so CatalogView stays null until then.
    /// </summary>
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.AfterFirstOpen;
    
    public override bool UseCustomization => true;
    
    public override Type SerializableContextType => typeof(DocumentCatalogContext);

    /// <summary>
    /// Null until the first polling activation; callers such as RefreshCatalogView and
    /// ToggleTagsVisibility must handle that.
    /// </summary>
    public ICollectionView CatalogView
    {
        get => _catalogView;
        private set
        {
            if (Equals(_catalogView, value)) { return; }
            _catalogView = value;
            OnPropertyChanged();
        }
    }
    
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value) { return; }
            _isBusy = value;
            OnPropertyChanged();
        }
    }
    
    public string BusyContent
    {
        get => _busyContent;
        set
        {
            // Compared ordinally so that only a real text change raises PropertyChanged, which
            // matters because progress loops set this on every step.
            if (string.Equals(_busyContent, value, StringComparison.Ordinal)) { return; }
            _busyContent = value;
            OnPropertyChanged();
        }
    }
    
    public bool AreEditorsAvailable
    {
        get => _areEditorsAvailable;
        set
        {
            if (_areEditorsAvailable == value) { return; }
            _areEditorsAvailable = value;
            OnPropertyChanged();
        }
    }
    
    public bool SkipDeleteConfirmation
    {
        get => _skipDeleteConfirmation;
        set
        {
            if (_skipDeleteConfirmation == value) { return; }
            _skipDeleteConfirmation = value;
            OnPropertyChanged();
        }
    }
    
    public bool IsEditMode
    {
        get => _isEditMode;
        set
        {
            if (_isEditMode == value) { return; }
            _isEditMode = value;
            OnPropertyChanged();
        }
    }

    protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new Tools(this);

    /// <summary>
    /// Backing list for CatalogView; every add or remove here is followed by RefreshCatalogView so
    /// that the filter and the tag visibility are recomputed.
    /// </summary>
    public IObservableCollection<DocumentEntity> Catalog { get; } = new BindableCollection<DocumentEntity>();
    private List<ItemBase> _extraContextMenu = [];
    /// <summary>
    /// Tags currently filtering the catalog; a document is shown only if its tags contain all of
    /// these.
    /// </summary>
    public IObservableCollection<DocumentTag> FilterTags { get; } = new BindableCollection<DocumentTag>();
    /// <summary>
    /// Every custom tag name known to this tab, loaded from the database and extended as tags are
    /// added to documents.
    /// </summary>
    public IObservableCollection<DocumentTag> CustomTags { get; } = new BindableCollection<DocumentTag>();
    /// <summary>
    /// Distinct automatic tags derived from document types; a repeat raises the popularity of the
    /// existing entry instead of adding a new one.
    /// </summary>
    public IObservableCollection<DocumentTag> AutoTags { get; } = new BindableCollection<DocumentTag>();

    #region Ctor
    
    [ImportingConstructor]
    public DocumentsCatalogDocumentViewModel(
        IInfrastructure infr,
        IShell shell,
        DbService dbService,
        IUserService userService,
        IMqService mqService)
    {
        _infr = infr;
        _shell = shell;
        _dbService = dbService;
        _userService = userService;
        _mqService = mqService;

        DisplayName = "Каталог документов"; // log name, OK for now
        
        // The three conversion commands are bound only through the items built in CollectToolMenu.
        ConvertAllSchemesFromRbaseCommand = new RelayCommand(_ => ConvertAllSchemesFromRbase());
        ConvertModusBindingsForAllSchemesCommand = new RelayCommand(_ => ConvertDeprecatedModusBindingsForAllSchemes());
        ReconvertAllSchemesCommand = new RelayCommand(_ => ReconvertAllSchemes());

        _canSkipDeleteConfirmation = _infr.DataContext.GetAppSettings().CanSkipDocumentDeleteConfirmation;
        
        AreEditorsAvailable = true; // assume this for now, can get overridden by context menu later

        // The load runs as async void, so the constructor returns before the catalog is filled;
        // IsBusy shows the pending state.
        PopulateCatalogAndTags();
    }

    /// <summary>
    /// This is async void, so exceptions are caught and shown here. Auto tags are assigned before the
    /// documents are added so that AutoTags is filled before it is sorted.
    /// </summary>
    private async void PopulateCatalogAndTags()
    {
        // Shows the default busy text; IsBusy is cleared after the try/catch, so a failed load
        // still leaves the tab usable.
        SetIsBusy();
        try
        {
            // Each database row is mapped to a DocumentEntity before any tags are attached, so the
            // entities are what the view and the tag methods work on.
            var documents = (await _dbService.GetDocumentsCatalog()).Select(d => d.MapToEntity()).ToList();

            // assign auto tags before Modus stuff - probably irrelevant, but that's how it went - doctype & ownership area (if modus)
            foreach (var document in documents)
            {
                SetAutoTagsToDocument(document);
            }
            // Clear before AddRange so that a repeat call replaces the catalog rather than
            // appending duplicates.
            Catalog.Clear();
            Catalog.AddRange(documents);
            // Sorting happens after all documents were tagged, because popularity is counted while
            // tags are attached; for example, ten documents of one type give that type's auto tag
            // popularity nine above its first use.
            SortAutoTags();

            CustomTags.Clear();
            // The user's tag-order setting is passed to the query, so CustomTags arrive already in
            // the order chosen by DbService.
            CustomTags.AddRange((await _dbService.GetAllDocumentTags(_infr.DataContext.GetUserSettings().DocumentsTagsOrder)).
                Select(DocumentTag.CreateCustom));
            
            // CatalogView is usually still null here, so this pass makes every tag visible.
            ToggleTagsVisibility();
        }
        catch (Exception e) { ShowToastError(e.Message); }
        
        IsBusy = false;
    }

    protected override void OnPollingActivated(bool isFirst)
    {
        // Creating the view only on the first activation keeps the filter and view state intact
        // when polling stops and starts again.
        if (isFirst)
        {
            // only once so this document object can persist during polling stops/starts
            CatalogView = CollectionViewSource.GetDefaultView(Catalog);
            // DoFilterCatalogView is called for each item whenever the view refreshes.
            CatalogView.Filter = DoFilterCatalogView;
        }
    }

    protected override object CreateSerializationDocumentContext()
    {
        // Saves only the tag filter, split by tag type and stored as names; the name filter is not
        // part of the context.
        return new DocumentCatalogContext
        {
            FilterAutoTags = FilterTags.
                Where(tag => tag.Type == DocumentTagType.Auto).
                Select(tag => tag.Name).
                ToList(),
            
            FilterCustomTags = FilterTags.
                Where(tag => tag.Type == DocumentTagType.Custom).
                Select(tag => tag.Name).
                ToList()
        };
    }
    
    protected override void CustomizeImpl(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object documentContext)
    {
        // Restores saved filters through AddTagToFilter, which skips duplicates and refreshes the
        // view for each tag; null lists are ignored.
        if (documentContext is DocumentCatalogContext checkCtx)
        {
            checkCtx.FilterAutoTags?.ForEach(t => AddTagToFilter(DocumentTag.CreateAuto(t)));
            checkCtx.FilterCustomTags?.ForEach(t => AddTagToFilter(DocumentTag.CreateCustom(t)));
        }
    }
    #endregion

    #region Common actions
    
    /// <summary>
    /// Shared by every create path: the new entity gets its type tag (which also updates AutoTags)
    /// before it is added, so the filter sees it fully tagged.
    /// </summary>
    private void AddCreatedDocumentToCatalog(DocumentEntity document)
    {
        // assign auto tags before Modus stuff - probably irrelevant, but that's how it went - doctype & ownership area (if modus)
        SetAutoTagsToDocument(document);
        
        Catalog.Add(document);
        RefreshCatalogView();
    }
    
    public async void AddDocument()
    {
        var docType = await SelectDocumentType();
        // Undefined means the type selection was cancelled, and nothing further happens.
        if (docType == DocumentType.Undefined) { return; }

        // The dialog asks for a name and an ownership, starting empty and Personal.
        var dialog = _infr.MakeDocumentByIoC<IDocumentUpdateInfo>().
            SetInput(string.Empty, DocumentOwnership.Personal, "Создать документ");
        
        if (!await GetRelevantModalService().ShowAsync(dialog)) { return; }

        // Guid.Empty means that no document with this name and type exists; a duplicate name is
        // still allowed after the user confirms.
        if (await _dbService.GetDocumentIdByNameAndType(dialog.DocumentName, docType) != Guid.Empty)
        {
            const string request = "Обратите внимание, документ с таким именем уже существует. " +
                                   "Подтвердите, что действительно хотите создать новый документ с таким же именем.";
            if (!await GetRelevantModalService().ConfirmAsync(request, "Создать документ")) { return; }
        }

        SetIsBusy("Редактирование документа…");
        try
        {
            // The helper is chosen by docType, and the database record it returns is mapped to an
            // entity before it is added to the catalog.
            var document = await CreateDocument(docType, dialog.DocumentName, dialog.DocumentOwnership);
            AddCreatedDocumentToCatalog(document);
            ShowToast($"\"{document.Name}\" успешно добавлен");
        }
        catch (Exception e) { ShowToastError($"Ошибка при добавлении файла: {e.Message}"); }
        IsBusy = false;
    }
    
    private async Task<DocumentType> SelectDocumentType()
    {
        // Only types that have an editor are offered; the keys are the enum values cast to int, so
        // the chosen key can be cast back to DocumentType.
        var optionsDict =
            DocumentTypeInfo.All.
                Where(kvp => kvp.Value.HasEditor).
                ToDictionary(kvp => (int)kvp.Key, kvp => kvp.Key.GetDescription());
        
        // Starts at -1 and is overwritten by the callback only when a value is selected; the
        // result is used only when TrySelectAsync succeeds.
        int selectedType = -1;
        var selectSuccess = await GetRelevantModalService().TrySelectAsync(result => selectedType = result,
            new SelectDialogOptions
            {
                Title = "Выбор типа документа",
                Content = "Выберите тип нового документа",
                OkButtonContent = "Выбрать тип",
                Values = optionsDict
            });
        
        // A cancelled dialog maps to Undefined, which AddDocument treats as "stop".
        return !selectSuccess ? DocumentType.Undefined : (DocumentType)selectedType;
    }

    private async Task<DocumentEntity> CreateDocument(DocumentType docType, string name, DocumentOwnership ownership)
    {
        var docHelper = DocumentHelper.Create(docType);
        return (await docHelper.CreateNew(name, ownership)).MapToEntity();
    }
    
    public async void AddDocumentFromFile()
    {
        // The file extension alone decides the document type; an unknown extension stops with an
        // error before any dialog is shown.
        if (!_infr.TryGetOpenFileName(null, null, null, out string filename)) { return; }
        if (!DocumentTypeInfo.TryFindDocTypeInfoByFileExtension(Path.GetExtension(filename), out var docType, out _))
        {
            ShowToastError("Неизвестный тип файла");
            return;
        }
        // The file name without its extension is offered as the default document name, and the
        // user may change it.
        var docName = Path.GetFileNameWithoutExtension(filename);
        
        var dialog = _infr.MakeDocumentByIoC<IDocumentUpdateInfo>().
            SetInput(docName, DocumentOwnership.Personal, "Создать документ");

        if (!await GetRelevantModalService().ShowAsync(dialog)) { return; }

        if (await _dbService.GetDocumentIdByNameAndType(dialog.DocumentName, docType) != Guid.Empty)
        {
            const string request = "Обратите внимание, документ с таким именем уже существует. " +
                                   "Подтвердите, что действительно хотите создать новый документ с таким же именем.";
            if (!await GetRelevantModalService().ConfirmAsync(request, "Создать документ")) { return; }
        }
        
        SetIsBusy();
        try
        {
            var document = await CreateDocumentFromFile(docType, dialog.DocumentOwnership, dialog.DocumentName, filename);
            AddCreatedDocumentToCatalog(document);
            ShowToast($"\"{document.Name}\" успешно добавлен");
        }
        catch (Exception e) { ShowToastError($"Ошибка при добавлении файла: {e.Message}"); }
        IsBusy = false;
    }
    
    public async void AddDocumentsFromFilesDragDrop(DragEventArgs eventArgs)
    {
        // Only file drops are handled; anything else, or a payload that is not a string array, is
        // ignored.
        if (!eventArgs.Data.GetDataPresent(DataFormats.FileDrop)) { return; }
        var data = eventArgs.Data.GetData(DataFormats.FileDrop);
        if (data is not string[] files) { return; }
        // One dialog is shown for the whole drop, and only its DocumentOwnership is read
        // afterward; each document takes its name from its own file.
        var dialog = _infr.MakeDocumentByIoC<IDocumentUpdateInfo>().
            SetInput(null, DocumentOwnership.Personal, "Добавить документы").SetNoNameQuery();
        
        if (!await GetRelevantModalService().ShowAsync(dialog)) { return; }
        
        SetIsBusy();
        // Counts only files that were actually created, so skipped, declined and failed files do
        // not count.
        int counter = 0;
        
        foreach (var filename in files)
        {
            var ext = Path.GetExtension(filename);
            var docName = Path.GetFileNameWithoutExtension(filename);
            // Files with unknown extensions are skipped silently, with no toast.
            if (!DocumentTypeInfo.TryFindDocTypeInfoByFileExtension(ext, out var docType, out _)) { continue; }
            
            if (await _dbService.GetDocumentIdByNameAndType(docName, docType) != Guid.Empty)
            {
                var request = $"Обратите внимание, документ с именем \"{docName}" +
                              "\" уже существует. Подтвердите, что действительно хотите создать новый документ с таким же именем.";
                
                // Declining the duplicate-name prompt skips only this file; the loop goes on with
                // the rest.
                if (!await GetRelevantModalService().ConfirmAsync(request, "Создать документ")) { continue; }
            }
            
            // The try block wraps each file separately, so one failure shows its own error and the
            // rest of the drop is still processed.
            try
            {
                AddCreatedDocumentToCatalog(await CreateDocumentFromFile(docType, dialog.DocumentOwnership, docName, filename));
                counter++;
            }
            catch (Exception e) { ShowToastError($"Ошибка добавления документа {docName}: {e.Message}"); }
        }
        
        // The summary toast reports the number created; if it is zero, a "nothing added" message
        // is shown instead.
        if (counter > 0) { ShowToast($"Документы ({counter}) успешно добавлены"); }
        else { ShowToast("Не добавлено ни одного подходящего документа"); }
        
        IsBusy = false;
    }

    private async Task<DocumentEntity> CreateDocumentFromFile(DocumentType docType, DocumentOwnership ownership, string docName, string filename)
    {
        var docHelper = DocumentHelper.Create(docType);
        return (await docHelper.CreateNewFromFile(ownership, docName, filename)).MapToEntity();
    }

    public async void UpdateContent(DocumentEntity document)
    {
        SetIsBusy("Редактирование документа...");
        try
        {
            // The helper returns whether the content actually changed, which picks the message;
            // true is passed to the helper's UpdateContent call.
            if (await DocumentHelper.Create(document.DocType).UpdateContent(document.MapToDto(), true)) { ShowToast("Документ отредактирован, изменения записаны в базу"); }
            else { ShowToast("Файл не изменен"); }
        }
        catch (Exception e) { ShowToastError(e.Message); }
        IsBusy = false;
    }
    
    public async void UpdateInfo(DocumentEntity document)
    {
        // The dialog is pre-filled with the current name and ownership, so any value left
        // unchanged is then skipped by the Update* helpers.
        var dialog = _infr.MakeDocumentByIoC<IDocumentUpdateInfo>().
            SetInput(document.Name, document.GetOwnership(), "Сохранить изменения");
        
        if (!await GetRelevantModalService().ShowAsync(dialog)) { return; }

        SetIsBusy();
        try
        {
            // Name and ownership are saved in two separate steps: if the ownership step throws, a
            // rename that already succeeded stays saved and only the error is shown.
            if (await UpdateDocumentName(document, dialog.DocumentName)) 
            {
                RefreshCatalogView();
                ShowToast("Наименование изменено");
            }

            if (await UpdateDocumentOwnership(document, dialog.DocumentOwnership))
            {
                RefreshCatalogView();
                ShowToast($"Документ теперь {dialog.DocumentOwnership.GetDescription().ToLowerInvariant()}");
            }
        }
        catch (Exception e) { ShowToastError(e.Message); }
        IsBusy = false;
    }

    private async Task<bool> UpdateDocumentName(DocumentEntity document, string name)
    {
        // Returns false without any database call when the name is unchanged, so no refresh or
        // toast follows.
        if (document.Name == name) { return false; }
        
        var docHelper = DocumentHelper.Create(document.DocType);
        await docHelper.Rename(document.MapToDto(), name);
        
        // The local entity is changed only after the helper's rename returned without throwing.
        document.Name = name;
        
        return true;
    }
    
    private async Task<bool> UpdateDocumentOwnership(DocumentEntity document, DocumentOwnership ownership)
    {
        // An unchanged ownership is skipped and returns false.
        if (document.GetOwnership() == ownership) { return false; }
        
        var docHelper = DocumentHelper.Create(document.DocType);
        await docHelper.UpdateOwnership(document.MapToDto(), ownership);
        
        // The local entity takes the current user's id and group id along with the new ownership.
        document.SetOwnership(ownership, _userService.GetUserId(), _userService.GetGroupId());
        return true;
    }
    
    public async void Delete(DocumentEntity document)
    {
        // The DTO is built once and used both for the confirmation text and for the delete call.
        var docHelper = DocumentHelper.Create(document.DocType);
        var dbDoc = document.MapToDto();
        
        if (_canSkipDeleteConfirmation) // MODUS
        {
            // Once SkipDeleteConfirmation is true, later deletes in this tab go straight to the
            // delete call.
            if (!SkipDeleteConfirmation)
            {
                bool skipForNext = false;
                if (!await GetRelevantModalService().ConfirmWithExtraToggleAsync(result => skipForNext = result,
                        await docHelper.GetDeleteConfirmationMessage(dbDoc),
                        "Больше не спрашивать подтверждение на этой вкладке", false, "Удалить документ"))
                {
                    return;
                }

                // The toggle takes effect only when the delete was confirmed; cancelling leaves
                // the setting as it was.
                if (skipForNext) { SkipDeleteConfirmation = true; }
            }
        }
        else
        {
            if (!await GetRelevantModalService().ConfirmAsync(await docHelper.GetDeleteConfirmationMessage(dbDoc), "Удалить документ")) { return; }
        }

        // On failure the method returns early, so the entity stays in Catalog and the list keeps
        // matching the database.
        try { await docHelper.Delete(dbDoc, true); }
        catch (Exception e)
        {
            ShowToastError(e.Message);
            return;
        }
        
        // Removed locally only after a successful delete; RefreshCatalogView then recomputes the
        // filter and the tag visibility.
        Catalog.Remove(document);
        RefreshCatalogView();
        ShowToast("Документ удален");
    }

    public async void DownloadContentToFile(DocumentEntity document)
    {
        var docHelper = DocumentHelper.Create(document.DocType);
        var dbDoc = document.MapToDto();

        // The file filter comes from the document type, and the default name comes from the stored
        // original file name.
        var fileFilter = DocumentTypeInfo.GetFileFilter(document.DocType);
        var defFilename = await docHelper.GetOriginalFilename(dbDoc);
        if (!_infr.TryGetSaveFileName(null, fileFilter, defFilename, out string filename)) { return; }
        
        SetIsBusy();
        try
        {
            await docHelper.DownloadContentToFile(dbDoc, filename);
            ShowToast("Файл успешно скачан");
        }
        catch (Exception e) { ShowToastError(e.Message); }
        IsBusy = false;
    }
    
    public async void UploadContentFromFile(DocumentEntity document)
    {
        // The open-file dialog is limited to this document's type, with its default extension and
        // its stored original file name.
        var fileFilter = DocumentTypeInfo.GetFileFilter(document.DocType);
        var fileExt = DocumentTypeInfo.GetDefaultFileExtension(document.DocType);
        var dbDoc = document.MapToDto();
        var docHelper = DocumentHelper.Create(document.DocType);
        
        var defFilename = await docHelper.GetOriginalFilename(dbDoc);
        if (!_infr.TryGetOpenFileName(fileExt, fileFilter, defFilename, out string filename)) { return; }
        
        SetIsBusy();
        try
        {
            // A false result from the helper shows no toast; only true reports success.
            if (await docHelper.UploadContentFromFile(dbDoc, filename)) { ShowToast("Файл успешно записан в базу"); }
        }
        catch (Exception e) { ShowToastError($"Внимание, ошибка при загрузке файла: {e.Message}"); }
        IsBusy = false;
    }

    public void CopyDocIdToClipboard(DocumentEntity document)
    {
        Clipboard.SetText(document.Id.ToString());
        ShowToast("Идентификатор документа скопирован в буфер обмена");
    }
    
    public void OpenDocument(DocumentEntity document)
    {
        // Holding the shell's alternative modifier opens the document in a new far tab; otherwise
        // it opens in the trade workspace.
        if (_shell.IsAlternativeModifierOn()) { OpenDocumentInLocation(DocumentOpenLocation.NewFarTab, document); }
        else { OpenDocumentInLocation(DocumentOpenLocation.TradeWorkspace, document); }
    }
    
    public async void OpenDocumentInLocation(DocumentOpenLocation location, DocumentEntity document)
    {
        // The two null arguments pass no extra open parameters.
        await TryOpenDocumentInLocation(location, document.Id, document.DocType, null, null);
    }
    
    public async void OpenHistory(DocumentEntity document)
    {
        await GetRelevantModalService().ShowAsync(_infr.MakeDocumentByIoC<IDocumentHistory>().SetInput(document));
    }

    public override IList<ItemBase> CollectToolMenu()
    {
        var menu = new List<ItemBase>();
        
        // The three conversion items run one-off or repeat scheme operations; each handler checks
        // user rights and asks for confirmation itself.
        var convertItems = new ItemBase [] 
        {
            new CommandItem
            {
                DisplayName = "Конвертировать единоразово все схемы из старого клиента (после rbase2psql)",
                Command = ConvertAllSchemesFromRbaseCommand,
                BelbenoGlyph = 'B'
            },
            new CommandItem
            {
                DisplayName = "Конвертировать единоразово все ключи привязки Модус на схемах",
                Command = ConvertModusBindingsForAllSchemesCommand,
                BelbenoGlyph = 'B'
            },
            new CommandItem
            {
                DisplayName = "Переконвертировать уже существующие схемы",
                Command = ReconvertAllSchemesCommand,
                BelbenoGlyph = 'B'
            }
        };
        menu.AddRange(convertItems);
        menu.Add(new SeparatorItem());
        // The checkable item starts from the current IsEditMode each time the menu is built.
        menu.Add(new CheckableItem(false)
        {
            DisplayName = "Режим редактирования документов",
            IsChecked = IsEditMode,
            CoerceInputHook = isChecked =>
            {
                IsEditMode = isChecked;
                return IsEditMode;
            }
        });
        
        return menu;
    }
    
    /// <summary>
    /// A null or empty argument falls back to the default loading text; loops call this repeatedly
    /// while busy just to update the progress text.
    /// </summary>
    private void SetIsBusy(string busyContent = null)
    {
        BusyContent = !string.IsNullOrEmpty(busyContent) ? busyContent : "Загрузка данных…";
        IsBusy = true;
    }
    #endregion

    #region Filter name
    
    private string _filterName;
    
    public string FilterName
    {
        get => _filterName;
        set
        {
            if (string.Equals(_filterName, value, StringComparison.Ordinal)) { return; }
            _filterName = value;
            // HasAnyFilter depends on FilterName, so it is raised before the refresh that reads
            // it.
            OnPropertyChanged(nameof(HasAnyFilter));
            // Refreshes the view and tag visibility before PropertyChanged for FilterName is
            // raised.
            OnFilterNameChanged();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True when there is name text or at least one filter tag; ToggleTagsVisibility uses it to
    /// choose between showing every tag and matching the visible catalog.
    /// </summary>
    public bool HasAnyFilter => !string.IsNullOrEmpty(FilterName) || FilterTags.Count > 0;
    
    private bool DoFilterCatalogView(object obj)
    {
        if (obj is not DocumentEntity entity) { return false; } // should never happen
        
        // The name match ignores case and is skipped when FilterName is empty; for example "sch"
        // matches "Scheme A".
        var filterByName = string.IsNullOrEmpty(FilterName) || entity.Name.ContainsIgnoreCase(FilterName);

        var filterByTags = entity.Tags.ContainsAllTags(FilterTags);
        
        // Both the name condition and the tag condition must hold for a document to stay visible.
        return filterByName && filterByTags;
    }

    private void RefreshCatalogView()
    {
        // The null check covers calls made before the first polling activation created the view;
        // tag visibility is recomputed in either case.
        CatalogView?.Refresh();
        ToggleTagsVisibility();
    }

    public void OnFilterNameChanged() { RefreshCatalogView(); }
    
    #endregion

    #region Filter tags

    public void AddTagToFilter(DocumentTag tag)
    {
        // Filter tags are kept unique; adding a tag already present changes nothing and does not
        // refresh.
        if (!FilterTags.ContainsTag(tag))
        {
            FilterTags.Add(tag);
            RefreshCatalogView();
        }
    }
    
    public void RemoveTagFromFilter(DocumentTag tag)
    {
        // The view is refreshed even when the tag was not in the filter.
        FilterTags.Remove(tag);
        RefreshCatalogView();
    }
    #endregion

    #region Clear filter

    public void ClearFilter()
    {
        FilterTags.Clear();
        // Setting FilterName to null runs its setter, which also refreshes, so the explicit
        // refresh below covers the case where the name was already empty.
        FilterName = null;
        
        RefreshCatalogView();
    }
    #endregion

    #region Modus stuff

    #region Convert all schemes from Rbase
    
    private ICommand ConvertAllSchemesFromRbaseCommand { get; }
    private ICommand ConvertModusBindingsForAllSchemesCommand { get; }
    private ICommand ReconvertAllSchemesCommand { get; }
    
    private async void ConvertAllSchemesFromRbase()
    {
        // This conversion deletes every existing scheme before rebuilding them, so it needs both
        // the update right and the delete right.
        if (!_userService.CanUpdateCollectiveDocuments() ||
            !_userService.CanDeleteCollectiveDocuments())
        {
            ShowToastError("Недостаточно прав для удаления и редактирования схем");
            return;
        }
        
        if (!await GetRelevantModalService().ConfirmAsync("Подтвердите конвертацию схем из старого клиента " +
                "(обычно это делается один раз), текущие уже сконвертированные схемы будут утеряны!", "Конвертировать")) { return; }
        
        // Holds the scheme being processed so that the error toast can name the scheme that
        // failed.
        string schemeName = string.Empty;
        SetIsBusy("Удаляются все текущие схемы");
        try
        {
            // All current schemes are cleared first, and one message announces that deletion
            // before any converted scheme is published.
            await _dbService.ClearSchemes();
            await _mqService.PublishDocumentAllSchemesDeletedBeforeModusConvert(); // single message here
            // The source list is materialized once so that its count can be shown in the progress
            // text, for example "(3 of 12)".
            var schemesSource = await _dbService.GetAllRbaseSchemes();
            var schemes = schemesSource.ToList();
            for (var i = 0; i < schemes.Count; i++)
            {
                schemeName = schemes[i].name;
                SetIsBusy($"Конвертируется \"{schemeName}\" ({i + 1} из {schemes.Count})");
                await ConvertSchemeFromRbase(schemes[i].schemeId, schemes[i].name, schemes[i].catId);
            }
            
            ShowToast("Схемы успешно обработаны");
        }
        catch (Exception e)
        {
            ShowToastError($"Ошибка конвертации схемы \"{schemeName}\": {e.Message}");
            // After a failure the schemes are cleared again, so schemes converted before the
            // failing one do not remain.
            await _dbService.ClearSchemes();
        }
        IsBusy = false;
    }

    // INFO: as with AddDeprecatedModusMainTmBindings etc., there are PublishBinding* calls made for each action!
    // Actually there are even more than those it seems... just go with it, there will be a full document repopulation later still upon converting anyway
    private async Task ConvertSchemeFromRbase(int schemeId, string name, int catalogId)
    {
        // The stored XSDE text is written to a new file named by DocumentHelper for the scheme
        // type, in ModusEditor.ModusEncoding, because ModusEditor.ConvertXsdeToJson reads its
        // input from a file.
        var xsdeContent = await _dbService.GetRbaseSchemeXsde(schemeId);
        var filename = DocumentHelper.GenerateRandomFilenameForType(DocumentType.ModusScheme);
        File.WriteAllText(filename, xsdeContent, ModusEditor.ModusEncoding);
        // The XSDE text the converter reads back is not needed; a failed conversion throws.
        var (_, jsonContent) = await ModusEditor.ConvertXsdeToJson(filename);
        
        // get author catalog (for ownership) and tags
        
        var originalFilename = Path.ChangeExtension(name, DocumentTypeInfo.GetDefaultFileExtension(DocumentType.ModusScheme));
        
        // hierarchy for ownership (not Modus) and tags (Modus) with all parents names, even if the document is in subcatalog
        List<string> tags = [];
        int? userId, groupId;
        
        // Negative catalog ids are sub-catalogs; their owner comes from the parent catalog id, and
        // their tags come from the sub-catalog info.
        if (IsSubCatalog(catalogId))
        {
            var (catalogName, documentedSchemeName, parentCatalogId) = await _dbService.GetRbaseSubCatalogInfo(catalogId);
            (userId, groupId) = GetUserGroupFromCatalogId(parentCatalogId);
            // Only non-empty names become tags, so a sub-catalog can give zero, one or two tags.
            if (!string.IsNullOrEmpty(catalogName)) { tags.Add(catalogName); }
            if (!string.IsNullOrEmpty(documentedSchemeName)) { tags.Add(documentedSchemeName); }
        }
        else
        {
            (userId, groupId) = GetUserGroupFromCatalogId(catalogId);
            // Top-level catalogs give their owner from their own id and at most one tag, the
            // catalog name.
            var catalogName = await _dbService.GetRbaseCatalogName(catalogId);
            if (!string.IsNullOrEmpty(catalogName)) { tags.Add(catalogName); }
        }

        // The document record is created first without content, so that an id exists; the XSDE,
        // the JSON and the original file name are then stored under that id.
        var documentId = await _dbService.CreateSchemeWithoutContent(name, schemeId, userId, groupId);
        // Ownership is derived from the same user and group ids that were stored with the scheme.
        var ownership = DocumentEntity.GetOwnership(userId, groupId);
        await _dbService.UpdateSchemeContent(documentId, xsdeContent, jsonContent, originalFilename);
        
        // messaging
        
        var documentDto = new DocumentDto { Id = documentId, DocType = DocumentType.ModusScheme, Name = name };
        // The creation is published before the tags are, so that receivers know the document
        // before they get its tag messages.
        await _mqService.PublishDocumentCreatedFromModusConvert(documentDto, ownership);
        
        foreach (var tag in tags)
        {
            // Each tag is stored and then published one by one, in the order they were collected.
            await _dbService.AddTagToDocument(documentDto, tag);
            await _mqService.PublishDocumentTagAddedFromModusConvert(documentDto, tag);
        }
    }

    // catalog id is not document id - differences are the same for all docs of the same type though, because ePK = ((User << 16) | (Group << 24))
    private static bool IsSubCatalog(int catalogId) => catalogId < 0;
    
    /// <summary>
    /// The user id is bits 16–23 and the group id is bits 24–31; a zero byte means "none". For
    /// example, 0x03050000 gives user 5 and group 3, and 0x00050000 gives user 5 and no group.
    /// </summary>
    private static (byte? userId, byte? groupId) GetUserGroupFromCatalogId(int catalogId)
    {
        byte userId = (byte)(catalogId >> 16), groupId = (byte)(catalogId >> 24);
        return (userId == 0 ? null : userId, groupId == 0 ? null : groupId);
    }
    #endregion
    
    #region Reconvert all schemes
    
    private async void ReconvertAllSchemes()
    {
        // Reconversion only rewrites existing schemes, so only the update right is checked.
        if (!_userService.CanUpdateCollectiveDocuments())
        {
            ShowToastError("Недостаточно прав для редактирования схем");
            return;
        }
        
        if (!await GetRelevantModalService().ConfirmAsync("Подтвердите повторную конвертацию схем Модуса", "Переконвертировать")) { return; }
        
        string schemeName = string.Empty;
        SetIsBusy();
        try
        {
            // The list of schemes comes from existing documents of the scheme type, not from the
            // old source tables.
            var schemesSource = await _dbService.GetAllDocumentsInfoByType(DocumentType.ModusScheme);
            var schemes = schemesSource.ToList();
            for (var i = 0; i < schemes.Count; i++)
            {
                schemeName = schemes[i].name;
                SetIsBusy($"Конвертируется схема \"{schemeName}\" ({i + 1} из {schemes.Count})");
                // The first scheme that throws ends the whole loop; schemes already reconverted
                // keep their new JSON.
                await ReconvertScheme(schemes[i].documentId, schemeName);
            }
            ShowToast("Схемы успешно обработаны");
        }
        catch (Exception e) { ShowToastError($"Ошибка конвертации схемы \"{schemeName}\" : {e.Message}"); }
        IsBusy = false;
    }
    
    private async Task ReconvertScheme(Guid documentId, string schemeName)
    {
        // The stored XSDE goes through the same file-based conversion as the first import.
        var xsdeContent = await _dbService.GetSchemeXsde(documentId);
        var filename = DocumentHelper.GenerateRandomFilenameForType(DocumentType.ModusScheme);
        File.WriteAllText(filename, xsdeContent, ModusEditor.ModusEncoding);
        var (_, jsonContent) = await ModusEditor.ConvertXsdeToJson(filename);

        // Only the JSON is replaced; the XSDE and the document record are left as they are.
        await _dbService.UpdateSchemeJson(documentId, jsonContent);

        var documentDto = new DocumentDto { Id = documentId, DocType = DocumentType.ModusScheme, Name = schemeName };
        await _mqService.PublishDocumentContentUpdatedFromModusConvert(documentDto);
    }
    #endregion
    
    #region Convert deprecated Modus bindings
    
    // can see old bindings with: select *, convert_from(val, 'WIN1251') from a_tob_v_binding_schema where type in (1..6, 11..13); - but no document id (NameValue) bindings
    // after conversion, action has to be made for the user to reload scheme or close/open document, probably because ParseScheme() assigns bindings
    // in OnLoadComplete()... need action refactoring; but there's the same problem with Modus.Convert() button, so leave it at this
    // also deprecated binding types and props should probably be made obsolete and maybe be removed, so the following conversion won't be done again,
    // when the document gets saved again, all bindings are saved too
    private async void ConvertDeprecatedModusBindingsForAllSchemes()
    {
        // This conversion deletes and re-adds bindings, so it needs the right to update collective
        // documents.
        if (!_userService.CanUpdateCollectiveDocuments())
        {
            ShowToastError("Недостаточно прав для редактирования схем");
            return;
        }
        
        // The confirmation warns that the existing main bindings will be deleted, which happens
        // for each scheme in ConvertDeprecatedModusBindings.
        if (!await GetRelevantModalService().ConfirmAsync("Подтвердите конвертацию привязок Модус (обычно это делается один раз!). " +
                "Имеющиеся основные привязки сигналов, измерений, элементов модели и переходов будут удалены!",
                "Выполнить конвертацию")) { return; }
        
        string schemeName = string.Empty;
        SetIsBusy();
        try
        {
            // Every scheme is processed in order, and the first exception ends the loop with an
            // error naming that scheme.
            var schemesSource = await _dbService.GetAllDocumentsInfoByType(DocumentType.ModusScheme);
            var schemes = schemesSource.ToList();
            for (var i = 0; i < schemes.Count; i++)
            {
                schemeName = schemes[i].name;
                SetIsBusy($"Конвертируются привязки на схеме \"{schemeName}\" ({i + 1} из {schemes.Count})");
                await ConvertDeprecatedModusBindings(schemes[i].documentId, schemeName);
            }
            ShowToast("Привязки успешно обработаны");
        }
        catch (Exception e) { ShowToastError($"Ошибка конвертации привязок схемы \"{schemeName}\" : {e.Message}"); }
        IsBusy = false;
    }
    
    private async Task ConvertDeprecatedModusBindings(Guid documentId, string schemeName)
    {
        // The scheme id and the stored JSON are read together, and the JSON is deserialized into
        // JsonScheme so its pages, types and elements can be walked.
        var (schemeId, schemaJson) = await _dbService.GetSchemeIdAndJson(documentId);
        var schema = JsonConvert.DeserializeObject<JsonScheme>(schemaJson);
        
        // remove main TM, parent, hyperlink bindings, and then add back only valid ones
        // (with the case when an old conversion might have stayed and new one conveted in the same bindings, so duplications will not be added)
        var removingCount = await _infr.DbService.DeleteSchemeMainParentLinksBindings(schemeId);
        // The removal is published only when something was actually deleted, and always before any
        // additions.
        if (removingCount > 0)
        {
            await _mqService.PublishBindingRemovedBeforeAddedFromModus(schemeId, schemeName);
        }

        bool hasAnyBindings = false;
        foreach (var page in schema!.Pages)
        {
            // A page without flags counts as zero, so the IsModel parent branch does not apply to
            // it.
            var flags = (SchemeFlags)(page.Flags ?? 0);
            foreach (var type in page.Types)
            {
                var typeId = type.Id;
                foreach (var element in type.I)
                {
                    var elementId = element.Id;
                    // Elements without an id are skipped entirely, with no binding of any kind.
                    if (elementId is null) { continue; } // strange, but can be (just don't convert)
                    
                    // The main binding is chosen by priority: status first, then analog, then
                    // accumulator, and a parent link only on model pages; at most one main binding
                    // per element.
                    if (TmAddr.TryParse(element.Ts, out var status, TmType.Status))
                    {
                        var tob = new Tob(schemeId, typeId, (int)elementId!, null);
                        await AddDeprecatedModusMainTmBinding(tob, status, TobBindingType.Status);
                        hasAnyBindings = true;
                    }
                    else if (TmAddr.TryParse(element.Ti, out var analog, TmType.Analog))
                    {
                        var tob = new Tob(schemeId, typeId, (int)elementId!, null);
                        await AddDeprecatedModusMainTmBinding(tob, analog, TobBindingType.Analog);
                        hasAnyBindings = true;
                    }
                    else if (TmAddr.TryParse(element.Tii, out var accum, TmType.Accum))
                    {
                        var tob = new Tob(schemeId, typeId, (int)elementId!, null);
                        await AddDeprecatedModusMainTmBinding(tob, accum, TobBindingType.Accum);
                        hasAnyBindings = true;
                    }
                    else if (flags.HasFlag(SchemeFlags.IsModel)) // not schematic binding -- special case when main binding is ParentLink
                    {
                        // On model pages with no TM address, a parsable Tob string becomes a
                        // parent binding; an unparsable one is ignored.
                        var possibleParentTob = element.Tob;
                        if (Tob.TryParse(possibleParentTob, out var parentTob))
                        {
                            var tob = new Tob(schemeId, typeId, (int)elementId!, null);
                            await AddDeprecatedModusParentBinding(tob, parentTob);
                            hasAnyBindings = true;
                        }
                    }
                    
                    // Hyperlink and active-zone bindings are checked separately from the main
                    // binding, so one element can get up to three bindings.
                    if (!string.IsNullOrEmpty(element.Link))
                    {
                        var tob = new Tob(schemeId, typeId, (int)elementId!, null);
                        await AddDeprecatedModusHyperlinkBinding(tob, element.Link);
                        hasAnyBindings = true;
                    }
                    
                    // An active zone counts toward hasAnyBindings only if a matching document was
                    // found and the binding was written.
                    if (!string.IsNullOrEmpty(element.AZone))
                    {
                        var tob = new Tob(schemeId, typeId, (int)elementId!, null);
                        if (await AddDeprecatedModusActiveZoneBinding(tob, element.AZone)) { hasAnyBindings = true; }
                    }
                }
            }
        }
        // A single "added" message is published per scheme, and only if at least one binding was
        // written.
        if (hasAnyBindings)
        {
            await _mqService.PublishBindingAddedFromModus(schemeId, schemeName);
        }
    }

    // ParentTob is only used when the IsModel flag is set on the scheme, otherwise it's just serialization of all bindings / child tobs
    private async Task AddDeprecatedModusMainTmBinding(Tob tob, TmAddr tmAddr, TobBindingType bindingType)
    {
        await _infr.DbService.AddTmBinding(tob, tmAddr, bindingType, 0);
    }

    private async Task AddDeprecatedModusParentBinding(Tob tob, Tob parentTob)
    {
        await _infr.DbService.AddParentBinding(tob, parentTob);
    }
    
    private async Task AddDeprecatedModusHyperlinkBinding(Tob tob, string link)
    {
        await _infr.DbService.AddHyperlinkBinding(tob, link, link);
    }

    private async Task<bool> AddDeprecatedModusActiveZoneBinding(Tob tob, string activeZone)
    {
        // Only the document-name part of the active-zone string is used to find the target
        // document.
        var docName = BindingUtil.ParseDocumentBinding(activeZone).valueOrDocName; // no measurement binding here
        // note: there is no additional check for ValueFlags... because document bindings are always string type currently
        var docId = await _infr.DbService.FindDocumentIdByName(docName);
        // Without a matching document no binding is written, and false tells the caller not to
        // count it.
        if (docId == Guid.Empty) { return false; }
        
        // The document id is stored as a string value next to the original active-zone text.
        await _infr.DbService.AddNameValueBinding(tob, TobBindingType.ActiveZone, activeZone, docId.ToString(), 0);
        return true;
    }
    #endregion
    #endregion

    #region Tags

    #region Add tag

    // add tags of auto type here
    private void SetAutoTagsToDocument(DocumentEntity document)
    {
        // Each document currently gets exactly one auto tag, taken from its type description.
        AddAutoTagToDocument(document, DocumentTag.CreateAuto(document.DocType.GetDescription()));
    }
    
    private void AddAutoTagToDocument(DocumentEntity document, DocumentTag tag)
    {
        // fast, no db interaction needed - assign auto tags if there's anything viable, like ownership area for schemes
        document.Tags.Add(tag);
        // Also records the tag in AutoTags, or raises the popularity of the entry already there.
        AddTagToAllAutoIfNeeded(tag);
    }
    
    // add tags of custom type here
    public async void AddTagToDocument(DocumentEntity document)
    {
        // Stays empty when the prompt is cancelled; a blank answer that is submitted is rejected
        // by the inner overload.
        var tag = string.Empty;
        if (!await GetRelevantModalService().TryPromptAsync(result => tag = result,
                $"Введите имя нового тега для \"{document.Name}\"", "Добавить тег"))
        {
            return;
        }

        // The result is ignored here, because the inner overload already shows its own success or
        // error toast.
        await AddTagToDocument(document, DocumentTag.CreateCustom(tag));
    }
    
    private async Task<bool> AddTagToDocument(DocumentEntity document, DocumentTag tag, bool isInBatch = false)
    {
        // Null, empty and whitespace-only names are refused before any database call.
        if (string.IsNullOrWhiteSpace(tag?.Name))
        {
            ShowToastError("Пустой тег невозможно добавить к документу");
            return false;
        }

        // Duplicates are refused without a database call; in batch mode they return false
        // silently, so a paste does not count them.
        if (document.Tags.ContainsTag(tag))
        {
            if (!isInBatch) { ShowToast("Данный тег уже ранее был добавлен к документу"); }
            return false;
        }
        
        var dto = document.MapToDto();
        try
        {
            // The order is database, then message, then local state: if either call throws, the
            // entity and CustomTags stay unchanged.
            await _dbService.AddTagToDocument(dto, tag.Name);
            await _mqService.PublishDocumentTagAdded(dto, tag.Name); // always after success!
            document.Tags.Add(tag);
            RefreshCatalogView();
            
            // CustomTags gains the tag only if no equal tag is already there.
            AddTagToAllCustomIfNeeded(tag);
            
            if (!isInBatch) { ShowToast($"Тег \"{tag.Name}\" добавлен к \"{document.Name}\""); }
            return true;
        }
        catch (Exception e)
        {
            ShowToastError(e.Message);
            return false;
        }
    }
    #endregion

    #region Remove tag
    
    // remove tags of custom type here
    public async void RemoveTagFromDocument(DocumentEntity document)
    {
        // Only custom tags can be removed here; auto tags are never offered.
        var customTags = document.Tags.Where(t => t.IsCustom).ToList();
        
        // With zero custom tags there is only a toast, with one there is a confirmation, and with
        // more there is a selection dialog.
        switch (customTags.Count)
        {
            case 0:
                ShowToast("Теги документа отсутствуют");
                return;
            
            case 1:
                var tag = customTags[0];
                if (!await GetRelevantModalService().ConfirmAsync($"Подтвердите удаление тега \"{tag.Name}\" с \"{document.Name}\"", "Удалить тег")) { return; }
                await RemoveTagFromDocument(document, tag);
                break;
            
            default:
                var tagsDictionary = new Dictionary<int, string>();
                // Keys are list positions, so the selected key indexes straight back into
                // customTags.
                customTags.ForEach((t, idx) => tagsDictionary.Add(idx, t.Name));
                
                int selectedIdx = -1;
                if (!await GetRelevantModalService().TrySelectAsync(result => selectedIdx = result,
                        new SelectDialogOptions
                        {
                            Title = "Выбор тега",
                            Content = $"Выберите тег для удаления с \"{document.Name}\"",
                            OkButtonContent = "Удалить тег",
                            Values = tagsDictionary
                        }))
                {
                    return;
                }
                // An index outside the list gives null, which the inner overload reports through
                // its empty-name check.
                await RemoveTagFromDocument(document, customTags.ElementAtOrDefault(selectedIdx));
                break;
        }
    }
    
    private async Task RemoveTagFromDocument(DocumentEntity document, DocumentTag tag, bool isInBatch = false)
    {
        // Guards against a null tag, which can come from the selection path above.
        if (string.IsNullOrWhiteSpace(tag?.Name))
        {
            ShowToastError("Системная ошибка удаления тега");
            return;
        }
        
        var dto = document.MapToDto();
        try
        {
            // As with adding, the local entity and CustomTags change only after both the database
            // call and the publish succeed.
            await _dbService.RemoveTagFromDocument(dto, tag.Name);
            await _mqService.PublishDocumentTagRemoved(dto, tag.Name);
            document.Tags.Remove(tag);
            RefreshCatalogView();
            
            RemoveTagFromAllCustomIfNeeded(tag);
            
            if (!isInBatch) { ShowToast($"Тег \"{tag.Name}\" удален с \"{document.Name}\""); }
        }
        catch (Exception e) { ShowToastError(e.Message); }
    }
    #endregion

    #region Copy and paste tags
    
    public void CopyTagsToClipboard(DocumentEntity document)
    {
        // The count check looks at all tags, while the copy below serializes only custom tag names
        // as a JSON string array.
        if (document.Tags.Count == 0)
        {
            ShowToast("Теги документа отсутствуют");
            return;
        }
        
        // The clipboard text is a JSON array of names, the format PasteTagsFromClipboard reads
        // back.
        Clipboard.SetText(JsonConvert.SerializeObject(document.Tags.Where(t => t.IsCustom).Select(t => t.Name)));
        ShowToast("Теги документа скопированы в буфер обмена");
    }
    
    public async void PasteTagsFromClipboard(DocumentEntity document)
    {
        string[] tags;
        // Clipboard text that parses as JSON null becomes an empty array; text that is not a JSON
        // string array stops with an error.
        try { tags = JsonConvert.DeserializeObject<string[]>(Clipboard.GetText()) ?? Array.Empty<string>(); }
        catch (JsonException)
        {
            ShowToastError("Некорректный формат тегов в буфере обмена");
            return;
        }

        int counter = 0;
        // Each name goes through the full add path in batch mode, so per-tag toasts are off while
        // errors are still shown.
        foreach (var tag in tags)
        {
            // Only tags actually added are counted; duplicates and blank names return false.
            if (await AddTagToDocument(document, DocumentTag.CreateCustom(tag), true)) { counter++; }
        }
        
        // One summary toast follows the loop, worded by whether anything was added.
        if (counter > 0) { ShowToast($"Теги ({counter}) добавлены к \"{document.Name}\""); }
        else { ShowToast($"Не добавлено ни одного нового тега к \"{document.Name}\""); }
    }
    #endregion

    #region Tag collections

    private void AddTagToAllCustomIfNeeded(DocumentTag tag)
    {
        // ContainsTag decides duplicates, so CustomTags holds at most one entry per tag.
        if (CustomTags.ContainsTag(tag)) { return; }
        
        CustomTags.Add(tag);
    }
    
    private void RemoveTagFromAllCustomIfNeeded(DocumentTag tag)
    {
        CustomTags.Remove(tag);
    }

    // contrast to customs, only add singles if needed, reuse singles frequently
    private void AddTagToAllAutoIfNeeded(DocumentTag tag)
    {
        // An equal tag already present gets its popularity raised instead of being added again;
        // ElementAtOrDefault returns null when IndexOf finds no match, and the null-conditional
        // call then does nothing.
        if (AutoTags.ContainsTag(tag))
        {
            var duplicate = AutoTags.ElementAtOrDefault(AutoTags.IndexOf(tag)); 
            duplicate?.IncreasePopularity(); // auto tags get sorted by their usage sometimes, but hiding/showing happens right away - visual difference...
            return;
        }

        AutoTags.Add(tag);
    }

    private void SortAutoTags()
    {
        // A snapshot is taken before the clear, because the collection itself is refilled in the
        // new order.
        var current = new List<DocumentTag>(AutoTags);
        AutoTags.Clear();
        if (_infr.DataContext.GetUserSettings().DocumentsTagsOrder == SettingsDocumentsTagsOrder.Popular)
        {
            // Popular order is by descending popularity; any other setting sorts by name. Tags
            // added later are appended without a new sort.
            AutoTags.AddRange(current.OrderByDescending(t => t.Popularity));
        }
        else { AutoTags.AddRange(current.OrderBy(t => t.Name)); }
    }
    #endregion

    #region Tag filtering

    private void ToggleTagsVisibility()
    {
        // Per-item change notifications are turned off while IsVisible is set on every tag, and a
        // single refresh is issued at the end.
        CustomTags.IsNotifying = false;
        AutoTags.IsNotifying = false;
        
        // With no filter, or with no view created yet, every tag is shown.
        if (!HasAnyFilter || CatalogView == null)
        {
            // simple toggle, no catalog selected
            CustomTags.ForEach(t => t.IsVisible = true);
            AutoTags.ForEach(t => t.IsVisible = true);
        }
        else
        {
            // Collects the distinct tags of the documents that currently pass the filter, by
            // enumerating the filtered view.
            var currentTags = CatalogView.Cast<DocumentEntity>().
                SelectMany(i => i.Tags).
                Distinct().
                ToList();
            
            // hide tags which are in the filter already or aren't in the displayed catalog
            CustomTags.ForEach(t => t.IsVisible = currentTags.ContainsTag(t) && !FilterTags.ContainsTag(t));
            // A tag stays visible only if some shown document has it and it is not already in the
            // filter, so the user is offered only tags that narrow the list further.
            AutoTags.ForEach(t => t.IsVisible = currentTags.ContainsTag(t) && !FilterTags.ContainsTag(t));
        }
        
        // tags dictionary gets refreshed only if the notification is on, but IsVisible might be cached in XamlTreeBuilder, so force it to repaint
        // also do it here to eliminate hiding problems when deleting tags
        CustomTags.IsNotifying = true;
        AutoTags.IsNotifying = true;
        CustomTags.Refresh();
        AutoTags.Refresh();
        // HasAnyFilter is raised here because tag-filter changes reach this method without going
        // through the FilterName setter.
        NotifyOfPropertyChange(() => HasAnyFilter);
    }
    #endregion
    #endregion
}
