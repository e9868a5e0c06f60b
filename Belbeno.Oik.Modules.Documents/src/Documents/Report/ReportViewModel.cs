/*
 * Shows a stored report document in a Telerik report viewer, loaded by document id.
 * CanChangeDocIdAsync fetches the report DTO and checks that its file name stays inside the
 * reports folder before writing the content there. For most specialties it then injects the OIK
 * SQL connection string, and HandleReportContext adds report parameters or writes JSON data files
 * from the caller's ReportContext according to the report specialty. ReportSource is assigned only
 * when every step succeeds, and that makes the viewer container visible. The update command sends
 * the content to an external editor through DocumentHelper and, after confirmation, reloads the
 * same id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppBaseNs;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using AutoMapper;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Newtonsoft.Json;
using Npgsql;
using Telerik.Reporting;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.Report
{
    [RegularDocument(FactoryId = 705, DocumentType = typeof(IReport), FactoryName = "Отчеты", IconKey = "|TabReport")]
    [Export(typeof(IReport))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewType(typeof(ReportView))]
    public sealed class ReportViewModel : Document, IReport
    {
        /// <summary>
        /// Used both to fetch the DTO and to build the DocumentDto sent for editing, so both calls
        /// target the same document type.
        /// </summary>
        private const DocumentType DocType = DocumentType.DocReport;

        private Guid _documentId;
        private string _documentName;
        /// <summary>
        /// Fixed names inside the reports folder, so each new context for the same specialty
        /// overwrites the previous data file.
        /// </summary>
        private const string EventsFilename = "tmpEvents.json";
        private const string AlertsFilename = "tmpAlerts.json";
        private const string StatusesFilename = "tmpStatuses.json";
        private const string AnalogsFilename = "tmpAnalogs.json";
        private const string PlacardsFilename = "tmpPlacards.json";
        private const string FrequencyControlFilename = "tmpFrequencyControl.json";

        /// <summary>
        /// Reports of these specialties keep their UriReportSource unchanged; every other specialty
        /// is passed through ReportConnectionStringManager with the OIK SQL connection string.
        /// </summary>
        private static readonly ReportSpecialty[] SpecialtiesWithoutSqlConnectionString = {
            ReportSpecialty.Scheme,
            ReportSpecialty.SingleDocumentElectric,
            ReportSpecialty.SingleDocumentObjectives,
            ReportSpecialty.SingleDocumentCommon
        };

        private readonly IInfrastructure _infr;
        private IReportView _view;
        private readonly SideScreenItem _catalogScreen;

        private bool _isBusy;
        private string _loadErrorMessage;
        private ReportSource _reportSource;
        private bool _isToolbarVisible = true;
        /// <summary>
        /// Set by the specialty handlers during loading: the context-bound ones set it to false,
        /// while Scheme, HannoverMessages and the default case set it to true.
        /// </summary>
        private bool _isSerializable = true;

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

        public bool IsContainerVisible => ReportSource != null;

        /// <summary>
        /// Raises IsContainerVisible before ReportSource, because visibility is derived from
        /// whether a source is present.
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

        /// <summary>
        /// The parameter passed by RelayCommand is ignored; each execution starts UpdateContent.
        /// </summary>
        private ICommand UpdateContentCommand { get; }

        [ImportingConstructor]
        public ReportViewModel(IInfrastructure infr)
        {
            _infr = infr;

            SideScreen = new SideScreen { Parent = this };
            // The catalog panel is added once here and kept, so ToggleCatalog can show or hide
            // that same item.
            _catalogScreen = SideScreen.AddItem(VarKeys.DocumentsSideCatalog);

            DisplayName = "Отчет";

            UpdateContentCommand = new RelayCommand(_ => { UpdateContent(); });
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // The toolbar is hidden whenever the document is shown as an overview and is
            // recomputed on each activation.
            IsToolbarVisible = !IsOverview;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Stays null if the loaded view is not a ReportView; GetView then returns null as
            // well.
            _view = view as ReportView;
        }

        public override object GetView(object context = null)
        {
            return _view;
        }

        protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            // State is reset first so that a failed load never leaves the previous report visible:
            // a null ReportSource hides the container.
            IsBusy = true;
            LoadErrorMessage = null;
            ReportSource = null;

            // Only Guid keys identify report documents; any other key type is rejected before
            // anything is fetched.
            if (newId == null || newId.Type != VarKeyType.Guid)
            {
                IsBusy = false;
                LoadErrorMessage = "Ошибка: некорректный идентификатор документа";
                return false;
            }

            DocumentId = newId.GuidValue;

            DocumentReportDto dto;

            try
            {
                // A fetch failure is shown through LoadErrorMessage instead of being rethrown, and
                // the method reports false.
                dto = await DocumentHelper.Create(DocType).GetDto<DocumentReportDto>(DocumentId);
            }
            catch (Exception e)
            {
                IsBusy = false;
                LoadErrorMessage = e.Message;
                return false;
            }

            var reportsPath = _infr.EnsureReportsPath();
            // Path.Combine returns OriginalFilename unchanged when that name is rooted, so the
            // containment check below is what keeps the file inside the reports folder.
            var filename = Path.Combine(reportsPath, dto.OriginalFilename);

            if (!IsInsideFolder(reportsPath, filename))
            {
                IsBusy = false;
                LoadErrorMessage = "Ошибка: некорректное имя файла отчета";
                return false;
            }

            // Any file with the same name in the reports folder is overwritten; the viewer later
            // reads the report from this path.
            File.WriteAllBytes(filename, dto.Content);

            // Falls back to the file name without extension, e.g. "Daily.trdp" gives "Daily".
            DocumentName = dto.Name ?? Path.GetFileNameWithoutExtension(filename);

            DisplayName = DocumentName;

            var reportSource = new UriReportSource
            {
                Uri = filename
            };

            var excludesSqlConnectionString = SpecialtiesWithoutSqlConnectionString.Contains(dto.Specialty);

            if (!excludesSqlConnectionString)
            {
                var sqlConnectionString = _infr.GetOikSqlConnectionString();
                reportSource = new ReportConnectionStringManager(sqlConnectionString).UpdateReportSource(reportSource);
            }

            // On failure the handlers have already set LoadErrorMessage (except the Hannover case,
            // which cannot fail), and the tab title switches to an error caption.
            if (!HandleReportContext(dto.Specialty, documentContext as ReportContext, reportSource.Parameters))
            {
                DisplayName = "Ошибка отчета";
                IsBusy = false;
                return false;
            }

            // Assigned only after the handlers have added parameters and written data files, so
            // the viewer never receives a half-prepared source.
            ReportSource = reportSource;

            IsBusy = false;
            return true;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // An empty folder falls back to the current directory; the root gets a trailing
            // separator so "C:\Reports2\x" cannot match "C:\Reports".
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!Path.EndsInDirectorySeparator(root))
                root += Path.DirectorySeparatorChar;

            var fullPath = Path.GetFullPath(path);
            // GetFullPath resolves ".." first, so for root "C:\Reports\" the path
            // "C:\Reports\..\x.trdp" becomes "C:\x.trdp" and fails; a path equal to the root
            // itself fails the length test. The comparison ignores case.
            return fullPath.Length > root.Length &&
                   fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        protected override ActionExecuteType ThreadForDispose => ActionExecuteType.BeginInvoke;

        /// <summary>
        /// _view is set only in OnViewLoaded, so it is null when the view was never loaded.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            _view?.ReleaseManagedResources();

            System.GC.Collect();

            base.ReleaseManagedResources();
        }

        private bool HandleReportContext(ReportSpecialty specialty, ReportContext context, ParameterCollection parameters)
        {
            // Applied before the specialty switch, so a context tab name replaces the document
            // name as the title even for specialties that ignore the rest of the context.
            if (!string.IsNullOrWhiteSpace(context?.TabName))
                DisplayName = context.TabName;

            // The title parameter is added only for non-blank names and is passed through
            // TruncateIfLongerThan with 1024.
            if (!string.IsNullOrWhiteSpace(context?.ReportName))
                parameters.Add("Title", context.ReportName.TruncateIfLongerThan(1024));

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
                case ReportSpecialty.SwitchForm:
                    return HandleReportContextFromSwitchForm(context, parameters);
                case ReportSpecialty.FrequencyControl:
                    return HandleReportContextFromFrequencyControl(context);
                case ReportSpecialty.Scheme:
                    return HandleReportContextHasSingleParameter(context, parameters);
                case ReportSpecialty.Generic:
                    return HandleReportContextHasMultipleParameters(context, parameters);
                case ReportSpecialty.HannoverMessages:
                    return HandleReportContextHasUserActionsCategories(parameters);
                // Specialties not listed need no context and always succeed.
                default:
                    _isSerializable = true;
                    return true;
            }
        }

        private bool HandleReportContextFromEvents(ReportContext context)
        {
            _isSerializable = false;

            // A context is accepted if either list has items; a null context or two empty lists
            // fail.
            if (context == null || (context.Events.Count == 0 && context.UnionEvents.Count == 0))
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из архива или монитора событий";
                return false;
            }

            // Plain events take precedence: when both lists have items, only Events are written
            // and UnionEvents are ignored.
            if (context.Events.Count > 0)
            {
                File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), EventsFilename),
                    JsonConvert.SerializeObject(context.Events));
                return true;
            }

            if (context.UnionEvents.Count > 0)
            {
                // Union events are mapped with AutoMapper to TmUnionEventDto before serialisation.
                File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), EventsFilename),
                    JsonConvert.SerializeObject(_infr.Mapper.Map<List<TmUnionEventDto>>(context.UnionEvents)));
                return true;
            }

            return false;
        }

        private bool HandleReportContextFromAlerts(ReportContext context)
        {
            _isSerializable = false;

            if (context == null || context.Alerts.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из монитора тревог";
                return false;
            }

            // Alerts are serialised as they are, without mapping, unlike statuses, analogs and
            // placards below.
            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), AlertsFilename),
                JsonConvert.SerializeObject(context.Alerts));

            return true;
        }

        private bool HandleReportContextFromStatuses(ReportContext context)
        {
            _isSerializable = false;

            if (context == null || context.Statuses.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из списка сигналов";
                return false;
            }

            // Statuses are mapped to ReportTmStatusDto before being written, so the JSON holds the
            // DTO shape and not the context objects.
            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), StatusesFilename),
                JsonConvert.SerializeObject(_infr.Mapper.Map<List<ReportTmStatusDto>>(context.Statuses)));

            return true;
        }

        private bool HandleReportContextFromAnalogs(ReportContext context)
        {
            _isSerializable = false;

            if (context == null || context.Analogs.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из списка измерений";
                return false;
            }

            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), AnalogsFilename),
                JsonConvert.SerializeObject(_infr.Mapper.Map<List<ReportTmAnalogDto>>(context.Analogs)));

            return true;
        }

        private bool HandleReportContextFromPlacards(ReportContext context)
        {
            _isSerializable = false;

            if (context == null || context.Placards.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из списка плакатов и значков";
                return false;
            }

            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), PlacardsFilename),
                JsonConvert.SerializeObject(_infr.Mapper.Map<List<ReportPlacardDto>>(context.Placards)));

            return true;
        }

        private bool HandleReportContextFromFrequencyControl(ReportContext context)
        {
            _isSerializable = false;

            // Needs only a non-null ControlResult; it is serialised whole into the frequency
            // control data file.
            if (context?.ControlResult == null)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из вкладки ОПРЧ";
                return false;
            }

            File.WriteAllText(Path.Combine(_infr.EnsureReportsPath(), FrequencyControlFilename),
                JsonConvert.SerializeObject(context.ControlResult));

            return true;
        }

        private bool HandleReportContextFromSwitchForm(ReportContext context, ParameterCollection parameters)
        {
            // An empty Guid counts as missing, so the report needs a real switch form id.
            if (context == null || context.Id == Guid.Empty)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из бланка переключений";
                return false;
            }

            // Passed as the Guid's default string form under the report parameter name switch_id.
            parameters.Add("switch_id", context.Id.ToString());
            return true;
        }

        private bool HandleReportContextHasSingleParameter(ReportContext context, ParameterCollection parameters)
        {
            _isSerializable = true;

            // Only the first address is used; a null context or an empty list still succeeds, with
            // no Addr parameter.
            var tmAddr = context?.TmAddrList.FirstOrDefault();

            if (tmAddr != null)
                parameters.Add("Addr", tmAddr.ToTmaStr());

            return true;
        }

        private bool HandleReportContextHasMultipleParameters(ReportContext context, ParameterCollection parameters)
        {
            _isSerializable = false;

            // Unlike the single-parameter case, at least one address is required here.
            if (context == null || context.TmAddrList.Count == 0)
            {
                LoadErrorMessage = "Ошибка: данный отчет открывается только из списка параметров";
                return false;
            }

            // Parameter names are built from idx + 1, so an index of 0 gives Addr1; three
            // addresses give Addr1, Addr2 and Addr3.
            context.TmAddrList.ForEach((tmAddr, idx) => parameters.Add($"Addr{idx + 1}", tmAddr.ToTmaStr()));

            return true;
        }

        private bool HandleReportContextHasUserActionsCategories(ParameterCollection parameters)
        {
            _isSerializable = true;

            // Joins the description of every TmUserActionCategory value with ";", in enum
            // declaration order, e.g. "A;B;C" for three values.
            parameters.Add("User_action_categories",
                string.Join(";", Enum.GetValues(typeof(TmUserActionCategory)).Cast<TmUserActionCategory>()
                    .Select(category => category.GetDescription())));

            return true;
        }

        private async void UpdateContent()
        {
            // Only id, name and type are sent; the content to edit is left to
            // DocumentHelper.UpdateContent.
            var dto = new DocumentDto
            {
                Id = DocumentId,
                Name = DocumentName,
                DocType = DocType
            };

            try
            {
                ShowToast("Открывается редактор, вы можете продолжать работу с документом");

                // A false result means the edited file was not changed, which is reported with a
                // toast.
                if (await DocumentHelper.Create(DocType).UpdateContent(dto, true))
                {
                    // The confirmation is skipped once disposal has started, so no dialog appears
                    // for a closing document.
                    if (!InDisposing && await GetRelevantModalService().ConfirmAsync(new ConfirmDialogOptions
                        {
                            Content = "Изменения записаны в базу, обновить содержимое сейчас?",
                            OkButtonContent = "Обновить сейчас",
                            CancelButtonContent = "Обновлю самостоятельно позже"
                        }))
                    {
                        await ReloadDocument();
                    }
                }
                else
                    ShowToast("Файл не изменен");
            }
            catch (Exception e)
            {
                // Any failure from the editor, the dialog or the reload ends up as an error toast,
                // because this async void method has no caller to receive it.
                ShowToastError(e.Message);
            }
        }

        private async Task ReloadDocument()
        {
            // Reloads by passing the current DocumentId back into the document id change flow.
            await TryChangeDocIdAsync(new VarKey(DocumentId));
        }

        public void ToggleCatalog()
        {
            SideScreen.TogglePanel(_catalogScreen);
        }

        public override void ApplyNormalDialogSize()
        {
            SetDefaultOverviewSize();
        }

        protected override ICustomTools CreateToolsForExportToWorkspaceBar()
        {
            return new ReportTools(this);
        }

        public override IList<ItemBase> CollectToolMenu()
        {
            // Returns a new empty list on each call, so this document adds no tool menu items.
            return new List<ItemBase>();
        }
    }
}
