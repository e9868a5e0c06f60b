/*
 * Drives a modal dialog that creates a new journal record or edits a working copy of an existing
 * one, built from a chosen template and its parameters. The caller first calls SetInput. When the
 * view loads, LoadData reads templates and parameters from DbService and selects a template.
 * Selecting a template or typing template text (debounced) rebuilds TemplateParameters and the
 * preview. Each parameter edit is written into Record.ParametersValues. Save validates, composes
 * FinalText, creates or updates the row and writes an audit entry. For an edit it then copies the
 * result back onto the caller's object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Util;
using System.ComponentModel.Composition;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
    /// <summary>
    /// Модель экранной формы записей оперативного журнала. Позволяет просмотреть данные записи, редактировать её или создать новую.
    /// </summary>
    [Export(typeof(IOperjRecordEditor))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OperjRecordEditorViewModel :
        Document,
        IOperjRecordEditor
    {
        private readonly IInfrastructure _infr;
        private readonly DbService _dbService;

        /// <summary>
        /// Working record that every binding reads and writes; for an edit it is the object
        /// returned by record.Clone(), and the caller's object only changes through ApplyToSource
        /// after a successful save.
        /// </summary>
        private OperjRecord _record;
        private List<OperjTemplate> _templates = new();
        private List<OperjParameter> _allParameters = new();
        private OperjTemplate _selectedTemplate;
        /// <summary>
        /// Current template text; parameters, preview and CanSave are all derived from it, and it
        /// is refreshed from the view after typing or from SelectedTemplate.
        /// </summary>
        private string _templateText = string.Empty;
        public BindableCollection<OperjParameter> TemplateParameters { get; } = new();
        /// <summary>
        /// Text from which RebuildTemplateParameters last rebuilt; it starts null, so even an empty
        /// first template text ("" != null) triggers one rebuild.
        /// </summary>
        private string _builtTemplateText;
        private bool _isNewRecord;
        private bool _dialogResult;
        private string _previewText;
        private List<OperjPreviewSegment> _previewSegments = new();
        private IOperjRecordEditorView _view;
        /// <summary>
        /// Token source of the pending debounce delay; it is replaced on every keystroke and
        /// cancelled on release.
        /// </summary>
        private CancellationTokenSource _debounceCts;

        /// <summary>
        /// Incremented at the start of each parameter rebuild; a rebuild that finishes after a
        /// newer one has started sees a different number and discards its result.
        /// </summary>
        private int _templateParametersGeneration;
        /// <summary>
        /// Snapshot of the record as passed to SetInput for an edit, used as the audit "before"
        /// state; it stays null for new records.
        /// </summary>
        private OperjRecordDto _initialRecordDto;
        /// <summary>
        /// Caller's original record for an edit and null for a new one, which turns ApplyToSource
        /// into a no-op.
        /// </summary>
        private OperjRecord _sourceRecord;

        /// <summary>
        /// Both highlight flags are set only by Save and cleared at the start of Save or when a
        /// valid binding is chosen.
        /// </summary>
        private bool _hasEquipmentValidationError;
        private bool _hasSubstationValidationError;

        /// <summary>
        /// Наименование выбранного объекта электроэнергетики
        /// </summary>
        public string EquipmentName => Record.EquipmentName;

        /// <summary>
        /// Отображать кнопку выбора оборудования (есть модель сети и шаблон привязывает оборудование).
        /// </summary>
        public bool IsEquipmentButtonVisible =>
            _infr.DataContext.CimModel != null
            && SelectedTemplate?.BindingKind == OperjBindingKind.Equipment;

        /// <summary>
        /// Null-safe unlike EquipmentName, so it can be evaluated before SetInput has assigned
        /// Record.
        /// </summary>
        public bool HasEquipment => Record?.EquipmentId.HasValue == true;

        /// <summary>
        /// Подсветить выбор оборудования как ошибку валидации.
        /// </summary>
        public bool HasEquipmentValidationError
        {
            get => _hasEquipmentValidationError;
            set
            {
                // Skips the notification when the value is unchanged, so repeated clears in Save
                // raise no events.
                if (_hasEquipmentValidationError == value)
                {
                    return;
                }

                _hasEquipmentValidationError = value;
                OnPropertyChanged(nameof(HasEquipmentValidationError));
            }
        }

        /// <summary>
        /// Отображать список подстанций (шаблон привязан к подстанции).
        /// </summary>
        public bool IsSubstationPickerVisible => SelectedTemplate?.BindingKind == OperjBindingKind.Substation;

        /// <summary>
        /// Наименование выбранной подстанции
        /// </summary>
        public string SubstationName => Record.SubstationName;

        public bool HasSubstationValidationError
        {
            get => _hasSubstationValidationError;
            set
            {
                if (_hasSubstationValidationError == value)
                {
                    return;
                }

                _hasSubstationValidationError = value;
                OnPropertyChanged(nameof(HasSubstationValidationError));
            }
        }

        /// <summary>
        /// Sentinel for "no substation", identified by Guid.Empty; it is placed first in
        /// Substations so the picker can show an empty choice, and the setter maps it back to a
        /// null SubstationId.
        /// </summary>
        private static readonly CimSubstationNode NoneSubstation = new()
        {
            Id = Guid.Empty,
            Name = string.Empty
        };

        /// <summary>
        /// Список подстанций из модели сети
        /// </summary>
        public IReadOnlyList<CimSubstationNode> Substations =>
            new[] { NoneSubstation }
                .Concat(_infr.DataContext.CimModel.Substations.Values.OrderBy(substation => substation.Name))
                .ToList();

        /// <summary>
        /// Выбранная подстанция
        /// </summary>
        public CimSubstationNode SelectedSubstation
        {
            get
            {
                // A record without a substation shows the sentinel rather than null.
                if (!Record.SubstationId.HasValue)
                {
                    return NoneSubstation;
                }

                // Looked up by Id in a freshly built list; yields null when the stored Id is
                // absent from the current model.
                return Substations.FirstOrDefault(substation => substation.Id == Record.SubstationId.Value);
            }

            set
            {
                // Ignores a value equal to the current selection to avoid redundant writes and
                // notifications.
                if (Equals(SelectedSubstation, value))
                {
                    return;
                }

                // Both null and the sentinel clear the binding; for example, picking the
                // Guid.Empty entry sets SubstationId to null and SubstationName to an empty
                // string.
                var selectedSubstation = value is not null && value.Id != Guid.Empty ? value : null;
                Record.SubstationId = selectedSubstation?.Id;
                Record.SubstationName = selectedSubstation?.Name ?? string.Empty;
                // Any explicit choice removes the validation highlight set by Save.
                HasSubstationValidationError = false;
                NotifyOfPropertyChange(() => SubstationName);
                NotifyObjectChanged();
                OnPropertyChanged(nameof(SelectedSubstation));
            }
        }

        /// <summary>
        /// Запуск командой выбора оборудования
        /// </summary>
        public async void SelectEquipment(OperjParameter parameter)
        {
            // A null parameter means the record-level equipment and passes this check, because the
            // property pattern fails on null; only a non-equipment parameter is ignored.
            if (parameter is { IsEquipment: false })
            {
                return;
            }

            if (_infr.DataContext.CimModel == null)
            {
                ShowToastError("Дерево оборудования недоступно");
                return;
            }

            // Filled by the callback only when the modal service reports a selection.
            Guid equipmentId = Guid.Empty;

            // The dialog is preselected with the record's equipment or with the Id stored for this
            // parameter's code; a false result means the user cancelled, and nothing changes.
            if (!await this.GetRelevantModalService().TrySelectCimEquipmentAsync(id => equipmentId = id,
                    new SelectCimEquipmentOptions
                    {
                        Title = parameter == null
                            ? "Оборудование для записи"
                            : $"Параметр \"{parameter.Description}\"",
                        DefaultEquipmentId = parameter == null
                            ? Record.EquipmentId
                            : OperjRecordEquipmentIds.Get(Record, parameter.Code)
                    }))
            {
                return;
            }

            // Shares the binding path with clipboard paste, so both validate the Id against the
            // model the same way.
            ApplyEquipmentBinding(parameter, equipmentId);
        }

        /// <summary>
        /// Вставить наименование оборудования из буфера обмена
        /// </summary>
        public void PasteEquipmentFromClipboard(OperjParameter parameter)
        {
            // Same routing as SelectEquipment: null targets the record, a non-equipment parameter
            // is ignored.
            if (parameter is { IsEquipment: false })
            {
                return;
            }

            // Only clipboard text that parses as a Guid is accepted; anything else shows a toast
            // and leaves the record unchanged.
            if (!Guid.TryParse(Clipboard.GetText(), out var equipmentId))
            {
                ShowToast("Буфер обмена не содержит идентификатор оборудования");
                return;
            }

            ApplyEquipmentBinding(parameter, equipmentId);
        }

        /// <summary>
        /// Очистить оборудование и подстанцию
        /// </summary>
        public void ClearEquipment()
        {
            // Clears equipment and substation together; the validation flags are left as they are
            // until the next Save.
            Record.EquipmentId = null;
            Record.EquipmentName = string.Empty;
            Record.SubstationId = null;
            Record.SubstationName = string.Empty;

            NotifyOfPropertyChange(() => EquipmentName);
            NotifyOfPropertyChange(() => HasEquipment);
            NotifyOfPropertyChange(() => SubstationName);
            NotifyOfPropertyChange(() => SelectedSubstation);
            NotifyObjectChanged();
        }

        /// <summary>
        /// Очистить оборудование параметра шаблона.
        /// </summary>
        public void ClearParameterEquipment(OperjParameter parameter)
        {
            // Unlike SelectEquipment, a null parameter is rejected here too, because "is not {
            // IsEquipment: true }" matches null.
            if (parameter is not { IsEquipment: true })
            {
                return;
            }

            // The empty Value also makes ParameterValueChanged drop the code from ParametersValues
            // and reset its equipment Id.
            parameter.Value = string.Empty;
            OperjRecordEquipmentIds.Set(Record, parameter.Code, null);
            ParameterValueChanged();
        }

        public OperjRecord Record
        {
            get => _record;
            // Every property that reads through Record is re-announced, because replacing the
            // object changes all of them at once.
            set
            {
                if (Equals(_record, value))
                {
                    return;
                }

                _record = value;
                OnPropertyChanged(nameof(EquipmentName));
                OnPropertyChanged(nameof(HasEquipment));
                OnPropertyChanged(nameof(SubstationName));
                OnPropertyChanged(nameof(SelectedSubstation));
                OnPropertyChanged(nameof(OperatorInfo));
                OnPropertyChanged(nameof(EventTime));
                OnPropertyChanged(nameof(HasEventTime));
                OnPropertyChanged(nameof(EventTimeText));
                OnPropertyChanged(nameof(ObjectName));
                OnPropertyChanged(nameof(HasObject));
                OnPropertyChanged(nameof(Record));
            }
        }

        public List<OperjTemplate> Templates
        {
            get => _templates;
            set
            {
                if (Equals(_templates, value))
                {
                    return;
                }

                _templates = value;
                OnPropertyChanged(nameof(Templates));
            }
        }

        public List<OperjParameter> AllParameters
        {
            get => _allParameters;
            set
            {
                if (Equals(_allParameters, value))
                {
                    return;
                }

                _allParameters = value;
                OnPropertyChanged(nameof(AllParameters));
            }
        }

        /// <summary>
        /// Compared by reference, so reselecting the same instance does nothing, while a different
        /// instance with equal data still rebuilds.
        /// </summary>
        public OperjTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (ReferenceEquals(_selectedTemplate, value))
                {
                    return;
                }

                _selectedTemplate = value;
                OnPropertyChanged(nameof(IsEquipmentButtonVisible));
                OnPropertyChanged(nameof(IsSubstationPickerVisible));
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(SelectedTemplate));
                NotifyOfPropertyChange(() => SelectedTemplate);
                NotifyOfPropertyChange(() => IsEquipmentButtonVisible);
                NotifyOfPropertyChange(() => IsSubstationPickerVisible);

                // Record.TemplateId is only written for a non-null template; clearing the
                // selection keeps the previous TemplateId on the record.
                if (_selectedTemplate != null)
                {
                    Record.TemplateId = _selectedTemplate.Id;
                    _templateText = _selectedTemplate.TemplateText;
                    _view?.SetTemplateText(_templateText);
                }
                else
                {
                    _templateText = string.Empty;
                    _view?.SetTemplateText(string.Empty);
                }
                // Runs after _templateText is updated, so the rebuild sees the new template's
                // text.
                RebuildTemplateParameters();

                NotifyOfPropertyChange(() => CanSave);
            }
        }

        private void RebuildTemplateParameters()
        {
            // Skips the rebuild when the text is unchanged; for example, switching between two
            // templates with identical text keeps the existing parameter objects and their entered
            // values.
            if (_builtTemplateText == _templateText)
            {
                return;
            }

            _builtTemplateText = _templateText;
            UpdateTemplateParameters();
        }

        public bool IsNewRecord
        {
            get => _isNewRecord;
            set
            {
                if (_isNewRecord == value)
                {
                    return;
                }

                _isNewRecord = value;
                OnPropertyChanged(nameof(SaveButtonContent));
                OnPropertyChanged(nameof(IsNewRecord));
            }
        }

        /// <summary>
        /// Button caption follows IsNewRecord, which is why its setter raises a change for this
        /// property.
        /// </summary>
        public string SaveButtonContent => IsNewRecord ? "Добавить" : "Сохранить";

        /// <summary>
        /// Результат диалога. True - если пользователь сохранил данные, False - если отменил
        /// </summary>
        public bool DialogResult
        {
            get => _dialogResult;
            private set
            {
                if (_dialogResult == value)
                {
                    return;
                }

                _dialogResult = value;
                OnPropertyChanged(nameof(DialogResult));
            }
        }

        public string PreviewText
        {
            get => _previewText;
            set
            {
                // Ordinal comparison, so only an exact text change raises notifications.
                if (string.Equals(_previewText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _previewText = value;
                OnPropertyChanged(nameof(PreviewText));
                NotifyOfPropertyChange(() => PreviewText);
            }
        }

        /// <summary>
        /// Фрагменты текста записи для отображения в предварительном просмотре
        /// </summary>
        public List<OperjPreviewSegment> PreviewSegments
        {
            get => _previewSegments;
            private set
            {
                // Lists compare by reference here, so each list newly built by UpdatePreviewText
                // always notifies.
                if (Equals(_previewSegments, value))
                {
                    return;
                }

                _previewSegments = value;
                OnPropertyChanged(nameof(PreviewSegments));
            }
        }

        /// <summary>
        /// Оператор - неизменяемое поле, заполняется из текущего пользователя
        /// </summary>
        public string OperatorInfo => Record.Operator ?? "";

        /// <summary>
        /// Время события
        /// </summary>
        public DateTime? EventTime
        {
            get => Record.EventTime;
            set
            {
                // Nullable comparison, so setting null over null, or the same time again, is
                // ignored.
                if (Equals(EventTime, value))
                {
                    return;
                }

                Record.EventTime = value;
                NotifyOfPropertyChange(() => EventTime);
                NotifyOfPropertyChange(() => EventTimeText);
                NotifyOfPropertyChange(() => HasEventTime);
                OnPropertyChanged(nameof(EventTime));
            }
        }

        public bool HasEventTime => Record.EventTime.HasValue;
        /// <summary>
        /// Day.month.year hours:minutes in 24-hour form, or null when no event time is set.
        /// </summary>
        public string EventTimeText => Record.EventTime?.ToString("dd.MM.yyyy HH:mm");

        /// <summary>
        /// Equipment name takes priority; the substation name is shown only when the equipment name
        /// is null or empty.
        /// </summary>
        public string ObjectName => string.IsNullOrEmpty(Record.EquipmentName) ? Record.SubstationName : Record.EquipmentName;

        public bool HasObject => !string.IsNullOrEmpty(ObjectName);

        /// <summary>
        /// Called wherever equipment or substation names change, since ObjectName and HasObject are
        /// derived from both.
        /// </summary>
        private void NotifyObjectChanged()
        {
            NotifyOfPropertyChange(() => ObjectName);
            NotifyOfPropertyChange(() => HasObject);
        }

        /// <summary>
        /// Depends only on a selected template with non-empty text; required parameters are checked
        /// separately in Save.
        /// </summary>
        public bool CanSave => SelectedTemplate != null && !string.IsNullOrEmpty(_templateText);

        [ImportingConstructor]
        public OperjRecordEditorViewModel(IInfrastructure infr, DbService dbService)
        {
            _infr = infr;
            _dbService = dbService;
        }

        /// <summary>
        /// Must run before the view loads, because LoadData and the bindings read Record. A new
        /// record gets a fresh Id, Draft status, the current user and an empty ParametersValues
        /// dictionary, which the parameter rebuild reads without a null check; templateId
        /// preselects a template. It returns the instance for chaining.
        /// </summary>
        public IOperjRecordEditor SetInput(OperjRecord record, Guid? templateId = null)
        {
            if (record == null)
            {
                IsNewRecord = true;
                Record = new OperjRecord
                {
                    Id = Guid.NewGuid(),
                    CreatedTime = DateTime.Now,
                    Operator = _infr.UserService.GetName(),
                    Status = OperjRecordStatus.Draft,
                    ParametersValues = new Dictionary<string, object>(),
                    TemplateId = templateId
                };
                DisplayName = "Добавление записи";
            }
            else
            {
                IsNewRecord = false;
                _sourceRecord = record;
                Record = record.Clone();
                _initialRecordDto = record.MapToDto();
                DisplayName = "Редактировать запись";
            }

            return this;
        }

        /// <summary>
        /// Событие, возникающее при запросе на фокусировку параметра
        /// </summary>
        public event Action<OperjParameter> FocusParameterRequested;

        /// <summary>
        /// _view is stored before LoadData so that the template selected during loading can push
        /// its text into the view.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            _view = view as IOperjRecordEditorView;
            _view?.OnModelLoaded(this);
            _view?.SetTheme(_infr.DataContext.GetUserSettings().ThemeId);

            LoadData();
        }

        /// <summary>
        /// async void, so only the awaited section inside try is guarded; a failure there is shown
        /// as a toast. Names are filled from the model first, so the object labels are correct
        /// before the templates arrive.
        /// </summary>
        private async void LoadData()
        {
            OperjCimObjects.FillNames(Record, _infr.DataContext.CimModel?.Equipment,
                _infr.DataContext.CimModel?.Substations);

            NotifyOfPropertyChange(() => EquipmentName);
            NotifyOfPropertyChange(() => SubstationName);
            NotifyOfPropertyChange(() => SelectedSubstation);
            NotifyObjectChanged();

            try
            {
                var templates = (await _dbService.GetOperjTemplates())
                    .Select(t => t.MapToEntity())
                    .ToList();

                var activeTemplates = templates.Where(t => t.IsActive).ToList();

                // Keeps the record's own template selectable even if it is inactive; for example,
                // an existing record on a retired template still shows it alongside the active
                // ones.
                if (Record.TemplateId.HasValue)
                {
                    var selected = templates.FirstOrDefault(t => t.Id == Record.TemplateId.Value);

                    if (selected != null && !activeTemplates.Contains(selected))
                    {
                        activeTemplates.Add(selected);
                    }
                }

                Templates = activeTemplates;

                var parameters = await _dbService.GetOperjParameters();
                // Only active parameters are kept, so placeholders of inactive ones are not
                // resolved in UpdateTemplateParametersCore.
                AllParameters = parameters
                    .Select(p => p.MapToEntity())
                    .Where(p => p.IsActive)
                    .ToList();

                if (Record.TemplateId.HasValue)
                {
                    // An Id not found in Templates leaves the selection null, and with it CanSave
                    // false.
                    SelectedTemplate = Templates.FirstOrDefault(t => t.Id == Record.TemplateId.Value);

                    if (SelectedTemplate != null)
                    {
                        _templateText = SelectedTemplate.TemplateText;
                        _view?.SetTemplateText(_templateText);
                    }
                }
                else if (Templates.Count > 0)
                {
                    // A new record without a template Id starts with the first template in the
                    // loaded order.
                    SelectedTemplate = Templates[0];
                }
            }
            catch (Exception ex)
            {
                ShowToastError($"Ошибка загрузки шаблонов и параметров: {ex.Message}");
            }
        }

        /// <summary>
        /// Debounces typing: each call cancels the previous delay and starts a new 500 ms one. For
        /// example, three keystrokes 200 ms apart cause a single update 500 ms after the last one.
        /// The continuation may run off the UI thread, so the work is marshalled back with
        /// Execute.OnUIThread. The text is read from the view at that moment, not when the key was
        /// pressed.
        /// </summary>
        public void HandleTemplateTextChanged()
        {
            _debounceCts?.Cancel();
            _debounceCts = new CancellationTokenSource();
            var token = _debounceCts.Token;

            Task.Delay(500, token).ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    return;
                }

                Execute.OnUIThread(() =>
                {
                    _templateText = _view?.GetTemplateText() ?? string.Empty;
                    UpdateTemplateParameters();
                    UpdatePreviewText();
                    NotifyOfPropertyChange(() => CanSave);
                });
            }, token);
        }

        /// <summary>
        /// async void wrapper that turns any rebuild failure into a toast instead of an unobserved
        /// exception.
        /// </summary>
        private async void UpdateTemplateParameters()
        {
            try
            {
                await UpdateTemplateParametersCore();
            }
            catch (Exception ex)
            {
                ShowToastError($"Ошибка разбора параметров шаблона: {ex.Message}");
            }
        }

        private async Task UpdateTemplateParametersCore()
        {
            // Captured before any await so that the result can later be checked for staleness.
            var generation = ++_templateParametersGeneration;
            var newParameters = new List<OperjParameter>();

            // An empty template clears parameters and preview at once, without parsing.
            if (string.IsNullOrEmpty(_templateText))
            {
                TemplateParameters.Clear();
                NotifyOfPropertyChange(() => IsSubstationPickerVisible);
                UpdatePreviewText();
                return;
            }

            // Placeholders written by description are first rewritten to codes, so both forms are
            // recognised.
            var textWithCodes = OperjTemplateParser.ReplaceDescriptionsWithCodes(_templateText, AllParameters);
            var codes = OperjTemplateParser.ExtractAllParametersCodes(textWithCodes);

            foreach (var code in codes)
            {
                // Resolved by code first, then by description, both case-insensitive; a code that
                // matches no active parameter is skipped without a message.
                var param =
                    AllParameters.FirstOrDefault(p => string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase))
                    ?? AllParameters.FirstOrDefault(p => string.Equals(p.Description, code, StringComparison.OrdinalIgnoreCase));

                if (param != null)
                {
                    // Optionality is checked against the converted text using the resolved code,
                    // so a placeholder written by description is found in its optional block.
                    var isOptional = OperjTemplateParser.IsParameterInOptionalBlock(textWithCodes, param.Code);

                    // A fresh parameter object is built for each rebuild, linked to the current
                    // Record and to ParameterValueChanged, so edits flow back into the record.
                    var newParam = new OperjParameter
                    {
                        Id = param.Id,
                        Code = param.Code,
                        Description = param.Description,
                        DataType = param.DataType,
                        IsActive = param.IsActive,
                        IsOptional = isOptional,
                        DefaultValueJson = param.DefaultValueJson,
                        Record = Record,
                        OnValueChanged = () => ParameterValueChanged()
                    };

                    if (param.DataType == OperjParameterDataType.Enum)
                    {
                        // Awaited per enum parameter; this is the point where a newer rebuild can
                        // start and overtake this one.
                        var enums = await _dbService.GetOperjParameterEnums(param.Id);
                        newParam.EnumValues = enums
                            .Select(e => e.MapToEntity())
                            .ToList();
                    }

                    // A stored value wins over the default; for example, if the record holds "110"
                    // for a code whose default is "35", the field shows "110". A date default is
                    // parsed only when nothing is stored.
                    if (Record.ParametersValues.TryGetValue(param.Code, out var existingValue))
                    {
                        newParam.Value = existingValue?.ToString() ?? string.Empty;
                    }
                    else if (param.IsDateTime)
                    {
                        newParam.DateTimeValue = OperjParameterValue.ParseDateTime(param.DefaultValue?.ToString());
                    }
                    else
                    {
                        newParam.Value = param.DefaultValue?.ToString() ?? string.Empty;
                    }

                    newParameters.Add(newParam);
                }
            }

            // Drops the result if another rebuild started meanwhile, so slower enum lookups cannot
            // overwrite newer parameters.
            if (generation != _templateParametersGeneration)
            {
                return;
            }

            // Contents are replaced in place because TemplateParameters is get-only and the view
            // binds to this one instance.
            TemplateParameters.Clear();
            TemplateParameters.AddRange(newParameters);

            NotifyOfPropertyChange(() => CanSave);
            UpdatePreviewText();
        }

        /// <summary>
        /// Synchronises every current parameter into the record: non-empty values are stored under
        /// their code, and empty ones are removed together with their equipment Id. For example,
        /// clearing a value removes its key and resets its equipment binding. Keys of parameters no
        /// longer in the template are left untouched.
        /// </summary>
        public void ParameterValueChanged()
        {
            foreach (var param in TemplateParameters)
            {
                if (!string.IsNullOrEmpty(param.Value))
                {
                    Record.ParametersValues[param.Code] = param.Value;
                }
                else
                {
                    Record.ParametersValues.Remove(param.Code);
                    OperjRecordEquipmentIds.Set(Record, param.Code, null);
                }
            }

            UpdatePreviewText();

            NotifyOfPropertyChange(() => CanSave);
        }

        private void UpdatePreviewText()
        {
            // Text and segments are built from the same three inputs, so the plain preview and the
            // segmented one stay consistent.
            PreviewText = OperjRecordTextBuilder.BuildFinalText(_templateText, TemplateParameters, AllParameters);
            PreviewSegments = OperjRecordTextBuilder.BuildPreviewSegments(_templateText, TemplateParameters, AllParameters);
            NotifyOfPropertyChange(() => PreviewText);
            NotifyOfPropertyChange(() => PreviewSegments);
            NotifyOfPropertyChange(() => CanSave);
        }

        public override DialogOptions GetDialogOptions()
        {
            // Clicking outside the dialog does not close it, so unsaved input cannot be lost that
            // way.
            return new DialogOptions(DialogHeaderType.New, false)
            {
                CloseWhenClickOutside = false
            };
        }

        /// <summary>
        /// Validation runs in a fixed order: required parameters, then the equipment binding, then
        /// the substation binding. It stops at the first failure, so only one kind of highlight
        /// appears per attempt. Both binding flags are cleared first to remove a stale highlight
        /// from an earlier attempt.
        /// </summary>
        public async void Save()
        {
            HasEquipmentValidationError = false;
            HasSubstationValidationError = false;

            var unfilledRequired = OperjRecordTextBuilder.GetUnfilledRequiredParameters(TemplateParameters);
            if (unfilledRequired.Count > 0)
            {
                foreach (var param in unfilledRequired)
                {
                    param.HasValidationError = true;
                }

                // Only the first unfilled parameter receives focus; all of them stay highlighted.
                FocusParameterRequested?.Invoke(unfilledRequired[0]);
                ShowToastError("Заполните обязательные параметры — они подсвечены");
                return;
            }

            if (SelectedTemplate?.BindingKind == OperjBindingKind.Equipment
                && !Record.EquipmentId.HasValue)
            {
                HasEquipmentValidationError = true;
                ShowToastError("Шаблон требует привязки оборудования — выберите его в диалоге выбора");
                return;
            }

            if (SelectedTemplate?.BindingKind == OperjBindingKind.Substation
                && !Record.SubstationId.HasValue)
            {
                HasSubstationValidationError = true;
                ShowToastError("Шаблон требует привязки подстанции — выберите её в списке");
                return;
            }

            try
            {
                // The final text is built from the template and values, stripped of placeholders
                // left unfilled, and then stripped of any remaining placeholders, in that nested
                // order.
                Record.FinalText = OperjTemplateParser.RemoveAllPlaceholders(
                    OperjRecordTextBuilder.RemoveUnfilledPlaceholders(
                        OperjRecordTextBuilder.BuildFinalText(_templateText, TemplateParameters, AllParameters),
                        TemplateParameters));

                // Names are refreshed from the model just before mapping, so the stored names
                // match the bound Ids.
                OperjCimObjects.FillNames(Record, _infr.DataContext.CimModel?.Equipment,
                    _infr.DataContext.CimModel?.Substations);

                var recordDto = Record.MapToDto();

                if (IsNewRecord)
                {
                    await _dbService.CreateOperjRecord(recordDto);

                    await OperjAudit.AddOrWarn(_dbService, OperjAuditEntity.Record, Record.Id, "record_create",
                        changeAfter: recordDto, warn: ShowToastError);
                }
                else
                {
                    // A false result aborts without closing, so the user stays in the dialog with
                    // the toast; no audit entry is written.
                    if (!await _dbService.UpdateOperjRecord(recordDto))
                    {
                        DialogResult = false;
                        ShowToastError("Запись уже зафиксирована или удалена — сохранение отменено");
                        return;
                    }

                    // The audit pairs the snapshot taken at SetInput with the new DTO; audit
                    // failures go through ShowToastError via AddOrWarn.
                    await OperjAudit.AddOrWarn(_dbService, OperjAuditEntity.Record, Record.Id, "record_update",
                        changeBefore: _initialRecordDto, changeAfter: recordDto, warn: ShowToastError);
                }

                // Runs only after a successful database write, so the caller's object changes only
                // when the stored data changed.
                ApplyToSource();

                DialogResult = true;
                TryClose(true);
            }
            catch (Exception ex)
            {
                // Any exception keeps the dialog open with a failed result and shows the message.
                DialogResult = false;
                ShowToastError($"Ошибка сохранения: {ex.Message}");
            }
        }

        /// <summary>
        /// Copies only the editable fields back; Id, Operator, Status and CreatedTime on the
        /// caller's object are not touched. For a new record it does nothing.
        /// </summary>
        private void ApplyToSource()
        {
            if (_sourceRecord == null)
            {
                return;
            }

            _sourceRecord.TemplateId = Record.TemplateId;
            _sourceRecord.EventTime = Record.EventTime;
            _sourceRecord.EquipmentId = Record.EquipmentId;
            _sourceRecord.EquipmentName = Record.EquipmentName;
            _sourceRecord.SubstationId = Record.SubstationId;
            _sourceRecord.SubstationName = Record.SubstationName;
            _sourceRecord.FinalText = Record.FinalText;
            _sourceRecord.ParametersValuesJson = Record.ParametersValuesJson;
        }

        private bool TryResolveEquipmentName(Guid equipmentId, out string equipmentName)
        {
            var equipment = _infr.DataContext.CimModel?.Equipment;

            if (equipment == null || !equipment.TryGetValue(equipmentId, out var node))
            {
                equipmentName = string.Empty;
                return false;
            }

            // Falls back to the description when the node has no name; an unknown Id or a missing
            // model yields false and an empty name.
            equipmentName = string.IsNullOrEmpty(node.Name) ? node.Description : node.Name;

            return true;
        }

        private void ApplyEquipmentBinding(OperjParameter parameter, Guid equipmentId)
        {
            // Parameter path: the resolved name becomes the parameter's text and the Id is stored
            // for its code; the record-level equipment is left unchanged.
            if (parameter != null)
            {
                if (!TryResolveEquipmentName(equipmentId, out var equipmentName))
                {
                    ShowToastError("Ошибка: оборудование не найдено");
                    return;
                }

                parameter.Value = equipmentName;
                OperjRecordEquipmentIds.Set(Record, parameter.Code, equipmentId);
                return;
            }

            // Record path: the substation map is passed as well, which is why SubstationName is
            // re-announced after a successful bind.
            if (!OperjCimObjects.BindEquipment(Record, equipmentId, _infr.DataContext.CimModel?.Equipment,
                    _infr.DataContext.CimModel?.Substations))
            {
                ShowToastError("Ошибка: оборудование не найдено");
                return;
            }

            // Cleared only after a successful bind, so an unknown Id keeps a Save highlight in
            // place.
            HasEquipmentValidationError = false;

            NotifyOfPropertyChange(() => EquipmentName);
            NotifyOfPropertyChange(() => HasEquipment);
            NotifyOfPropertyChange(() => SubstationName);
            NotifyObjectChanged();
        }

        public void Cancel()
        {
            // Closes without saving; the working copy is discarded, and the caller's object stays
            // as it was because only ApplyToSource writes to it.
            DialogResult = false;
            TryClose(false);
        }

        protected override void ReleaseManagedResources()
        {
            // A pending debounce is cancelled before disposal so that no delayed update runs
            // against a closed dialog.
            _debounceCts?.Cancel();
            _debounceCts?.Dispose();

            base.ReleaseManagedResources();
        }
    }
}
