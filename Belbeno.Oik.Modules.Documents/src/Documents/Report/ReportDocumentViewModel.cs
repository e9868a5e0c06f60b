/*
 * Shows a stored Telerik report as a document tab. When the document id changes,
 * CanChangeDocIdAsync loads the report DTO by Guid and writes its bytes into the reports folder.
 * It then builds a URI report source and, unless the specialty is excluded, injects the SQL
 * connection string. HandleReportContext then picks a handler by specialty: some handlers write
 * the caller's data as JSON files beside the report, and others add report parameters. The
 * handlers also set _isSerializable, which IsSerializable returns. UpdateContent opens the stored
 * report for editing and, if it changed, can reload it through TryChangeDocIdAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Telerik.Reporting;
using IReportDocument = Belbeno.Oik.Modules.Documents.Interfaces.IReportDocument;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.Report
{
    /// <summary>
    /// Представляет документ - "Отчет"
    /// </summary>
    [Export(typeof(IReportDocument))]
    [RegularDocument(
        FactoryId = FactoryIds.Report,
        DocumentType = typeof(IReportDocument),
        FactoryName = "Отчеты",
        IconKey = "|TabReport")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ReportDocumentViewModel : Document, IReportDocument
    {
        /// <summary>
        /// One document type is used both for loading the DTO and for the edit DTO, so both paths
        /// go through the same DocumentHelper.
        /// </summary>
        private const DocumentType DocType = DocumentType.Report;

        /// <summary>
        /// Set from the incoming key before the DTO is fetched, and reused later by UpdateContent
        /// and ReloadDocument.
        /// </summary>
        private Guid _documentId;

        /// <summary>
        /// The handlers that need context data set this to false. Those handlers fail when the
        /// context is null, so such a tab could not be reopened from its id alone.
        /// </summary>
        public override bool IsSerializable => _isSerializable;

        public Guid DocumentId
        {
            get => _documentId;
            private set
            {
                if (_documentId == value)
                    return;
                _documentId = value;
                OnPropertyChanged(nameof(DocumentId));
            }
        }

        private string _documentName;

        /// <summary>
        /// Compared ordinally, so a change in letter case alone still raises PropertyChanged.
        /// </summary>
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

        /// <summary>
        /// Each data-fed specialty writes to one fixed name in the reports folder, so every open of
        /// that kind overwrites the previous file.
        /// </summary>
        private const string EventsFilename = "tmpEvents.json";
        private const string AlertsFilename = "tmpAlerts.json";
        private const string StatusesFilename = "tmpStatuses.json";
        private const string AnalogsFilename = "tmpAnalogs.json";
        private const string PlacardsFilename = "tmpPlacards.json";
        private const string FrequencyControlFilename = "tmpFrequencyControl.json";
        private const string OperJournalRecordsFilename = "tmpOperJournalRecords.json";

        /// <summary>
        /// For these specialties the URI source is used as it is. Every other specialty goes
        /// through ReportConnectionStringManager.
        /// </summary>
        private static readonly ReportSpecialty[] SpecialtiesWithoutSqlConnectionString =
        {
            ReportSpecialty.Switch,
            ReportSpecialty.TuStatistic,
            ReportSpecialty.TuActions,
            ReportSpecialty.UserActions
        };
        
        /// <summary>
        /// Supplies the reports folder path and the SQL connection string used during loading.
        /// </summary>
        private readonly IInfrastructure _infr;

        /// <summary>
        /// Assigned in OnViewLoaded and returned by GetView. It is null until a view loads, or when
        /// the view is not a ReportDocumentView.
        /// </summary>
        private IReportView _view;

        /// <summary>
        /// Created in the constructor. ToggleCatalog opens or closes this panel.
        /// </summary>
        private readonly SideScreenItem _catalogScreen;

        public SideScreen SideScreen { get; }

        private bool _isBusy;

        /// <summary>
        /// Set to true when a load starts, and set back to false on each return of
        /// CanChangeDocIdAsync.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        private string _loadErrorMessage;
        
        /// <summary>
        /// Cleared when a load starts and filled with a message when the load fails.
        /// </summary>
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

        /// <summary>
        /// Derived from ReportSource, so the ReportSource setter raises change notices for both
        /// properties.
        /// </summary>
        public bool IsContainerVisible => ReportSource != null;

        private ReportSource _reportSource;

        /// <summary>
        /// Set to null when a load starts and assigned only after a load succeeds, so the container
        /// stays hidden while loading and after a failure.
        /// </summary>
        public ReportSource ReportSource
        {
            get => _reportSource;
            private set
            {
                if (Equals(_reportSource, value))
                    return;
                _reportSource = value;
                OnPropertyChanged(nameof(IsContainerVisible));
                OnPropertyChanged(nameof(ReportSource));
            }
        }

        /// <summary>
        /// Visible by default. OnActivate hides it in overview mode.
        /// </summary>
        private bool _isToolbarVisible = true;

        public bool IsToolbarVisible
        {
            get => _isToolbarVisible;
            private set
            {
                if (_isToolbarVisible == value)
                    return;
                _isToolbarVisible = value;
                OnPropertyChanged(nameof(IsToolbarVisible));
            }
        }

        private bool _isSerializable = true;

        /// <summary>
        /// Bound to the single tool menu item built in CollectToolMenu.
        /// </summary>
        private ICommand UpdateContentCommand { get; }

        /// <summary>
        /// Under the NonShared policy, MEF builds a new instance for each import. The side screen
        /// gets its catalog item here, and the tab caption stays generic until a report loads.
        /// </summary>
        [ImportingConstructor]
        public ReportDocumentViewModel(IInfrastructure infr)
        {
            _infr = infr;
            SideScreen = new SideScreen { Parent = this };
            _catalogScreen = SideScreen.AddItem(VarKeys.DocumentsSideCatalog);
            DisplayName = "Отчет";
            UpdateContentCommand = new RelayCommand(_ => UpdateContent());
        }

        /// <summary>
        /// Recomputed on every activation, so a tab moved into or out of overview mode picks up the
        /// right toolbar state.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            IsToolbarVisible = !IsOverview;
        }
        
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // The as cast yields null for any other view type, and GetView then returns null.
            _view = view as ReportDocumentView;
        }

        public override object GetView(object context = null) => _view;

        /// <summary>
        /// Prepares the report for the new key and returns true only after ReportSource is set.
        /// Each failure returns false, leaving ReportSource null.
        /// </summary>
        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            IsBusy = true;
            LoadErrorMessage = null;
            // Clearing the previous result first keeps a failed reload from leaving the old report
            // on screen.
            ReportSource = null;
            
            // The null-conditional makes a null key compare unequal to Guid, so a null key is also
            // rejected.
            if (newId?.Type != VarKeyType.Guid)
            {
                IsBusy = false;
                LoadErrorMessage = "Ошибка: некорректный идентификатор документа";
                return false;
            }

            DocumentId = newId.GuidValue;

            DocumentReportDto reportDto;
            try
            {
                // Any fetch failure, whatever its type, becomes LoadErrorMessage and a false
                // result.
                reportDto = await DocumentHelper.Create(DocType).GetDto<DocumentReportDto>(DocumentId);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                LoadErrorMessage = ex.Message;
                return false;
            }

            // The report is stored under its OriginalFilename in the reports folder, and
            // File.WriteAllBytes overwrites any file that has the same name.
            var fileFullPath = Path.Combine(_infr.EnsureReportsPath(), reportDto.OriginalFilename);
            File.WriteAllBytes(fileFullPath, reportDto.Content);

            // When Name is null the file name is used; for example, a file Sales.trdx gives the
            // name Sales.
            DocumentName = reportDto.Name ?? Path.GetFileNameWithoutExtension(fileFullPath);
            DisplayName = DocumentName;

            // The report source points at the local file just written.
            ReportSource reportSource = new UriReportSource { Uri = fileFullPath };
            if (!SpecialtiesWithoutSqlConnectionString.Contains(reportDto.Specialty))
                reportSource = new ReportConnectionStringManager(_infr.GetOikSqlConnectionString()).UpdateReportSource(reportSource);

            // The handler may add parameters to this source and write data files. On failure the
            // tab caption becomes an error title, even if a TabName had already replaced it.
            if (!HandleReportContext(reportDto.Specialty, documentContext as ReportContext, reportSource.Parameters))
            {
                DisplayName = "Ошибка отчета";
                IsBusy = false;
                return false;
            }

            // Assigned last, so the view only ever receives a fully prepared source.
            ReportSource = reportSource;
            IsBusy = false;
            return true;
        }

        /// <summary>
        /// Disposal runs on the view thread, because ReleaseManagedResources touches the view.
        /// </summary>
        protected override ActionExecuteType ThreadForDispose => ActionExecuteType.View;
        
        /// <summary>
        /// The view's resources are released, then a full garbage collection is forced, and only
        /// then does the base class release its own.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            _view?.ReleaseManagedResources();
            GC.Collect();
            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Обработка контекста <paramref name="context"/> для отчета с id = <paramref name="specialty"/> 
        /// </summary>
        /// <param name="specialty">Id отчета</param>
        /// <param name="context">Контекст для обработки</param>
        /// <param name="parameters">Параметры отчета</param>
        /// <returns>true, если контекст добавлен в параметры, false в случае ошибки</returns>
        private bool HandleReportContext(ReportSpecialty specialty, ReportContext context, ParameterCollection parameters)
        {
            // A non-blank TabName replaces the caption set from DocumentName. The Title parameter
            // is cut to at most 1024 characters.
            if (!string.IsNullOrWhiteSpace(context?.TabName))
                DisplayName = context.TabName;

            // Добавляем параметр с названием отчета, если было задано значение для параметра ReportName 
            if (!string.IsNullOrWhiteSpace(context?.ReportName))
                parameters.Add("Title", context.ReportName.TruncateIfLongerThan(1024));

            // Each case returns its handler's result. Any unlisted specialty takes the default
            // case: it needs no context, succeeds, and stays serializable.
            switch (specialty)
            {
                case ReportSpecialty.Events:
                    return HandleReportContextFromEvents(context);
                
                case ReportSpecialty.Alerts:
                    return HandleReportContextFromAlerts(context);
                
                case ReportSpecialty.Statuses:
                    return HandleReportContextFromStatuses(context);
                
                case ReportSpecialty.Analogs:
                    return HandleReportContextFromAnalogs(context);
                
                case ReportSpecialty.Placards:
                    return HandleReportContextFromPlacards(context);
                
                case ReportSpecialty.Switch :
                    return HandleReportContextFromSwitchForm(context, parameters);

                case ReportSpecialty.FrequencyControl:
                    return HandleReportContextFromFrequencyControl(context);
                
                case ReportSpecialty.StatusStatistic:
                    return HandleReportContextHasSingleParameter(context, parameters);
                
                case ReportSpecialty.AnalogDynamic:
                    return HandleReportContextHasMultipleParameters(context, parameters);
                
                case ReportSpecialty.UserActions2:
                    return HandleReportContextHasUserActionsCategories(parameters);
                
                case ReportSpecialty.OperJournal:
                    return HandleReportContextFromOperJournal(context);
                
                default:
                    _isSerializable = true;
                    return true;
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this fails only when the context is null or
        /// both lists are empty. If both lists have items, only Events is written.
        /// </summary>
        private bool HandleReportContextFromEvents(ReportContext context)
        {
            _isSerializable = false;
            if (context == null || context.Events.Count == 0 && context.UnionEvents.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из архива или монитора событий";
                return false;
            }

            if (context.Events.Count > 0)
            {
                File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), EventsFilename), JsonConvert.SerializeObject(context.Events));
                return true;
            }
            
            if (context.UnionEvents.Count > 0)
            {
                // UnionEvents are mapped to DTOs, so both sources end up in the same events file.
                File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), EventsFilename), JsonConvert.SerializeObject(context.UnionEvents.Select(e => e.MapToDto()).ToList()    ));
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Succeeds only with a non-empty Alerts list, which is serialized as it is.
        /// </summary>
        private bool HandleReportContextFromAlerts(ReportContext context)
        {
            _isSerializable = false;
            if (context == null || context.Alerts.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из монитора тревог";
                return false;
            }
            
            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), AlertsFilename), JsonConvert.SerializeObject(context.Alerts));
            return true;
        }

        /// <summary>
        /// Statuses are mapped to report DTOs before they are serialized.
        /// </summary>
        private bool HandleReportContextFromStatuses(ReportContext context)
        {
            _isSerializable = false;
            if (context == null || context.Statuses.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из списка сигналов";
                return false;
            }
            
            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), StatusesFilename), JsonConvert.SerializeObject(context.Statuses.Select(s => s.MapToReportDto()).ToList()));
            return true;
        }
        
        /// <summary>
        /// Analogs are mapped to report DTOs before they are serialized.
        /// </summary>
        private bool HandleReportContextFromAnalogs(ReportContext context)
        {
            _isSerializable = false;
            if (context == null || context.Analogs.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из списка измерений";
                return false;
            }
            
            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), AnalogsFilename), JsonConvert.SerializeObject(context.Analogs.Select(a => a.MapToReportDto()).ToList()));
            return true;
        }

        /// <summary>
        /// Placards are mapped to report DTOs before they are serialized.
        /// </summary>
        private bool HandleReportContextFromPlacards(ReportContext context)
        {
            _isSerializable = false;
            if (context == null || context.Placards.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из списка плакатов и значков";
                return false;
            }

            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), PlacardsFilename), JsonConvert.SerializeObject(context.Placards.Select(p => p.MapToReportDto()).ToList()));
            return true;
        }

        /// <summary>
        /// Needs a non-null ControlResult, which is serialized as one object rather than a list.
        /// </summary>
        private bool HandleReportContextFromFrequencyControl(ReportContext context)
        {
            _isSerializable = false;
            if (context?.ControlResult == null) 
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из вкладки ОПРЧ";
                return false;
            }
            
            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), FrequencyControlFilename), JsonConvert.SerializeObject(context.ControlResult));
            return true;
        }

        /// <summary>
        /// Only the first address is used. When the context is null or has no addresses, no Addr
        /// parameter is added and the load still succeeds.
        /// </summary>
        private bool HandleReportContextHasSingleParameter(ReportContext context, ParameterCollection parameters)
        {
            _isSerializable = true;

            var addr = context?.TmAddrList.FirstOrDefault();
            if (addr != null)
                parameters.Add("Addr", addr.ToTmaStr());
            
            return true;
        }

        /// <summary>
        /// Needs a context with a non-empty Guid id, passed as the switch_id parameter. This
        /// handler leaves _isSerializable unchanged.
        /// </summary>
        private bool HandleReportContextFromSwitchForm(ReportContext context, ParameterCollection parameters)
        {
            if (context == null || context.Id == Guid.Empty)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из бланка переключений";
                return false;
            }
            parameters.Add("switch_id",context.Id.ToString());
            return true;
        }

        /// <summary>
        /// Needs at least one record in OperjRecords, which are serialized as they are.
        /// </summary>
        private bool HandleReportContextFromOperJournal(ReportContext context)
        {
            _isSerializable = false;
            if (context == null || context.OperjRecords.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из оперативных журналов";
                return false;
            }
            
            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), OperJournalRecordsFilename), JsonConvert.SerializeObject(context.OperjRecords));
            return true;
        }

        /// <summary>
        /// Each address becomes a parameter named Addr plus idx + 1. With a zero-based index, three
        /// addresses give Addr1, Addr2 and Addr3.
        /// </summary>
        private bool HandleReportContextHasMultipleParameters(ReportContext context, ParameterCollection parameters)
        {
            _isSerializable = false;
            
            if (context == null || context.TmAddrList.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из списка параметров";
                return false;
            }

            context.TmAddrList.ForEach((tmAddr, idx) => parameters.Add($"Addr{idx + 1}", tmAddr.ToTmaStr()));
            return true;
        }
        
        /// <summary>
        /// Ignores the context. It passes the description of every TmUserActionCategory value,
        /// joined with semicolons and in Enum.GetValues order, which is ascending by underlying
        /// value.
        /// </summary>
        private bool HandleReportContextHasUserActionsCategories(ParameterCollection parameters)
        {
            _isSerializable = true;
            parameters.Add("User_action_categories",
                string.Join(";", Enum.GetValues(typeof(TmUserActionCategory))
                    .Cast<TmUserActionCategory>()
                    .Select(category => category.GetDescription())));
            return true;
        }
        
        /// <summary>
        /// Because this method is async void, all exceptions are caught here and shown as an error
        /// toast. The DTO is built from the current id and name, and UpdateContent reports whether
        /// the stored content changed.
        /// </summary>
        private async void UpdateContent()
        {
            var dto = new DocumentDto { Id = DocumentId, Name = DocumentName, DocType = DocType };
            try
            {
                ShowToast("Открывается редактор, вы можете продолжать работу с документом");

                var isChanged = await DocumentHelper.Create(DocType).UpdateContent(dto, true);
                if (isChanged)
                {
                    // The short-circuit skips the dialog while the tab is being disposed.
                    var msgNeedToUpdateNow = !InDisposing && await GetRelevantModalService().ConfirmAsync(new ConfirmDialogOptions
                    {
                        Content = "Изменения записаны в базу, обновить содержимое сейчас?",
                        OkButtonContent = "Обновить сейчас",
                        CancelButtonContent = "Обновлю самостоятельно позже",
                    });
                    if (msgNeedToUpdateNow)
                        await ReloadDocument();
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

        /// <summary>
        /// Reloads through the normal id change with a null context, so specialties whose handlers
        /// need caller data will fail to load this way.
        /// </summary>
        private async Task ReloadDocument()
        {
            await TryChangeDocIdAsync(new VarKey(DocumentId), null);
        }
        
        /// <summary>
        /// Switches the catalog side panel between shown and hidden.
        /// </summary>
        public void ToggleCatalog()
        {
            SideScreen.TogglePanel(_catalogScreen);
        }

        /// <summary>
        /// A normal dialog size maps to the overview default size.
        /// </summary>
        public override void ApplyNormalDialogSize()
        {
            SetDefaultOverviewSize();
        }

        /// <summary>
        /// The workspace bar gets ReportTools, bound to this view model.
        /// </summary>
        protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new ReportTools(this);

        public override IList<ItemBase> CollectToolMenu() => new List<ItemBase>
        {
            new CommandItem
            {
                DisplayName = "Редактировать отчет",
                Command = UpdateContentCommand, BelbenoGlyph = 'L'
            }
        };
    }
}
