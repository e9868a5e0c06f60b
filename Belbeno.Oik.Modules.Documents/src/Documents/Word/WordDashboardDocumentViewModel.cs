/*
 * Hosts one stored Word document in a tab: it loads the document's DOCX content from the data
 * layer into a view, shows it read-only or for editing, and can export it to PDF, print it, or
 * save edits back. Loading runs through CanChangeDocIdAsync, which clears the busy, error and
 * visibility flags, fetches the DTO, waits for the view and imports the content on the UI thread.
 * The view reference captured in OnViewLoaded is shared by import, export, print and save, so
 * those steps rely on the view having loaded. Switching between viewing and editing reopens the
 * same document in the current tab with a context carrying IsEditMode. Editing in the external
 * editor or saving from the view uploads content and then offers to reload it.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.Word
{
    /// <summary>
    /// Exported to MEF with a NonShared creation policy, so each import creates a separate view
    /// model and every tab has its own state.
    /// </summary>
    [RegularDocument(FactoryId = FactoryIds.WordDashboard,
        DocumentType = typeof(IWordDashboardDocument),
        FactoryName = "Сводные панели Word",
        IconKey = "|TabWordDashboard")]
    [Export(typeof(IWordDashboardDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class WordDashboardDocumentViewModel : Document, IWordDashboardDocument
    {
        /// <summary>
        /// This one document type is passed to every DocumentHelper.Create call and written into
        /// every DocumentDto built here.
        /// </summary>
        private const DocumentType DocType = DocumentType.WordDashboard;

        #region Document identity fields

        /// <summary>
        /// Set from the incoming key before the DTO is fetched, so after a failed fetch it still
        /// holds the new id.
        /// </summary>
        private Guid _documentId;
        private string _documentName;

        #endregion

        #region Infrastructure / view refs

        private readonly IInfrastructure _infr;
        private readonly IShell _shell;

        /// <summary>
        /// Stays null until OnViewLoaded runs, or if the loaded view is not a
        /// WordDashboardDocumentView.
        /// </summary>
        private IWordDashboardView _view;

        #endregion

        #region Side panel

        /// <summary>
        /// Catalog entry registered once in the constructor; ToggleCatalog opens or closes this
        /// item's panel.
        /// </summary>
        private readonly SideScreenItem _catalogScreen;

        #endregion

        #region State fields

        private bool _isBusy;
        private string _loadErrorMessage;
        private bool _isEditMode;
        private bool _isContainerVisible;

        #endregion

        #region Polling

        public override PollingStartApproach PollingStartApproach
            => PollingStartApproach.ByTicks;

        #endregion

        #region Serialization context type

        public override Type SerializableContextType
            => typeof(WordDashboardContext);

        #endregion

        #region IWordDashboardDocument members

        public Guid DocumentId
        {
            get => _documentId;
            private set
            {
                // Equal values return early, so bindings are notified only on a real change; every
                // state setter below follows the same pattern.
                if (_documentId == value)
                    return;
                _documentId = value;
                OnPropertyChanged(nameof(DocumentId));
            }
        }

        public string DocumentName
        {
            get => _documentName;
            private set
            {
                if (string.Equals(_documentName, value, StringComparison.Ordinal))
                    return;
                _documentName = value;
                OnPropertyChanged(nameof(DocumentName));
            }
        }

        public SideScreen SideScreen { get; }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                // IsInit is derived from IsBusy and has no field of its own, so its change has to
                // be raised here as well.
                OnPropertyChanged(nameof(IsInit));
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string LoadErrorMessage
        {
            get => _loadErrorMessage;
            private set
            {
                if (string.Equals(_loadErrorMessage, value, StringComparison.Ordinal))
                    return;
                _loadErrorMessage = value;
                OnPropertyChanged(nameof(LoadErrorMessage));
            }
        }

        public bool IsContainerVisible
        {
            get => _isContainerVisible;
            // False while a load is in progress or has failed, and true only after the content has
            // been imported into the view.
            private set
            {
                if (_isContainerVisible == value)
                    return;
                _isContainerVisible = value;
                OnPropertyChanged(nameof(IsContainerVisible));
            }
        }

        public bool IsInit => !IsBusy;

        public bool IsPrintAvailable => _infr.IsPrintAvailable;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public WordDashboardDocumentViewModel(IInfrastructure infr, IShell shell)
        {
            _infr = infr;
            _shell = shell;

            SideScreen = new SideScreen { Parent = this };
            // The returned item is kept so that ToggleCatalog can address the same panel entry
            // later.
            _catalogScreen = SideScreen.AddItem(VarKeys.DocumentsSideCatalog);

            DisplayName = "Документ Word";
            // The command is built once; CollectToolMenu exposes it as the menu item that opens
            // the external editor.
            UpdateContentCommand = new RelayCommand(_ => UpdateContent());
        }

        #endregion

        #region Document-view lifecycle overrides

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // A view of any other type leaves _view null; the theme call below is skipped, but the
            // later export, print and save calls use _view directly.
            _view = view as WordDashboardDocumentView;

            var usID = _infr.DataContext.GetUserSettings();
            _view?.SetTheme(usID.ThemeId);
        }

        /// <summary>
        /// Only IsEditMode is captured; CanChangeDocIdAsync reads the same flag back from a
        /// WordDashboardContext.
        /// </summary>
        protected override object CreateSerializationDocumentContext()
            => new WordDashboardContext { IsEditMode = IsEditMode };

        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            // The flags are reset before validation so that a second load hides the old content
            // and clears any earlier error.
            IsBusy = true;
            IsContainerVisible = false;
            LoadErrorMessage = null;

            // A null key also takes this branch, because the null-conditional comparison yields
            // null, which is not equal to Guid.
            if (newId?.Type != VarKeyType.Guid)
            {
                IsBusy = false;
                LoadErrorMessage = "Ошибка: некорректный идентификатор документа";
                return false;
            }

            DocumentId = newId.GuidValue;

            DocumentWordDashboardDto dto;
            try
            {
                dto = await DocumentHelper
                    .Create(DocType)
                    .GetDto<DocumentWordDashboardDto>(DocumentId);
            }
            catch (Exception ex)
            {
                // On a fetch failure the container stays hidden and the exception text becomes the
                // visible error; false tells the caller the id change was refused.
                IsBusy = false;
                LoadErrorMessage = ex.Message;
                return false;
            }

            var ctx = documentContext as WordDashboardContext;
            // A missing context or one of another type opens the document in view mode.
            IsEditMode = ctx?.IsEditMode ?? false;
            DocumentName = dto.Name;
            DisplayName = DocumentName;

            if (IsEditMode)
                DisplayName += " — редактирование";

            // Importing needs _view, which is only set once the view has loaded, so the import
            // must wait for it.
            await WaitViewLoadedAsync();

            await Caliburn.Micro.Execute.OnUIThreadAsync(async () => _view.ImportDocxContent(dto.Content));

            // IsBusy turns false only after the import finishes, so content-change events raised
            // during the import still see IsInit as false.
            IsBusy = false;
            IsContainerVisible = true;

            return true;
        }

        #endregion

        #region IPrintableWithExportToOurFormat members

        public void ExportToPdf()
        {
            // If the save dialog is cancelled, the method returns without any message.
            if (!_infr.TryGetSaveFileName("pdf", "PDF|*.pdf", DocumentName, out var filename))
                return;

            try
            {
                File.WriteAllBytes(filename, _view.ExportPdfContent());

                ShowToast("Документ сохранен в файл " + filename);
            }
            catch (Exception ex)
            {
                ShowToastError("Ошибка экспорта: " + ex.Message);
            }
        }

        public void Print()
        {
            // IsPrintAvailable comes from the infrastructure, so printing silently does nothing
            // there when it is unavailable.
            if (!IsPrintAvailable)
                return;

            try
            {
                _view.Print(DisplayName);
            }
            catch (Exception ex)
            {
                ShowToastError("Ошибка печати: " + ex.Message);
            }
        }

        #endregion

        #region Side panel commands

        public void ToggleCatalog()
            => SideScreen.TogglePanel(_catalogScreen);

        #endregion

        #region Dialog size / tools override

        public override void ApplyNormalDialogSize()
            => SetDefaultOverviewSize();

        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
            => new WordDashboardTools(this);

        public override IList<ItemBase> CollectToolMenu()
        {
            var l = new List<ItemBase>
            {
                new CommandItem
                {
                    DisplayName = "Редактировать документ в MS Word",
                    Command = UpdateContentCommand,
                    BelbenoGlyph = 'L'
                }
            };

            return l;
        }

        /// <summary>
        /// The null context means that, once this reaches CanChangeDocIdAsync, the document reloads
        /// in view mode.
        /// </summary>
        private void ReloadDocument()
            => TryChangeDocIdAsync(new VarKey(DocumentId), null);

        #endregion

        #region Mode switching commands

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                if (_isEditMode == value)
                    return;
                _isEditMode = value;
                OnPropertyChanged(nameof(IsEditMode));
            }
        }

        private ICommand UpdateContentCommand { get; }

        public async void EnterEditMode()
        {
            try
            {
                // Check editability before navigating — re-open in EditMode
                await DocumentHelper
                    .Create(DocType)
                    .ValidateAndThrow(DocumentId, DocumentValidationAction.WordInspector);

                _shell.OpenDocumentInThisTab(
                    TryGetWorkspaceHolder(),
                    VarKeys.WordDashboard,
                    new VarKey(DocumentId),
                    new WordDashboardContext { IsEditMode = true });
            }
            catch (Exception ex)
            {
                ShowToastError(ex.Message);
            }
        }

        public void ExitEditMode()
        {
            // Leaving edit mode skips validation and reopens the same document with IsEditMode
            // false.
            _shell.OpenDocumentInThisTab(
                TryGetWorkspaceHolder(),
                VarKeys.WordDashboard,
                new VarKey(DocumentId),
                new WordDashboardContext { IsEditMode = false });
        }

        public void HandleContentChanged()
        {
            // Only mark dirty when user edits post-load; skip import burst and view-mode changes
            if (!IsEditMode || !IsInit)
                return;

            // Example: in edit mode, after a load has finished, a user edit sets IsModified; the
            // same event in view mode, or while IsBusy is true, is ignored.
            IsModified = true;
        }

        private async void UpdateContent()
        {
            var dto = new DocumentDto
            {
                Id = DocumentId,
                Name = DocumentName,
                DocType = DocType
            };

            try
            {
                ShowToast("Открывается редактор, вы можете продолжать работу с документом");
                // The true argument is passed through to DocumentHelper.UpdateContent; the result
                // reports whether the edited file changed.
                var fileChanged = await DocumentHelper
                    .Create(DocType)
                    .UpdateContent(dto, true);

                if (fileChanged)
                {
                    var needRefreshNow =
                        !InDisposing
                        && await GetRelevantModalService().ConfirmAsync(new ConfirmDialogOptions
                        {
                            Content = "Изменения записаны в базу, обновить содержимое сейчас?",
                            OkButtonContent = "Обновить сейчас",
                            CancelButtonContent = "Обновлю самостоятельно позже"
                        });

                    if (needRefreshNow)
                        ReloadDocument();
                }
                else
                {
                    ShowToast("Файл не изменен");
                }
            }
            catch (Exception ex)
            {
                ShowToastError(ex.Message);
            }
        }

        public async void SaveChanges()
        {
            // If the user declines, nothing is written and IsModified keeps its value.
            if (!await GetRelevantModalService().ConfirmAsync("Подтвердите сохранение изменений документа", "Сохранить изменения документа"))
                return;

            var dto = new DocumentDto
            {
                Id = DocumentId,
                Name = DocumentName,
                DocType = DocType
            };

            // The view's DOCX bytes are written to this generated temporary path and then uploaded
            // together with the document's original file name.
            var tempFilename = DocumentHelper.GenerateRandomFilenameForType(DocType);
            var helper = DocumentHelper.Create(DocType);

            try
            {
                var originalFilename = await helper.GetOriginalFilename(dto);

                File.WriteAllBytes(tempFilename, _view.ExportDocxContent());

                // IsModified is cleared only when the upload reports success; a false result
                // leaves the document marked dirty and shows no message.
                if (await helper.UploadContentFromFile(dto, tempFilename, originalFilename, true))
                {
                    ShowToast("Изменения записаны в базу");
                    IsModified = false;
                }
            }
            catch (Exception ex)
            {
                ShowToastError("Внимание, ошибка при сохранении изменений: " + ex.Message);
            }
        }

        #endregion
    }

    #region Custom tools

    /// <summary>
    /// Connects the view model to its workspace-bar tool view; CreateToolsForExportToWorkspaceBar
    /// creates an instance with this document as the owner.
    /// </summary>
    internal sealed class WordDashboardTools
        : CustomTools<WordDashboardDocumentViewModel, WordDashboardToolsView>
    {
        internal WordDashboardTools(WordDashboardDocumentViewModel owner)
            : base(owner)
        {
        }
    }

    #endregion
}
