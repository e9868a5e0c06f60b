/*
 * Manages a catalog of documents and the custom tags attached to them. It loads documents and tags
 * from a local data context into bindable proxy collections, filters a collection view by name,
 * document type and selected tags, and runs create, rename, ownership, delete, upload and download
 * operations through type-specific document helpers. It also runs a side screen for linking tags
 * to the current document, and bulk scheme conversions that write to the database and publish
 * messages through the MQ service. On customization, data is loaded first and a saved filter is
 * restored afterwards, because the filter resolves tag ids against the freshly loaded collections.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Documents.Data;
using DataContext = Belbeno.Oik.Modules.Documents.Data.DataContext;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Clipboard = System.Windows.Clipboard;
using File = System.IO.File;
using Path = System.IO.Path;
using RelayCommand = Tin.Core.Commands.RelayCommand;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager;

/// <summary>
/// MEF exports this type as IDocumentsManager with the NonShared policy, so every import receives
/// its own instance rather than a shared one.
/// </summary>
[Export(typeof(IDocumentsManager)), PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class DocumentsManagerViewModel : Document, IDocumentsManager, IDocumentsManagerInternal
{
    //--- Services ---
    private readonly IInfrastructure _infr;
    private readonly IShell _shell;
    private readonly DbService _dbService;
    private readonly IUserService _userService;
    private readonly IMqService _mqService;


    //--- Private Fields ---
    private ICollectionView? _documentsView;
    private bool _isBusy;
    private string _busyContent = null!;
    private bool _isEditMode;
    /// <summary>
    /// Assigned in OnViewAttached; the null-forgiving initializer only silences the nullable
    /// warning until then.
    /// </summary>
    private DocumentsManagerView _view = null!;
    /// <summary>
    /// The selected document; in tags mode it is the target whose tags are shown as linked on the
    /// tag proxies.
    /// </summary>
    private DocProxy? _currentDocument;
    private string? _filterName;
    /// <summary>
    /// DocumentType.Unknown means no type restriction in DocumentsViewFilterHandler.
    /// </summary>
    private DocumentType _filterDocumentType;
    private LightSideScreen? _tagsScreen;
    private bool _isTagsMode;
    /// <summary>
    /// Built on first use by GetTagsViewModel and reused every later time tags mode is switched on.
    /// </summary>
    private TagsViewModel? _tagsViewModel;
    /// <summary>
    /// The link target most recently applied to the tag flags; ProceedLinkMode compares against it
    /// to skip repeated updates for the same target.
    /// </summary>
    private DocProxy? _proceededLinkTarget;


    //--- Startup ---
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Activate;
    /// <summary>
    /// CreateSerializationDocumentContext produces this type, and CustomizeImplAsync reads it back
    /// to restore the filter.
    /// </summary>
    public override Type SerializableContextType => typeof(DocumentsManagerContext);
    /// <summary>
    /// Built in the constructor from the infrastructure; it supplies documents and tags on load and
    /// persists every tag change made here.
    /// </summary>
    internal DataContext LocalDataContext { get; }
    DataContext IDocumentsManagerInternal.LocalDataContext => LocalDataContext;


    // ===== UiState ===================================================================================================

    #region UiState

    // ---- Data ---------------------------------------------------------------------------------

    #region Data

    public ICollectionView? DocumentsView
    {
        get => _documentsView;
        private set
        {
            // Skipping equal values avoids a property-changed notification when the same view is
            // assigned again.
            if (Equals(_documentsView, value))
                return;
            _documentsView = value;
            this.OnPropertyChanged(PropertyChangedArgs.DocumentsView);
        }
    }

    /// <summary>
    /// Source collection of DocumentsView; the filter handler works on these proxies.
    /// </summary>
    public IObservableCollection<DocProxy> Documents { get; } = new BindableCollection<DocProxy>();
    /// <summary>
    /// One auto tag per document type present among loaded documents, ordered by name.
    /// </summary>
    public IObservableCollection<AutoTagProxy> AutoTags { get; } = new BindableCollection<AutoTagProxy>();
    /// <summary>
    /// Custom tags whose IsTop is true; the same proxy objects also sit in Custom0Tags.
    /// </summary>
    public IObservableCollection<CustomTagProxy> Custom1Tags { get; } = new BindableCollection<CustomTagProxy>();
    /// <summary>
    /// Custom tags whose IsTop is false; each custom tag sits in exactly one of Custom1Tags and
    /// Custom2Tags.
    /// </summary>
    public IObservableCollection<CustomTagProxy> Custom2Tags { get; } = new BindableCollection<CustomTagProxy>();
    /// <summary>
    /// Every custom tag proxy; lookups by id, link flag updates and the tag selection dialog all
    /// use this list.
    /// </summary>
    public IObservableCollection<CustomTagProxy> Custom0Tags { get; } = new BindableCollection<CustomTagProxy>();
    /// <summary>
    /// Holds both auto and custom tag proxies; the filter handler checks only the custom ones, and
    /// only custom tag ids are saved into the document context.
    /// </summary>
    public IObservableCollection<TagProxy> FilterTags { get; } = new BindableCollection<TagProxy>();

    #endregion


    // ---- IsBusy -------------------------------------------------------------------------------

    #region IsBusy

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (_isBusy == value)
                return;
            _isBusy = value;
            this.OnPropertyChanged(PropertyChangedArgs.IsBusy);
        }
    }

    public string BusyContent
    {
        get => _busyContent;
        set
        {
            // Ordinal comparison, so text that differs only in case still counts as a change.
            if (string.Equals(_busyContent, value, StringComparison.Ordinal))
                return;
            _busyContent = value;
            this.OnPropertyChanged(PropertyChangedArgs.BusyContent);
        }
    }

    #endregion


    // ---- EditMode -----------------------------------------------------------------------------

    #region EditMode

    public bool IsEditMode
    {
        get => _isEditMode;
        set
        {
            if (_isEditMode == value)
                return;
            _isEditMode = value;
            this.OnPropertyChanged(PropertyChangedArgs.IsEditMode);
        }
    }

    #endregion

    #endregion


    // ===== Commands ==================================================================================================

    #region Commands

    public ICommand CloseTagsScreenCommand { get; }
    public ICommand TagRemoveCommand { get; }
    public ICommand TagEditCommand { get; }

    #endregion


    // ===== Construction ==============================================================================================

    #region Construction & Initialization

    /// <summary>
    /// Конструктор класса используется платформой Composition для создания экземпляра класса с требуемыми зависимостями.
    /// </summary>
    [ImportingConstructor]
    public DocumentsManagerViewModel(IInfrastructure infr, IShell shell, DbService dbService,
        IUserService userService, IMqService mqService)
    {
        _infr = infr;
        _shell = shell;
        _dbService = dbService;
        _userService = userService;
        _mqService = mqService;

        DisplayName = "Каталог документов";
        LocalDataContext = new DataContext(infr);

        // Closes the side screen only if one has been created; with no screen the command does
        // nothing.
        CloseTagsScreenCommand = new RelayCommand(it => TagsScreen?.Close());
        // Asks for confirmation first; declining leaves the tag in storage and in every
        // collection.
        TagRemoveCommand = RelayCommand.Create<CustomTagProxy>(async item =>
        {
            if (!_infr.WindowModalService.Confirm($"Подтвердите удаление тега {item.Data.Name}",
                    "Удалить"))
                return;

            await RemoveTag(item);
        });
        TagEditCommand = RelayCommand.Create<CustomTagProxy>(async item =>
        {
            // The dialog edits a copy, so the live tag keeps its values if the user cancels.
            var editing = new EditableTag
            {
                Id = item.Data.Id,
                Name = item.Data.Name,
                IsTop = item.Data.IsTop
            };

            if (!editing.EditModal())
                return;

            // Storage is updated before the proxy; if this call throws, the in-memory tag keeps
            // its old name and IsTop.
            await LocalDataContext.DbUpdateTag(item.Data.Id, editing.Name, editing.IsTop);
            
            item.Data.Name = editing.Name;
            // The tag moves between the top and other lists only when IsTop changed; Custom0Tags
            // holds all tags and needs no change.
            if (item.Data.IsTop != editing.IsTop)
            {
                item.Data.IsTop = editing.IsTop;
                if (item.Data.IsTop)
                {
                    Custom1Tags.Add(item);
                    Custom2Tags.Remove(item);
                }
                else
                {
                    Custom2Tags.Add(item);
                    Custom1Tags.Remove(item);
                }

                // Refreshes the tag data after IsTop changed so bindings pick up the new state.
                item.Data.Refresh();
            }
        });
    }

    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();
        // Makes the framework use DocumentsManagerView for this model.
        OverrideViewType(typeof(DocumentsManagerView));
    }

    protected override void OnViewAttached(object view, object? context)
    {
        // A second attach is allowed only with the same view instance; any other view raises an
        // error.
        if (_view != null && view != _view)
            Throws.Error();

        // The "as" cast yields null for any other view type, which the following NotNull check
        // then rejects.
        _view = view as DocumentsManagerView;
        Requires.Reference.NotNull(_view, nameof(View));
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        // Hands the model to the view only after the base load handling has run.
        _view.OnModelLoaded(this);
    }

    /// <summary>
    /// Returns the attached view when there is one and falls back to the base lookup before attach.
    /// </summary>
    public override object GetView(object? context = null) => _view ?? base.GetView(context);

    #endregion

    public DocProxy? CurrentDocument
    {
        get => _currentDocument;
        internal set
        {
            // Reference comparison; selecting the same proxy again does nothing.
            if (value == _currentDocument)
                return;
            _currentDocument = value;
            
            // EffectiveLinkTarget depends on CurrentDocument, so bindings on it are told as well.
            this.OnPropertyChanged(PropertyChangedArgs.EffectiveLinkTarget);
            NotifyOfPropertyChange(nameof(CurrentDocument));

            // Recomputes the tag link flags whenever the effective link target changed.
            ProceedLinkMode();
        }
    }


    // ===== ScreenMethods =============================================================================================

    #region ScreenMethods

    public override bool UseCustomization => true;
    public override bool CustomizationImplementationIsSync => false;

    /// <summary>
    /// The customization point, document id and loading flag are ignored; each call reloads all
    /// data and restores the filter from the context.
    /// </summary>
    protected override async Task CustomizeImplAsync(bool inLoading, DocumentCustomizationPoint point, VarKey docId, object? documentContext)
    {
        _ = inLoading;
        _ = point;
        _ = docId;

        // Must run before SetFilter, because SetFilter resolves saved ids through FindAutoTag and
        // FindCustomTag, which search the collections filled here.
        await PopulateDocumentsAndTags();

        if (documentContext is DocumentsManagerContext context)
            SetFilter(context.FilterDocumentType, context.FilterCustomTags);
        RefreshView();
    }

    /// <summary>
    /// Builds every proxy in local lists first, then clears and refills the bound collections, so
    /// the UI sees the whole new set at once rather than a half-built one.
    /// </summary>
    private async Task PopulateDocumentsAndTags()
    {
        SetIsBusy();

        await LocalDataContext.LoadData();

        var documents = new List<DocProxy>();
        var autoTags = new List<AutoTagProxy>();

        var localCustomTags = new List<CustomTagProxy>();
        var localCustom1Tags = new List<CustomTagProxy>();
        var localCustom2Tags = new List<CustomTagProxy>();
        
        var usedDocTypeSet = new HashSet<DocumentType>();

        // Tag proxies are created before documents so that each document's tags can be matched to
        // a proxy by Id.
        foreach (var x in LocalDataContext.Tags)
        {
            var proxy = new CustomTagProxy(this, x);
            localCustomTags.Add(proxy);

            if (x.IsTop)
                localCustom1Tags.Add(proxy);
            else
                localCustom2Tags.Add(proxy);
        }

        foreach (var x in LocalDataContext.Documents)
        {
            var dtProxy = new DocProxy(this, x);
            documents.Add(dtProxy);

            // Collects each distinct document type so that one auto tag per type can be built
            // later.
            if (!usedDocTypeSet.Contains(x.DocType))
                usedDocTypeSet.Add(x.DocType);

            // A document with null Tags simply has no custom tags.
            if (x.Tags == null)
                continue;

            foreach (var tag in x.Tags)
            {
                // Linear search by Id; a document tag with no matching loaded tag is skipped
                // without error.
                var tagProxy = localCustomTags.Find(it => it.Data.Id == tag.Id);
                if (tagProxy != null)
                    dtProxy.AddTag(tagProxy);
            }
        }

        // Types with no loaded documents get no auto tag, so the tag list shows only types that
        // exist in the catalog.
        foreach (var x in usedDocTypeSet)
        {
            var data = new AutoTag(x);
            var proxy = new AutoTagProxy(this, data);
            autoTags.Add(proxy);
        }

        Documents.Clear();
        AutoTags.Clear();
        Custom0Tags.Clear();
        Custom1Tags.Clear();
        Custom2Tags.Clear();

        // Creates DocumentsView on the first load and does nothing on later loads, so the existing
        // view and its filter stay bound.
        InitializeDataSources();

        Documents.AddRange(documents);
        // Example: document types whose auto tag names are "B" and "A" appear as A, B.
        AutoTags.AddRange(autoTags.OrderBy(it => it.Data.Name ));
        Custom0Tags.AddRange(localCustomTags);
        Custom1Tags.AddRange(localCustom1Tags);
        Custom2Tags.AddRange(localCustom2Tags);

        IsBusy = false;
    }

    /// <summary>
    /// Adds a tag to the all-tags list and to either the top or the other list, the same split used
    /// when loading.
    /// </summary>
    private CustomTagProxy AddToCollection(CustomTag tag)
    {
        var tagProxy = new CustomTagProxy(this, tag);

        Custom0Tags.Add(tagProxy);
        if (tag.IsTop)
            Custom1Tags.Add(tagProxy);
        else
            Custom2Tags.Add(tagProxy);

        return tagProxy;
    }

    /// <summary>
    /// Also removes the tag from the filter so the filter never refers to a deleted tag; Remove is
    /// a no-op for collections that lack it.
    /// </summary>
    private void RemoveFromCollection(CustomTagProxy tagProxy)
    {
        FilterTags.Remove(tagProxy);
        
        Custom0Tags.Remove(tagProxy);
        Custom1Tags.Remove(tagProxy);
        Custom2Tags.Remove(tagProxy);
    }

    protected override void OnPollingActivated(bool isFirst)
    {
        // The side screen follows this manager's activation.
        TagsScreen?.Activate();

        // The documents view is created on the first activation, if loading has not created it
        // already.
        if (isFirst)
            InitializeDataSources();
    }

    protected override void OnPollingDeactivated(bool isLast) => TagsScreen?.Deactivate(isLast);

    /// <summary>
    /// Idempotent; GetDefaultView returns the shared default view for Documents, and the filter
    /// handler is attached only once.
    /// </summary>
    private void InitializeDataSources()
    {
        if (DocumentsView != null)
            return;

        DocumentsView = CollectionViewSource.GetDefaultView(Documents);
        DocumentsView.Filter = DocumentsViewFilterHandler;
    }

    /// <summary>
    /// Only FilterDocumentType and custom tag ids are saved; on restore SetFilter rebuilds the auto
    /// tag from the type, and FilterName is not saved.
    /// </summary>
    protected override object CreateSerializationDocumentContext()
    {
        return new DocumentsManagerContext
        {
            FilterDocumentType = FilterDocumentType,
            FilterCustomTags = FilterTags
                .Where(tag => tag.Data.IsCustom)
                .Select(tag => tag.Data.Id)
                .ToList()
        };
    }

    #endregion


    // ===== Edit ======================================================================================================

    #region Edit

    public void ToggleEditMode()
    {
        IsEditMode = !IsEditMode;
    }

    /// <summary>
    /// Refreshing re-applies the filter to the new document and recomputes tag selectability.
    /// </summary>
    private void AddCreatedDocumentToDocuments(DocProxy document)
    {
        Documents.Add(document);
        RefreshView();
    }

    /// <summary>
    /// Flow: choose a type, enter a name and ownership, confirm if the name is taken, then create
    /// and add the document; cancelling any dialog stops without changes.
    /// </summary>
    public async void AddDocument()
    {
        var docType = await SelectDocumentType();
        // Unknown is what SelectDocumentType returns on cancel.
        if (docType == DocumentType.Unknown)
            return;

        var dialog = _infr.MakeDocumentByIoC<IDocumentUpdateInfo>().SetInput(string.Empty, 
            DocumentOwnership.Personal, "Создать документ");
        if (!await GetRelevantModalService().ShowAsync(dialog))
            return;

        // A non-empty id means a document with this name and type exists; a duplicate is still
        // allowed after confirmation.
        if (await _dbService.GetDocumentIdByNameAndType(dialog.DocumentName, docType) != Guid.Empty)
        {
            if (!await GetRelevantModalService().ConfirmAsync(
                    "Обратите внимание, документ с таким именем уже существует. Подтвердите, что действительно хотите создать новый документ с таким же именем.", 
                    "Создать документ"))
            {
                return;
            }
        }

        // The busy indicator covers only the creation; the dialogs above run without it.
        SetIsBusy("Редактирование документа...");
        try
        {
            var document = await CreateDocument(docType, dialog.DocumentName, dialog.DocumentOwnership);
            AddCreatedDocumentToDocuments(document);

            ShowToast($"\"{document.Data.Name}\" успешно добавлен");
        }
        catch (Exception exc)
        {
            ShowToastError("Ошибка при добавлении файла: " + exc.Message);
        }

        // Reached after success and after a handled error alike, since the catch swallows the
        // exception.
        IsBusy = false;
    }

    /// <summary>
    /// Offers only types that have an editor, keyed by the enum's integer value and shown by
    /// description; for example the key (int)DocumentType.Scheme casts back to Scheme. Cancelling
    /// returns Unknown.
    /// </summary>
    private async Task<DocumentType> SelectDocumentType()
    {
        var documentTypes = DocumentTypeInfo.All
            .Where(kvp => kvp.Value.HasEditor)
            .ToDictionary(kvp => (int)kvp.Key, kvp => kvp.Key.GetDescription());

        // The -1 start value is replaced by the callback when the user selects a type.
        var selectedType = -1;
        if (!await GetRelevantModalService().TrySelectAsync(result => selectedType = result, 
                new SelectDialogOptions
                {
                    Title = "Выбор типа документа",
                    Content = "Выберите тип нового документа",
                    OkButtonContent = "Выбрать тип",
                    Values = documentTypes,
                }
            ))
        {
            return DocumentType.Unknown;
        }

        return (DocumentType)selectedType;
    }

    /// <summary>
    /// DocumentHelper.Create gives a helper for the type, which creates the stored document; the
    /// result is wrapped in Doc and DocProxy but not added to Documents here.
    /// </summary>
    private async Task<DocProxy> CreateDocument(DocumentType docType, string name, DocumentOwnership ownership)
    {
        var newDoc = await DocumentHelper.Create(docType).CreateNew(name, ownership);
        var document = new DocProxy(this, new Doc(newDoc));
        
        return document;
    }

    /// <summary>
    /// The type comes from the file extension and the proposed name from the file name; for a path
    /// ending in "plan.abc" the name is "plan" and ".abc" is looked up.
    /// </summary>
    public async void AddDocumentFromFile()
    {
        if (!_infr.TryGetOpenFileName(null, null, null, out var filename))
            return;

        // An unknown extension stops here, before any dialog is shown.
        if (!DocumentTypeInfo.TryFindDocTypeInfoByFileExtension(Path.GetExtension(filename), out var docType, out var info))
        {
            ShowToastError("Неизвестный тип файла");
            return;
        }

        var docName = Path.GetFileNameWithoutExtension(filename);

        var dialog = _infr.MakeDocumentByIoC<IDocumentUpdateInfo>().SetInput(docName, DocumentOwnership.Personal, "Создать документ");
        if (!await GetRelevantModalService().ShowAsync(dialog))
            return;

        // Checks the name the user confirmed, not the file name, against existing documents of the
        // detected type.
        if (await _dbService.GetDocumentIdByNameAndType(dialog.DocumentName, docType) != Guid.Empty)
        {
            if (!await GetRelevantModalService().ConfirmAsync(
                    "Обратите внимание, документ с таким именем уже существует. Подтвердите, что действительно хотите создать новый документ с таким же именем.", 
                    "Создать документ"))
            {
                return;
            }
        }

        SetIsBusy();
        try
        {
            var document = await CreateDocumentFromFile(docType, dialog.DocumentOwnership, dialog.DocumentName, filename);
            AddCreatedDocumentToDocuments(document);

            ShowToast($"\"{document.Data.Name}\" успешно добавлен");
        }
        catch (Exception exc)
        {
            ShowToastError("Ошибка при добавлении файла: " + exc.Message);
        }

        IsBusy = false;
    }

    /// <summary>
    /// One dialog sets ownership for all dropped files; each file is named after itself, skipped
    /// silently if its extension is unknown, confirmed separately if its name is taken, and
    /// reported separately on failure.
    /// </summary>
    public async void AddDocumentsFromFilesDragDrop(DragEventArgs eventArgs)
    {
        // Only dropped files are handled; any other drag data is ignored and busy is never set.
        if (eventArgs.Data.GetDataPresent(DataFormats.FileDrop))
        {
            var dropData = eventArgs.Data.GetData(DataFormats.FileDrop);

            // File-drop data is expected as a string array of paths; anything else stops here.
            if (dropData is not string[] filenames)
                return;

            // The dialog gets no name because each document takes its name from its own file.
            var dialog = _infr.MakeDocumentByIoC<IDocumentUpdateInfo>().SetInput(null, DocumentOwnership.Personal, "Добавить документы").SetNoNameQuery();
            if (!await GetRelevantModalService().ShowAsync(dialog))
                return;

            SetIsBusy();

            var count = 0;
            foreach (var filename in filenames)
            {
                var ext = Path.GetExtension(filename);
                
                var docName = Path.GetFileNameWithoutExtension(filename);
                if (!DocumentTypeInfo.TryFindDocTypeInfoByFileExtension(ext, out var docType, out _))
                    continue;

                // The duplicate check uses the file-derived name, since the dialog asks for no
                // name.
                if (await _dbService.GetDocumentIdByNameAndType(docName, docType) != Guid.Empty)
                {
                    if (!await GetRelevantModalService().ConfirmAsync(
                            $"Обратите внимание, документ с именем \"{docName}\" уже существует. Подтвердите, что действительно хотите создать новый документ с таким же именем.", 
                            "Создать документ"))
                    {
                        // Declining skips only this file; the loop continues with the next one.
                        continue;
                    }
                }

                try
                {
                    var document = await CreateDocumentFromFile(docType, dialog.DocumentOwnership, docName, filename);
                    AddCreatedDocumentToDocuments(document);

                    count++;
                }
                catch (Exception exc)
                {
                    ShowToastError($"Ошибка добавления документа {docName}: {exc.Message}");
                }
            }

            // Example: three files, one with an unknown extension and one that fails, leave count
            // at 1 and show "(1)".
            if (count > 0)
                ShowToast($"Документы ({count}) успешно добавлены");
            else
                ShowToast("Не добавлено ни одного подходящего документа");

            IsBusy = false;
        }
    }

    /// <summary>
    /// Same as CreateDocument but with content taken from the given file; the proxy is not added to
    /// Documents here.
    /// </summary>
    private async Task<DocProxy> CreateDocumentFromFile(DocumentType docType,
        DocumentOwnership ownership, string docName, string filename)
    {
        var newDoc = await DocumentHelper.Create(docType).CreateNewFromFile(ownership, docName, filename);
        var document = new DocProxy(this, new Doc(newDoc));

        return document;
    }

    /// <summary>
    /// The helper returns whether the content changed, which selects the toast; any exception
    /// becomes an error toast.
    /// </summary>
    public async void UpdateContent(DocProxy document)
    {
        SetIsBusy("Редактирование документа...");
        try
        {
            if (await DocumentHelper.Create(document.Data.DocType).UpdateContent(MapToDto(document), true))
                ShowToast("Документ отредактирован, изменения записаны в базу");
            else
                ShowToast("Файл не изменен");
        }
        catch (Exception exc)
        {
            ShowToastError(exc.Message);
        }

        IsBusy = false;
    }

    /// <summary>
    /// Name and ownership are updated separately, each with its own toast; if the rename succeeds
    /// and the ownership change throws, the new name stays.
    /// </summary>
    public async void UpdateInfo(DocProxy document)
    {
        var dialog = _infr.MakeDocumentByIoC<IDocumentUpdateInfo>().SetInput(document.Data.Name, 
            document.Data.Ownership, "Сохранить изменения");
        if (!await GetRelevantModalService().ShowAsync(dialog))
            return;

        SetIsBusy();

        try
        {
            if (await UpdateDocumentName(document, dialog.DocumentName))
            {
                // A new name can move the document in or out of the name filter, so the view is
                // re-filtered.
                RefreshView();
                ShowToast("Наименование изменено");
            }

            if (await UpdateDocumentOwnership(document, dialog.DocumentOwnership))
            {
                RefreshView();
                ShowToast("Документ теперь " + 
                    dialog.DocumentOwnership.GetDescription().ToLowerInvariant()); 
            }
        }
        catch (Exception exc)
        {
            ShowToastError(exc.Message);
        }

        IsBusy = false;
    }
    
    /// <summary>
    /// Returns false without any call when the name is unchanged (ordinal equality); the local name
    /// changes only after the stored rename succeeds.
    /// </summary>
    private async Task<bool> UpdateDocumentName(DocProxy document, string name)
    {
        if (document.Data.Name == name)
            return false;

        await DocumentHelper.Create(document.Data.DocType).Rename(MapToDto(document), name);
        document.Data.Name = name;
        
        return true;
    }
    
    /// <summary>
    /// Returns false when ownership is unchanged; otherwise it updates storage first, then the
    /// local data with the current user and group ids.
    /// </summary>
    private async Task<bool> UpdateDocumentOwnership(DocProxy document, DocumentOwnership ownership)
    {
        if (document.Data.Ownership == ownership)
            return false;

        await DocumentHelper.Create(document.Data.DocType).UpdateOwnership(MapToDto(document), ownership);
        document.Data.SetOwnership(ownership, _userService.GetUserId(), _userService.GetGroupId());

        return true;
    }
    
    /// <summary>
    /// The confirmation text comes from the type helper; if deletion throws, the document stays in
    /// the list and only an error toast is shown.
    /// </summary>
    public async void DeleteDocument(DocProxy document)
    {
        var helper = DocumentHelper.Create(document.Data.DocType);
        var dto = MapToDto(document);

        if (!await GetRelevantModalService().ConfirmAsync(await helper.GetDeleteConfirmationMessage(dto), 
                "Удалить документ"))
        {
            return;
        }

        try
        {
            await helper.Delete(dto, true);
        }
        catch (Exception exc)
        {
            ShowToastError(exc.Message);
            return;
        }
        
        // Clearing CurrentDocument first runs its setter, which recomputes the tag link flags
        // before the proxy leaves the list.
        if(document == CurrentDocument)
            CurrentDocument = null;
        
        Documents.Remove(document);
        RefreshView();

        ShowToast("Документ удален");
    }

    /// <summary>
    /// Uses the type's file filter and the stored original file name as the suggested name;
    /// cancelling the save dialog returns before busy is set.
    /// </summary>
    public async void DownloadContentToFile(DocProxy document)
    {
        var helper = DocumentHelper.Create(document.Data.DocType);
        var documentDto = MapToDto(document);

        var filter = DocumentTypeInfo.GetFileFilter(document.Data.DocType);
        var originalFileName = await helper.GetOriginalFilename(documentDto);
        
        if (!_infr.TryGetSaveFileName(null, filter, originalFileName, out var filename))
            return;

        SetIsBusy();

        try
        {
            await helper.DownloadContentToFile(documentDto, filename, true);
            ShowToast("Файл успешно скачан");
        }
        catch (Exception exc)
        {
            ShowToastError(exc.Message);
        }

        IsBusy = false;
    }

    /// <summary>
    /// Passes the type's default extension, file filter and original file name to the open dialog;
    /// a successful toast appears only when the helper reports the upload was written.
    /// </summary>
    public async void UploadContentFromFile(DocProxy document)
    {
        var filter = DocumentTypeInfo.GetFileFilter(document.Data.DocType);
        var ext = DocumentTypeInfo.GetDefaultFileExtension(document.Data.DocType);

        var helper = DocumentHelper.Create(document.Data.DocType);
        var documentDto = MapToDto(document);

        var originalFileName = await helper.GetOriginalFilename(documentDto);
        if (!_infr.TryGetOpenFileName(ext, filter, originalFileName, out var fileName))
            return;
        SetIsBusy();

        try
        {
            if (await helper.UploadContentFromFile(documentDto, fileName, validate: true))
                ShowToast("Файл успешно записан в базу");
        }
        catch (Exception exc)
        {
            ShowToastError("Внимание, ошибка при загрузке файла: " + exc.Message);
        }

        IsBusy = false;
    }

    /// <summary>
    /// Copies the document id in its default string form.
    /// </summary>
    public void CopyDocIdToClipboard(DocProxy document)
    {
        Clipboard.SetText(document.Data.Id.ToString());
        ShowToast("Идентификатор документа скопирован в буфер обмена");
    }

    /// <summary>
    /// In tags mode a name click does not open the document; otherwise it opens in a new tab.
    /// </summary>
    public void OnNameClick(DocProxy document)
    {
        if (IsTagsMode)
        {
            return;
        }
        OpenDocumentInNewTab(document);
    }

    public void OpenDocumentInThisTab(DocProxy document)
    {
        // Opens the document in the workspace that holds this manager, as found by
        // TryGetWorkspaceHolder.
        _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), document.Data.Id, document.Data.DocType);
    }

    public async void OpenDocumentInNewTab(DocProxy document)
    {
        await _shell.OpenDocumentInNewTab(document.Data.Id, document.Data.DocType);
    }

    public async void OpenWithGlobalDocId(DocProxy document)
    {
        // The result of the open call is discarded.
        _ = await _shell.OpenDocumentWithGlobalDocId(document.Data.Id, document.Data.DocType);
    }

    public async void OpenHistory(DocProxy document)
    {
        // Shows the history dialog for the document's data and waits for it to close.
        await GetRelevantModalService().ShowAsync(_infr.MakeDocumentByIoC<IDocumentHistory>().SetInput(document.Data));
    }

    #endregion


    // ===== Helpers ===================================================================================================

    #region Helpers

    private void SetIsBusy(string? busyContent = null)
    {
        BusyContent = !string.IsNullOrEmpty(busyContent) 
            ? busyContent 
            : "Загрузка данных...";
        IsBusy = true;
    }

    /// <summary>
    /// Converts the proxy's data to the DTO the document helpers expect, using the infrastructure
    /// mapper.
    /// </summary>
    private DocumentDto MapToDto(DocProxy document) =>
        _infr.Mapper.Map<DocumentDto>(document.Data);
    
    #endregion


    // ===== Tags ======================================================================================================

    #region Tags

    public IEnumerator<CustomTagProxy> GetCustomTagEnumerator()
    {
        foreach (var tagProxy in Custom1Tags)
            yield return tagProxy;

        foreach (var tagProxy in Custom2Tags)
            yield return tagProxy;
    }
    
    /// <summary>
    /// Runs the action on every custom tag in top-then-other order.
    /// </summary>
    private void IterateCustomTags(Action<CustomTagProxy> action)
    {
        var enumerator = GetCustomTagEnumerator();
        if (enumerator == null)
            return;

        while (enumerator.MoveNext())
            action(enumerator.Current);
    }

    /// <summary>
    /// Same order, but stops at the first tag for which the function returns true.
    /// </summary>
    private void IterateCustomTags(Func<CustomTagProxy, bool> action)
    {
        var enumerator = GetCustomTagEnumerator();
        if (enumerator == null)
            return;

        while (enumerator.MoveNext())
        {
            if(action(enumerator.Current))
                return;
        }
    }
    

    /// <summary>
    /// Linear search of all custom tags by id; null when none matches.
    /// </summary>
    public CustomTagProxy? FindCustomTag(Guid id) =>
        Custom0Tags.FirstOrDefault(it => it.Data.Id == id);

    /// <summary>
    /// Returns the auto tag for a type, or null when no loaded document has that type.
    /// </summary>
    public AutoTagProxy? FindAutoTag(DocumentType documentType) =>
        AutoTags.FirstOrDefault(it => it.Data.DocumentType == documentType);


    /// <summary>
    /// resetDocuments re-runs the document filter and proceedTags recomputes which tags can still
    /// be selected; the base refresh always runs. Tag link and unlink paths pass false for the
    /// first flag.
    /// </summary>
    private void SmartRefreshView(bool resetDocuments, bool proceedTags)
    {
        if (resetDocuments)
            DocumentsView?.Refresh();

        if (proceedTags)
            UpdateTagsCanSelectForFilter();

        base.RefreshView();
    }

    /// <summary>
    /// The full refresh re-filters documents and recomputes tag selectability.
    /// </summary>
    public override void RefreshView() => SmartRefreshView(true, true);
    

    /// <summary>
    /// Returns null when no view is attached or it exposes no selected cells; otherwise copies each
    /// cell's column and item into a list of tuples.
    /// </summary>
    private List<(GridViewColumn Column, object Item)>? GetSelectedCells()
    {
        var cells = _view?.Catalog.SelectedCells;
        if (cells == null)
            return null;

        var selectedCells = new List<(GridViewColumn Column, object Item)>();
        foreach (var cell in cells)
        {
            var selectedCell = (column: cell.Column, item: cell.Item);
            selectedCells.Add(selectedCell);
        }

        return selectedCells;
    }

    #endregion


    // ===== Filtering =================================================================================================

    #region Filtering
    public string? FilterName
    {
        get => _filterName;
        set
        {
            // Ordinal comparison, so a change of case still re-filters.
            if (string.Equals(_filterName, value, StringComparison.Ordinal))
                return;
            _filterName = value;

            // HasAnyFilter is notified before the refresh and FilterName after it.
            this.OnPropertyChanged(PropertyChangedArgs.HasAnyFilter);
            OnFilterNameChanged();
            this.OnPropertyChanged(PropertyChangedArgs.FilterName);
        }
    }

    /// <summary>
    /// Changed only through the filter methods; Unknown means no type restriction.
    /// </summary>
    public DocumentType FilterDocumentType
    {
        get => _filterDocumentType;
        private set
        {
            if (_filterDocumentType == value)
                return;
            _filterDocumentType = value;
            this.OnPropertyChanged(PropertyChangedArgs.FilterDocumentType);
        }
    }


    /// <summary>
    /// A type set through FilterDocumentType alone does not count; the type filter counts only
    /// through its auto tag in FilterTags.
    /// </summary>
    public bool HasAnyFilter => !string.IsNullOrEmpty(FilterName) || FilterTags.Count > 0;


    /// <summary>
    /// A document passes only if its name contains FilterName ignoring case, its type matches
    /// FilterDocumentType when one is set, and it carries every custom tag in the filter. Example:
    /// filter tags {A, B} pass a document tagged {A, B, C} but not one tagged {A, C}.
    /// </summary>
    private bool DocumentsViewFilterHandler(object obj)
    {
        if (obj is not DocProxy document)
            return false;

        if (!string.IsNullOrEmpty(FilterName) && !document.Data.Name.ContainsIgnoreCase(FilterName))
            return false;

        if (FilterDocumentType != DocumentType.Unknown && document.Data.DocType != FilterDocumentType)
            return false;

        // Auto tags in FilterTags are skipped here, because their type is already checked through
        // FilterDocumentType.
        var filterTags = FilterTags.OfType<CustomTagProxy>().ToArray();
        if (filterTags.Length == 0)
            return true;

        // With custom tags in the filter, a document with null Tags never passes.
        if (document.Tags == null)
            return false;

        return filterTags.All(filterTag => document.Tags.Any(t => t.Equals(filterTag)));
    }

    public void OnFilterNameChanged() => RefreshView();
    
    /// <summary>
    /// Replaces the type and tag parts of the filter; ids with no matching custom tag are dropped
    /// silently, and FilterName is left unchanged.
    /// </summary>
    public void SetFilter(DocumentType documentType, IReadOnlyCollection<Guid>? customTagIds)
    {
        var addedToFilterTags = new List<TagProxy>();
        
        if (documentType != DocumentType.Unknown)
        {
            var autoTag = FindAutoTag(documentType);

            if (autoTag != null)
                addedToFilterTags.Add(autoTag);
        }

        var customTags = customTagIds?
            .Select(FindCustomTag)
            .Where(it => it != null)
            .ToArray() ?? Array.Empty<CustomTagProxy>();

        if (customTags.Length > 0)
        {
            addedToFilterTags.AddRange(customTags!);
        }

        // The type is set even when no auto tag exists for it, so the handler still filters by
        // type.
        FilterDocumentType = documentType;
        FilterTags.Clear();
        FilterTags.AddRange(addedToFilterTags);

        RefreshView();
    }

    /// <summary>
    /// A tag already in the filter is ignored; adding an auto tag also sets FilterDocumentType to
    /// its type, which is what the filter handler checks.
    /// </summary>
    public void AddTagToFilter(TagProxy tag)
    {
        if (FilterTags.Contains(tag))
            return;

        FilterTags.Add(tag);

        if (tag is AutoTagProxy autoTag)
        {
            FilterDocumentType = autoTag.Data.DocumentType;
        }

        RefreshView();
    }
    /// <summary>
    /// Removing any auto tag resets the type filter to Unknown.
    /// </summary>
    public void RemoveTagFromFilter(TagProxy tag)
    {
        FilterTags.Remove(tag);

        if (tag is AutoTagProxy)
        {
            FilterDocumentType = DocumentType.Unknown;
        }

        RefreshView();
    }

    /// <summary>
    /// Setting FilterName through its setter triggers a refresh of its own when the name was not
    /// null; the last call refreshes once more with everything cleared.
    /// </summary>
    public void ClearFilter()
    {
        FilterTags.Clear();
        FilterName = default;
        FilterDocumentType = DocumentType.Unknown;
        
        RefreshView();
    }
    #endregion

    #region Schemes

    /// <summary>
    /// Needs both update and delete rights for collective documents. It deletes all current
    /// schemes, then converts each source scheme in turn; after an error it clears the schemes
    /// again, so no partial set remains.
    /// </summary>
    public async void ConvertAllSchemesFromRbase()
    {
        if (!_userService.CanUpdateCollectiveDocuments() || !_userService.CanDeleteCollectiveDocuments())
        {
            ShowToastError("Недостаточно прав для удаления и редактирования схем");
            return;
        }

        if (!await GetRelevantModalService().ConfirmAsync(
                "Подтвердите конвертацию схем из старого клиента (обычно это делается один раз), текущие уже сконвертированные схемы будут утеряны!", 
                "Конвертировать"
            ))
        {
            return;
        }

        // Holds the scheme being converted so the error toast can name it.
        var schemeName = string.Empty;
        SetIsBusy("Удаляются все текущие схемы");
        
        try
        {
            await _dbService.ClearSchemes();
            // Subscribers are told about the mass deletion before any converted scheme is
            // published.
            await _mqService.PublishDocumentAllSchemesDeletedBeforeModusConvert();

            // Import new schemes from Modus
            var schemes = (await _dbService.GetAllRbaseSchemes()).ToList();
            for (var i = 0; i < schemes.Count; ++i)
            {
                schemeName = schemes[i].name;
                // Example: with 10 schemes the first one shows "(1 из 10)".
                SetIsBusy($"Конвертируется \"{schemeName}\" ({i + 1} из {schemes.Count})");

                await ConvertSchemeFromRbase(schemes[i].schemeId, schemes[i].name, schemes[i].catId);
            }

            ShowToast("Схемы успешно обработаны");
        }
        catch (Exception exc)
        {
            ShowToastError($"Ошибка конвертации схемы \"{schemeName}\": {exc.Message}");
            await _dbService.ClearSchemes();
        }

        IsBusy = false;
    }

    /// <summary>
    /// The stored XSDE text is written to a file with a random name in ModusEncoding, because the
    /// converter reads from a file. The document is created without content, filled with XSDE, JSON
    /// and an original file name, published, and then given tags taken from catalog names.
    /// </summary>
    private async Task ConvertSchemeFromRbase(int schemeId, string name, int catalogId)
    {
        var xsdeContent = await _dbService.GetRbaseSchemeXsde(schemeId);
        var fn = DocumentHelper.GenerateRandomFilenameForType(DocumentType.Scheme);
        File.WriteAllText(fn, xsdeContent, ModusEditor.ModusEncoding);

        var (_, jsonContent) = await ModusEditor.ConvertXsdeToJson(fn);
        // The scheme name with the scheme type's default extension serves as the original file
        // name.
        var originalFilename = Path.ChangeExtension(name, 
            DocumentTypeInfo.GetDefaultFileExtension(DocumentType.Scheme));

        var tags = new List<string>();
        byte? userId, groupId;

        // Negative catalog ids are sub-catalogs: ownership comes from the parent catalog, and the
        // sub-item and sub-catalog names become tags.
        if (IsSubCatalog(catalogId))
        {
            var (subItemName, subCatalogName, parentCatalogId) =
                await _dbService.GetRbaseSubCatalogInfo(catalogId);
            (userId, groupId) = GetUserGroupFromCatalogId(parentCatalogId);

            if (!string.IsNullOrEmpty(subItemName))
                tags.Add(subItemName);
            if (!string.IsNullOrEmpty(subCatalogName))
                tags.Add(subCatalogName);
        }
        else
        {
            (userId, groupId) = GetUserGroupFromCatalogId(catalogId);

            var catalogName = await _dbService.GetRbaseCatalogName(catalogId);
            if (!string.IsNullOrEmpty(catalogName))
                tags.Add(catalogName);
        }

        // The document is created first because the content update and the messages need its id.
        var documentId = await _dbService.CreateSchemeWithoutContent(name, schemeId, userId, groupId);
        var ownership = Doc.ToOwnership(userId, groupId);
        
        await _dbService.UpdateSchemeContent(documentId, xsdeContent, jsonContent, originalFilename);

        var documentDto = new DocumentDto {Id = documentId, DocType = DocumentType.Scheme, Name = name};
        await _mqService.PublishDocumentCreatedFromModusConvert(documentDto, ownership);
        
        foreach (var tag in tags)
        {
            await _dbService.AddTagToDocument(documentDto, tag);
            await _mqService.PublishDocumentTagAddedFromModusConvert(documentDto, tag);
        }
    }

    /// <summary>
    /// Negative catalog ids mark sub-catalogs.
    /// </summary>
    private static bool IsSubCatalog(int catalogId) => catalogId < 0;

    /// <summary>
    /// Bits 16–23 give the user id and bits 24–31 the group id; a zero byte becomes null and the
    /// low 16 bits are ignored. Example: 0x02030000 gives user 3 and group 2.
    /// </summary>
    private static (byte? userId, byte? groupId) GetUserGroupFromCatalogId(int catalogId)
    {
        var lsb = (byte)(catalogId >> 16);
        var msb = (byte)(catalogId >> 24);

        byte? userId = lsb > 0 ? (byte?)lsb : null;
        byte? groupId = msb > 0 ? (byte?)msb : null;

        return (userId, groupId);
    }

    /// <summary>
    /// Needs only the update right. It regenerates the JSON from each stored scheme's XSDE; the
    /// first error stops the loop, and schemes converted before it keep their new JSON.
    /// </summary>
    public async void ReconvertAllSchemes()
    {
        if (!_userService.CanUpdateCollectiveDocuments())
        {
            ShowToastError("Недостаточно прав для редактирования схем");
            return;
        }

        if (!await GetRelevantModalService().ConfirmAsync(
                "Подтвердите повторную конвертацию схем Модуса", 
                "Переконвертировать"
            ))
        {
            return;
        }

        var schemeName = string.Empty;
        SetIsBusy();
        
        try
        {
            var schemes = (await _dbService.GetAllDocumentsInfoByType(DocumentType.Scheme)).ToList();
            for (var i = 0; i < schemes.Count; ++i)
            {
                schemeName = schemes[i].name;
                SetIsBusy($"Конвертируется схема \"{schemeName}\" ({i + 1} из {schemes.Count})");

                await ReconvertScheme(schemes[i].documentId, schemeName);
            }

            ShowToast("Схемы успешно обработаны");
        }
        catch (Exception exc)
        {
            ShowToastError($"Ошибка конвертации схемы \"{schemeName}\" : {exc.Message}");
        }

        IsBusy = false;
    }
    
    /// <summary>
    /// Writes the stored XSDE to a random file, converts it to JSON, saves only the JSON and
    /// publishes a content update for the scheme.
    /// </summary>
    private async Task ReconvertScheme(Guid documentId, string schemeName)
    {
        var xsdeContent = await _dbService.GetSchemeXsde(documentId);
        var fn = DocumentHelper.GenerateRandomFilenameForType(DocumentType.Scheme);
        File.WriteAllText(fn, xsdeContent, ModusEditor.ModusEncoding);

        var (_, jsonContent) = await ModusEditor.ConvertXsdeToJson(fn);
        await _dbService.UpdateSchemeJson(documentId, jsonContent);

        var documentDto = new DocumentDto {Id = documentId, DocType = DocumentType.Scheme, Name = schemeName};
        await _mqService.PublishDocumentContentUpdatedFromModusConvert(documentDto);
    }

    /// <summary>
    /// Needs the update right. It rebuilds bindings for every scheme in turn; the first error stops
    /// the loop, and schemes processed before it keep their new bindings.
    /// </summary>
    public async void ConvertDeprecatedModusBindingsForAllSchemes()
    {
        if (!_userService.CanUpdateCollectiveDocuments())
        {
            ShowToastError("Недостаточно прав для редактирования схем");
            return;
        }

        if (!await GetRelevantModalService().ConfirmAsync(
                "Подтвердите конвертацию привязок Модус (обычно это делается один раз!). Имеющиеся основные привязки сигналов, измерений и элементов модели будут удалены!", 
                "Выполнить конвертацию"
            ))
        {
            return;
        }

        var schemeName = string.Empty;
        SetIsBusy();
        
        try
        {
            var schemes = (await _dbService.GetAllDocumentsInfoByType(DocumentType.Scheme)).ToList();
            for (var i = 0; i < schemes.Count; ++i)
            {
                schemeName = schemes[i].name;
                SetIsBusy($"Конвертируются привязки на схеме \"{schemeName}\" ({i + 1} из {schemes.Count})");

                await ConvertDeprecatedModusBindings(schemes[i].documentId, schemeName);
            }

            ShowToast("Привязки успешно обработаны");
        }
        catch (Exception exc)
        {
            ShowToastError($"Ошибка конвертации привязок схемы \"{schemeName}\" : {exc.Message}");
        }

        IsBusy = false;
    }
    
    /// <summary>
    /// Removes the scheme's existing main and parent-link bindings, then adds new ones from the
    /// element data in the scheme JSON. At most one removal and one addition message is published
    /// per scheme, and only when something was removed or added.
    /// </summary>
    private async Task ConvertDeprecatedModusBindings(Guid documentId, string schemeName)
    {
        var (schemeId, jsonContent) = await _dbService.GetSchemeIdAndJson(documentId);
        var jsonScheme = JsonConvert.DeserializeObject<JsonScheme>(jsonContent)!;

        // The removal is published only when at least one binding was actually deleted.
        if (await _infr.DbService.DeleteSchemeMainParentLinksBindings(schemeId) > 0)
        {
            await _infr.MqService.PublishBindingRemovedBeforeAddedFromModus(schemeId, schemeName);
        }

        //--- bindings predetermined elements ---
        var needBindingAdded = false;
        foreach (var page in jsonScheme.Pages)
        {
            // A page without flags counts as no flags, so parent-link conversion is off for it.
            var flags = (SchemeFlags)page.Flags.GetValueOrDefault();
            foreach (var type in page.Types)
            {
                var typeId = type.Id;
                foreach (var element in type.I)
                {
                    // Elements without an Id cannot be addressed as a Tob and are skipped.
                    if (!element.Id.HasValue)
                        continue;

                    // Only the first address that parses is bound, in the order status, analog,
                    // accumulator, parent link; an element with both Ts and Ti gets only the
                    // status binding.
                    if (TmAddr.TryParse(element.Ts, out var tsAddr, TmType.Status))
                    {
                        var tob = new Tob(schemeId, typeId, element.Id.Value);
                        await AddDeprecatedModusMainTmBinding(tob, tsAddr, TobBindingType.Tm);
                        needBindingAdded = true;
                    }
                    else if (TmAddr.TryParse(element.Ti, out var tiAddr, TmType.Analog))
                    {
                        var tob = new Tob(schemeId, typeId, element.Id.Value);
                        await AddDeprecatedModusMainTmBinding(tob, tiAddr, TobBindingType.Tit);
                        needBindingAdded = true;
                    }
                    else if (TmAddr.TryParse(element.Tii, out var tiiAddr, TmType.Accum))
                    {
                        var tob = new Tob(schemeId, typeId, element.Id.Value);
                        await AddDeprecatedModusMainTmBinding(tob, tiiAddr, TobBindingType.Tii);
                        needBindingAdded = true;
                    }
                    else if (flags.HasFlag(SchemeFlags.ParentLinksConvert) && Tob.TryParse(element.Tob, out var parentTob))
                    {
                        var tob = new Tob(schemeId, typeId, element.Id.Value);
                        await AddDeprecatedModusParentBinding(tob, parentTob);
                        needBindingAdded = true;
                    }
                }
            }
        }

        if (needBindingAdded)
            await _infr.MqService.PublishBindingAddedFromModus(schemeId, schemeName);
    }

    private async Task AddDeprecatedModusMainTmBinding(Tob tob, TmAddr tmAddr, TobBindingType bindingType)
    {
        await _infr.DbService.AddTmBinding(tob, tmAddr, bindingType, 0);
    }
    
    private async Task AddDeprecatedModusParentBinding(Tob tob, Tob parentTob)
    {
        await _infr.DbService.AddParentBinding(tob, parentTob);
    }

    #endregion
    


    #region Tag Linking
    /// <summary>
    /// Null until EnsureTagsScreen first creates it.
    /// </summary>
    public LightSideScreen? TagsScreen
    {
        get => _tagsScreen;
        private set
        {
            if (Equals(_tagsScreen, value))
                return;
            _tagsScreen = value;
            this.OnPropertyChanged(PropertyChangedArgs.TagsScreen);
        }
    }

    /// <summary>
    /// Creates the screen once and subscribes to its visibility, so hiding it turns tags mode off
    /// and keeps IsTagsMode in step with the screen; the new screen is activated straight away.
    /// </summary>
    private LightSideScreen EnsureTagsScreen()
    {
        if (TagsScreen == null)
        {
            TagsScreen = new LightSideScreen{UsesCloseButton = true};
            TagsScreen.VisibleChangedEvent.AddHandler(visible =>
            {
                if (!visible)
                {
                    IsTagsMode = false;
                }
            });
            NotifyOfPropertyChange(()=>TagsScreen);
            
            TagsScreen.Activate();
        }

        return TagsScreen;
    }

    /// <summary>
    /// Notifies EffectiveLinkTarget, updates the tag link flags for the new target, then shows the
    /// screen with the shared TagsViewModel or closes it.
    /// </summary>
    public bool IsTagsMode
    {
        get => _isTagsMode;
        set
        {
            if (value == _isTagsMode)
                return;
            _isTagsMode = value;
            
            this.OnPropertyChanged(PropertyChangedArgs.EffectiveLinkTarget);
            NotifyOfPropertyChange(nameof(IsTagsMode));
            
            if (value)
                OnTagsModeOnBefore();
            else
                OnTagsModeOffBefore();

            ProceedLinkMode();
            
            if(value)
                EnsureTagsScreen().ShowCore(GetTagsViewModel());
            else
                TagsScreen?.Close();
        }
    }

    /// <summary>
    /// One TagsViewModel per manager, created on first use.
    /// </summary>
    private TagsViewModel GetTagsViewModel() =>
        _tagsViewModel ??= new TagsViewModel(this);

    private void OnTagsModeOnBefore()
    {
    }

    private void OnTagsModeOffBefore()
    {
    }

    /// <summary>
    /// Outside tags mode there is no link target, which clears the link flags on all tags.
    /// </summary>
    private DocProxy? EffectiveLinkTarget => IsTagsMode ? CurrentDocument : default;

    /// <summary>
    /// Skips the update when the target is the same proxy as last time, unless forced; the target
    /// is recorded even if the update throws, so the same target is not retried.
    /// </summary>
    private void ProceedLinkMode(bool forceUpdate = false)
    {
        var linkTarget = EffectiveLinkTarget;

        if (forceUpdate || linkTarget != _proceededLinkTarget)
        {
            try
            {
                ProceedLinkMode(linkTarget);
            }
            finally
            {
                _proceededLinkTarget = linkTarget;
            }
        }
    }

    /// <summary>
    /// Example: for a target tagged {A}, tag A gets a visible link image and cannot be linked, tag
    /// B gets no image and can be linked; with no target every tag gets neither.
    /// </summary>
    private void ProceedLinkMode(DocProxy? linkTarget)
    {
        foreach (var sub in Custom0Tags)
        {
            sub.IsLinkImageVisible = linkTarget?.Tags?.Contains(sub) == true;
            sub.CanLink = !sub.IsLinkImageVisible && linkTarget != null;
        }
    }

    /// <summary>
    /// Rejects blank names with an exception, persists the tag, adds it to the collections and
    /// recomputes selectability; a new tag is on no document, so with a current document it is
    /// marked as linkable.
    /// </summary>
    public async Task<CustomTagProxy> AddTag(string name, bool isTop)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new Exception("Имя тега не задано");

        var x = await LocalDataContext.AddTag(name, isTop);

        var tagProxy = AddToCollection(x);
        UpdateTagsCanSelectForFilter();
        
        if (CurrentDocument != null)
        {
            tagProxy.IsLinkImageVisible = false;
            tagProxy.CanLink = true;
        }
        
        return tagProxy;
    }

    /// <summary>
    /// Returns false with no storage call when the document already has the tag; otherwise it
    /// persists the link, updates the proxy and the current-document flags, and recomputes tag
    /// selectability without re-filtering documents.
    /// </summary>
    public async Task<bool> AddTagToDocument(DocProxy document, CustomTagProxy tag, bool isInBatch = false)
    {
        if (document.Tags?.Contains(tag) == true)
            return false;

        await LocalDataContext.AddTagToDocument(document.Data, tag.Data);
        
        document.AddTag(tag);
        if (document == CurrentDocument)
        {
            tag.IsLinkImageVisible = true;
            tag.CanLink = false;
        }

        SmartRefreshView(false, true);
        return true;
    }

    /// <summary>
    /// Dialog keys are indices into Custom0Tags and are mapped back to the proxy; example: with
    /// tags [A, B, C], choosing B gives index 1.
    /// </summary>
    public async void AddTagToDocument(DocProxy document)
    {
        var tagsDictionary = new Dictionary<int, string>();
        Custom0Tags.ForEach((tag, idx) => tagsDictionary.Add(idx, tag.Data.Name));

        var selectedIdx = -1;
        if (!await GetRelevantModalService().TrySelectAsync(result => selectedIdx = result, 
                new SelectDialogOptions
                {
                    Title = "Выбор тега",
                    Content = $"Выберите тег для добавления к \"{document.Data.Name}\"",
                    OkButtonContent = "Добавить тег",
                    Values = tagsDictionary
                }
            ))
        {
            return;
        }

        var tag = Custom0Tags.ElementAtOrDefault(selectedIdx);
        await AddTagToDocument(document, tag);
    }

    /// <summary>
    /// Deletes the tag from storage, then from every tag list, the filter and every document proxy.
    /// </summary>
    public async Task RemoveTag(CustomTagProxy tag)
    {
        await LocalDataContext.RemoveTag(tag.Data.Id);
        RemoveFromCollection(tag);
        
        foreach (var docProxy in Documents)
            docProxy.RemoveTag(tag);

        SmartRefreshView(false, true);
    }

    /// <summary>
    /// Storage is updated first; the proxy and the current-document link flags change only after
    /// that call returns.
    /// </summary>
    public async Task RemoveTagFromDocument(DocProxy document, CustomTagProxy tag, bool isInBatch = false)
    {
        await LocalDataContext.RemoveTagFromDocument(document.Data.Id, tag.Data.Id);
        document.RemoveTag(tag);
        
        if (document == CurrentDocument)
        {
            tag.IsLinkImageVisible = false;
            tag.CanLink = true;
        }

        SmartRefreshView(false, true);
    }

    /// <summary>
    /// No tags shows a toast, one tag asks for confirmation, and more tags open a selection dialog
    /// whose keys are indices into the document's tags.
    /// </summary>
    public async void RemoveTagFromDocument(DocProxy document)
    {
        var customTags = document.Tags;

        switch (customTags?.Count)
        {
            case null:
            case 0:
                ShowToast("Теги документа отсутствуют"); 
                break;
            
            case 1:
                var tag = customTags[0];
                if (!await GetRelevantModalService().ConfirmAsync(
                        $"Подтвердите удаление тега \"{tag.Data.Name}\" с \"{document.Data.Name}\"", 
                        "Удалить тег"))
                {
                    return;
                }

                await RemoveTagFromDocument(document, tag);
                break;

            default:
                var tagsDictionary = new Dictionary<int, string>();
                customTags.ForEach((tag, idx) => tagsDictionary.Add(idx, tag.Data.Name));

                var selectedIdx = -1;
                if (!await GetRelevantModalService().TrySelectAsync(result => selectedIdx = result, 
                        new SelectDialogOptions
                        {
                            Title = "Выбор тега",
                            Content = $"Выберите тег для удаления с \"{document.Data.Name}\"",
                            OkButtonContent = "Удалить тег",
                            Values = tagsDictionary
                        }
                    ))
                {
                    return;
                }

                await RemoveTagFromDocument(document, customTags.ElementAtOrDefault(selectedIdx));
                break;
        }
    }
    
    /// <summary>
    /// IsLinkImageVisible is read as the current linked state, so this relies on the flags set by
    /// ProceedLinkMode and the add and remove methods.
    /// </summary>
    public async Task CurrentDocumentToggleTag(CustomTagProxy tag)
    {
        if (CurrentDocument == null)
            return;
            
        if(tag.IsLinkImageVisible)
        {
            await RemoveTagFromDocument(CurrentDocument, tag);
        }
        else
        {
            await AddTagToDocument(CurrentDocument, tag);
        }
    }
    
    public async Task CurrentDocumentRemoveTag(CustomTagProxy tag)
    {
        if (CurrentDocument == null)
            return;
            
        await RemoveTagFromDocument(CurrentDocument, tag);
    }

    

    /// <summary>
    /// Sets the link flags from CurrentDocument regardless of tags mode; with no current document
    /// the flags are left untouched.
    /// </summary>
    private void ProceedCurrentDocument()
    {
        if (CurrentDocument == null)
            return;

        foreach (var sub in Custom0Tags)
        {
            sub.IsLinkImageVisible = CurrentDocument?.Tags?.Contains(sub) == true;
            sub.CanLink = !sub.IsLinkImageVisible;
        }
    }

    /// <summary>
    /// Writes the tag ids as a JSON array of GUID strings, the format PasteTagsFromClipboard reads.
    /// </summary>
    public void CopyTagsToClipboard(DocProxy document)
    {
        if (document.Tags == null || document.Tags.Count == 0)
        {
            ShowToast("Теги документа отсутствуют"); 
            return;
        }

        // Serialize guids to JSON
        var guids = document.Tags.Select(t => t.Data.Id);
        Clipboard.SetText(JsonConvert.SerializeObject(guids));
        
        ShowToast("Теги документа скопированы в буфер обмена");
    }

    /// <summary>
    /// Invalid JSON shows an error toast; JSON null becomes an empty list; unknown ids and tags the
    /// document already has are skipped and not counted.
    /// </summary>
    public async void PasteTagsFromClipboard(DocProxy document)
    {
        // Deserialize guids from JSON
        Guid[] guids;
        try
        {
            guids = JsonConvert.DeserializeObject<Guid[]>(Clipboard.GetText()) ?? Array.Empty<Guid>();
        }
        catch (JsonException)
        {
            ShowToastError("Некорректный формат тегов в буфере обмена");
            return;
        }

        var count = 0;
        foreach (var guid in guids)
        {
            var tag = FindCustomTag(guid);
            if (tag != null)
            {
                if (await AddTagToDocument(document, tag, isInBatch: true))
                    count++;
            }
        }

        if (count > 0)
            ShowToast($"Теги ({count}) добавлены к \"{document.Data.Name}\"");
        else
            ShowToast($"Не добавлено ни одного нового тега к \"{document.Data.Name}\"");
    }

    /// <summary>
    /// Notifications are paused during the bulk update and each list is refreshed once at the end.
    /// With no filter every tag is selectable; otherwise a tag is selectable only if some visible
    /// document has it and it is not already the filter type or in FilterTags. Example: visible
    /// documents tagged {A, B} with A filtered make only B selectable.
    /// </summary>
    private void UpdateTagsCanSelectForFilter()
    {
        AutoTags.IsNotifying = false;
        Custom0Tags.IsNotifying = false;
        Custom1Tags.IsNotifying = false;
        Custom2Tags.IsNotifying = false;
        
        if (!HasAnyFilter || DocumentsView == null)
        {
            AutoTags.ForEach(t => t.CanSelectForFilter = true);
            Custom0Tags.ForEach(t => t.CanSelectForFilter = true);
        }
        else
        {
            // Enumerating the collection view yields only the documents that pass the current
            // filter.
            var docs = DocumentsView.Cast<DocProxy>().ToArray();

            var resultTypes = docs.Select(doc => doc.Data.DocType).Distinct().ToArray();
            var resultTags = docs
                .Where(doc => doc.Tags != null)
                .SelectMany(doc => doc.Tags)
                .Distinct().ToArray()!;

            AutoTags.ForEach(tag => tag.CanSelectForFilter =
                resultTypes.Contains(tag.Data.DocumentType) &&
                FilterDocumentType != tag.Data.DocumentType);

            Custom0Tags.ForEach(tag => tag.CanSelectForFilter =
                resultTags.Contains(tag) &&
                !FilterTags.Contains(tag));
        }
        AutoTags.IsNotifying = true;
        Custom0Tags.IsNotifying = true;
        Custom1Tags.IsNotifying = true;
        Custom2Tags.IsNotifying = true;
        // The top and other lists share proxies with Custom0Tags, so refreshing them shows the new
        // flags there too.
        AutoTags.Refresh();
        Custom0Tags.Refresh();
        Custom1Tags.Refresh();
        Custom2Tags.Refresh();
        
        NotifyOfPropertyChange(()=>HasAnyFilter);
    }

    #endregion
}
