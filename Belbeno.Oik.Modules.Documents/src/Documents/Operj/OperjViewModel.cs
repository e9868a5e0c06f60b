/*
 * Shows operational journal records for a chosen time period and lets the user commit, delete,
 * supersede, edit and comment on them. Changing either filter time starts a 500 ms debounced
 * reload through ScheduleFilterUpdate. Picking a preset interval reloads at once. Every reload
 * goes through Update, which loads records and their comments from DbService, fills equipment and
 * substation names from the cached CIM model and replaces Records. A version counter drops results
 * from older overlapping reloads. Record actions write to the database, add an audit entry,
 * publish a message queue event where applicable, then patch Records locally or reload through
 * RefreshAfterEdit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.HotKeys;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Util;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
    /// <summary>
    /// Оперативные журналы — просмотр записей
    /// </summary>
    [SingletonDocument(FactoryId = FactoryIds.Operj, DocumentType = typeof(IOperj), FactoryName = "Оперативные журналы",
        IconKey = "|TabTmTree")]
    [Export(typeof(IOperj))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OperjViewModel : Document, IOperj
    {
        /// <summary>
        /// Polling starts only while the document is active; OnPollingActivated reloads on every
        /// activation.
        /// </summary>
        public override PollingStartApproach PollingStartApproach => PollingStartApproach.WhenActive;

        #region Параметры

        private readonly IShell _shell;
        private readonly IInfrastructure _infr;
        private readonly DbService _dbService;
        /// <summary>
        /// These are backing fields for the filter period; setting either one through its property
        /// also schedules a debounced reload.
        /// </summary>
        private DateTime _filterStartTime;
        private DateTime _filterEndTime;

        public DateTime FilterStartTime
        {
            get => _filterStartTime;
            set
            {
                // DateTime equality compares ticks, so assigning the same value neither schedules
                // a reload nor raises a notification.
                if (Equals(_filterStartTime, value)) return;
                _filterStartTime = value;
                // ScheduleFilterUpdate returns to this setter at its first await, so the change
                // notification below is raised before the reload runs.
                OnFilterStartTimeChanged();
                OnPropertyChanged();
            }
        }

        public DateTime FilterEndTime
        {
            get => _filterEndTime;
            set
            {
                // Same as the start time: an equal value returns early and schedules nothing.
                if (Equals(_filterEndTime, value)) return;
                _filterEndTime = value;
                OnFilterEndTimeChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This holds the cancellation source of the pending debounced reload. It is replaced on
        /// each schedule and cancelled by preset interval selection and by the constructor.
        /// </summary>
        private CancellationTokenSource? _filterUpdateCts;
        /// <summary>
        /// Each Update call increments this field and keeps its own copy. A call whose copy no
        /// longer matches has been overtaken, and its results are discarded.
        /// </summary>
        private int _updateVersion;
        private const int FilterUpdateDelayMs = 500; // 500 мс задержки

        /// <summary>
        /// This is async void, so the setter does not wait for the debounce delay.
        /// </summary>
        public async void OnFilterStartTimeChanged()
        {
            await ScheduleFilterUpdate();
        }

        public async void OnFilterEndTimeChanged()
        {
            await ScheduleFilterUpdate();
        }

        /// <summary>
        /// Each call cancels the previous pending wait, so only the last change within the delay
        /// reaches Update. For example, if the start changes at t=0 and the end at t=200 ms, the
        /// first wait is cancelled and Update runs at about t=700 ms.
        /// </summary>
        private async Task ScheduleFilterUpdate()
        {
            // Отменяем предыдущую задачу обновления
            _filterUpdateCts?.Cancel();

            // Создаём новый токен отмены
            _filterUpdateCts = new CancellationTokenSource();
            // The token is kept locally, so a later replacement of _filterUpdateCts cannot make
            // this wait cancel or continue by mistake.
            var token = _filterUpdateCts.Token;

            // Cancellation can arrive during Task.Delay, which throws a TaskCanceledException (an
            // OperationCanceledException). It can also be seen by ThrowIfCancellationRequested
            // after the delay ends. Both cases end here quietly.
            try
            {
                // Ждём указанную задержку
                await Task.Delay(FilterUpdateDelayMs, token);

                // Если за это время не пришли новые изменения - выполняем обновление
                token.ThrowIfCancellationRequested();

                // Update is async void, so its own failures are handled inside it and not by the
                // catch below.
                Update();
            }
            catch (OperationCanceledException)
            {
                // Задача была отменена - ничего не делаем
            }
        }

        /// <summary>
        /// Интервалы фильтра для группы кнопок выбора
        /// </summary>
        public IEnumerable<OperjFilterInterval> FilterIntervals => Enum.GetValues<OperjFilterInterval>();

        /// <summary>
        /// Null means no preset is selected, which is the state after construction; assigning null
        /// only raises a notification.
        /// </summary>
        private OperjFilterInterval? _filterInterval;

        public OperjFilterInterval? FilterInterval
        {
            get => _filterInterval;
            set
            {
                // Choosing the preset that is already selected returns here, so it does not
                // reload.
                if (Equals(_filterInterval, value)) return;
                _filterInterval = value;
                OnPropertyChanged();
                if (value != null)
                {
                    // Setting both filter times here schedules debounced reloads. The next line
                    // cancels the last one, so exactly one immediate Update follows. Update also
                    // runs when the preset leaves the times unchanged.
                    OnChangeFilterInterval((OperjFilterInterval)value);
                    _filterUpdateCts?.Cancel(); // Обновление сразу, отменяя задержку
                    Update();
                }
            }
        }

        /// <summary>
        /// This backs the enabled state of the "commit all" action; only UpdateTools recomputes it
        /// from Records.
        /// </summary>
        private bool _canCommitAllDrafts;
        public bool CanCommitAllDrafts
        {
            get => _canCommitAllDrafts;
            private set
            {
                // An equal value returns early, so repeated UpdateTools calls raise no
                // notification for an unchanged state.
                if (_canCommitAllDrafts == value) return;
                _canCommitAllDrafts = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Update sets this to true while it loads; only the most recent Update call sets it back
        /// to false.
        /// </summary>
        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Assigning the current value does nothing.
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This command runs Update and is bound to F5 in CreateHotKeys.
        /// </summary>
        private ICommand UpdateCommand { get; }

        /// <summary>
        /// 8:00 локального времени - начало смены.
        /// Часовые пояса не учитываются.
        /// </summary>
        private const int ShiftStartHour = 8;

        /// <summary>
        /// Колекция оперативных записей
        /// </summary>
        public IObservableCollection<OperjRecord> Records { get; } = new BindableCollection<OperjRecord>();

        #endregion

        #region Конструктор и жизненный цикл

        /// <summary>
        /// Called by MEF composition. A new instance is created for each import because of the
        /// NonShared creation policy.
        /// </summary>
        [ImportingConstructor]
        public OperjViewModel(IShell shell, IInfrastructure infr, DbService dbService)
        {
            _shell = shell;
            _infr = infr;
            _dbService = dbService;

            // This is the tab caption; OpenReportCommittedRecords also passes it to the report.
            DisplayName = "Оперативные журналы";
            // This sets both filter times through their setters, which schedules a debounced
            // reload. The cancel below stops it, so the initial load comes from OnPollingActivated
            // instead.
            SetDefaultFilter();

            // Отменяем запланированную пересборку, ибо всё это будет делание в Загрузке вызовом Update
            _filterUpdateCts?.Cancel();

            // Команда обновить записи оперативного журнала
            UpdateCommand = new RelayCommand((_) => Update());
        }

        /// <summary>
        /// Возвращает начало текущей смены — последние 8:00 локального времени
        /// </summary>
        private static DateTime GetCurrentShiftStart()
        {
            // This uses the local clock, as the shift-start comment states. At 05:30 on the 10th,
            // shiftStart is 08:00 on the 10th, which is after now, so 08:00 on the 9th is
            // returned. At 14:00 on the 10th, 08:00 on the 10th is returned.
            var now = DateTime.Now;
            var shiftStart = now.Date.AddHours(ShiftStartHour);

            // Если сейчас до 8:00 — смена началась вчера в 8:00
            return now < shiftStart
                ? shiftStart.AddDays(-1)
                : shiftStart;
        }

        /// <summary>
        /// Устанавливает фильтр по умолчанию
        /// </summary>
        private void SetDefaultFilter()
        {
            // The default period matches the CurrentShift preset, but FilterInterval stays null,
            // so no preset button is marked.
            var shiftStart = GetCurrentShiftStart();

            FilterStartTime = shiftStart;
            FilterEndTime = shiftStart.AddDays(1); // +один день
        }

        /// <summary>
        /// Меняем интервал фильтра по кнопке-выборщику
        /// </summary>
        public void OnChangeFilterInterval(OperjFilterInterval interval)
        {
            // Periods are based on local midnight, and the end is the next midnight. On the 15th,
            // Today gives 15th 00:00 to 16th 00:00, Week gives 9th 00:00 to 16th 00:00 (seven days
            // including today), and Month gives 31 days including today.
            var today = DateTime.Today;
            var currentShiftStart = GetCurrentShiftStart();

            // There is no default branch, so an unlisted value leaves the filter unchanged.
            switch (interval)
            {
                case OperjFilterInterval.Today:
                    FilterStartTime = today;
                    FilterEndTime = today.AddDays(1);
                    break;

                // Yesterday ends at today's midnight, so today's records are not included.
                case OperjFilterInterval.Yesterday:
                    FilterStartTime = today.AddDays(-1);
                    FilterEndTime = today;
                    break;

                case OperjFilterInterval.Week:
                    FilterStartTime = today.AddDays(-6);
                    FilterEndTime = today.AddDays(1);
                    break;

                case OperjFilterInterval.Month:
                    FilterStartTime = today.AddDays(-30); // С небольшим избытком
                    FilterEndTime = today.AddDays(1);
                    break;

                // This gives the same 24-hour window as SetDefaultFilter.
                case OperjFilterInterval.CurrentShift:
                    FilterStartTime = currentShiftStart;
                    FilterEndTime = currentShiftStart.AddDays(1);
                    break;

                // The previous shift is the 24 hours that end where the current shift begins.
                case OperjFilterInterval.PreviousShift:
                    FilterStartTime = currentShiftStart.AddDays(-1);
                    FilterEndTime = currentShiftStart;
                    break;
            }
        }

        /// <summary>
        /// При активации окна всегда обновляем.
        /// </summary>
        protected override void OnPollingActivated(bool isFirst)
        {
            // This also runs on the first activation, which gives the initial load that the
            // constructor deferred.
            Update();
        }

        #endregion

        #region Загрузка и обновление данных

        /// <summary>
        /// Loads records for the current filter, fills their names, attaches comments fetched in a
        /// single request, then replaces Records. After each await the version is checked. If
        /// Update A (version 1) is still waiting when Update B (version 2) starts, A returns at its
        /// check and leaves IsBusy for B to clear.
        /// </summary>
        public async void Update()
        {
            // The version is taken before the first await, so later calls always receive a higher
            // number.
            var version = ++_updateVersion;
            try
            {
                IsBusy = true;
                NotifyOfPropertyChange(() => IsBusy);

                // 1. Получаем records
                var recordsDto = await _dbService.GetOperjRecords(FilterStartTime, FilterEndTime);
                // A newer reload has started, so this result is stale and is dropped.
                if (version != _updateVersion) return;

                // An empty result clears the list without touching the CIM model. This means an
                // empty period works even before the CIM cache is loaded.
                if (recordsDto.Count == 0)
                {
                    Records.Clear();
                    UpdateTools();
                    return;
                }

                // The names need the cached CIM model. If it is missing, the exception is caught
                // below and shown as a toast, and Records keeps its previous content.
                var cimModel = _infr.DataContext.CimModel
                    ?? throw new InvalidOperationException("Кэш CIM не загружен");

                // 2. Маппим в UI модель и сразу заполняем имена
                var records = new List<OperjRecord>();
                // Records are built in a local list, so the bound collection is not touched until
                // both database calls succeed.
                foreach (var recordDto in recordsDto)
                {
                    var record = recordDto.MapToEntity();
                    // Names are filled from the equipment and substation dictionaries of the CIM
                    // model.
                    OperjCimObjects.FillNames(record, cimModel.Equipment, cimModel.Substations);
                    records.Add(record);
                }

                // 3. Получаем все комментарии для этих records одним запросом
                var recordIds = recordsDto.Select(r => r.Id).ToList();

                // Comments for all loaded records are fetched in one request instead of one
                // request per record.
                var commentsDto = await _dbService.GetOperjSelectedRecordsComments(recordIds);
                // This is checked again because another reload may have started during the
                // comments request.
                if (version != _updateVersion) return;

                // 4. Создаём словарь для быстрого доступа
                var commentsByRecordId = commentsDto.ToLookup(c => c.RecordId);

                // 5. Распределяем комментарии по записям
                foreach (var record in records)
                {
                    // A lookup returns an empty sequence for an id that has no comments, so
                    // records without comments need no special case.
                    foreach (var commentDto in commentsByRecordId[record.Id])
                    {
                        record.Comments.Add(commentDto.MapToEntity());
                    }
                }

                // 6. Обновляем коллекцию
                Records.Clear();
                // The collection is replaced as a whole and the commit-all state is recomputed.
                Records.AddRange(records);
                UpdateTools();
            }
            catch (Exception ex)
            {
                // Any failure, including the missing CIM model, becomes a toast, and Records is
                // left as it was.
                ShowToast($"Ошибка загрузки: {ex.Message}");
            }
            finally
            {
                // Only the latest call clears the busy flag, so an overlapping newer load keeps
                // the indicator on.
                if (version == _updateVersion)
                {
                    IsBusy = false;
                    NotifyOfPropertyChange(() => IsBusy);
                }
            }
        }

        /// <summary>
        /// Удобный метод открытия записи оперативного журнала в схеме.
        /// Для записи по оборудованию открывается схема оборудования, иначе — схема подстанции.
        /// </summary>
        public async void OpenSchemeInLocation(DocumentOpenLocation location, OperjRecord record)
        {
            // Equipment takes priority over substation; the overload taking the equipment id does
            // the opening.
            if (record.EquipmentId != null)
            {
                await OpenSchemeInLocation(location, record.EquipmentId.Value);
                return;
            }

            // A record with neither an equipment id nor a substation id opens nothing and shows no
            // message.
            if (record.SubstationId == null)
            {
                return;
            }

            // This expects the CIM model to be loaded. The substation is looked up by id, and a
            // missing substation or a missing scheme id gives a toast instead of opening.
            if (!_infr.DataContext.CimModel!.Substations.TryGetValue(record.SubstationId.Value, out var substation)
                || substation.SchemeId == null)
            {
                ShowToast($"Для подстанции «{record.SubstationName}» схема не задана");
                return;
            }

            var schemeId = substation.SchemeId.Value;

            // Each location maps to one DocumentOpenOptions factory. An unlisted value opens
            // nothing.
            switch (location)
            {
                case DocumentOpenLocation.InNewTab:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.NewTab(), schemeId);
                    break;
                case DocumentOpenLocation.InCurrentTab:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.ThisTab(TryGetWorkspaceHolder()), schemeId);
                    break;
                case DocumentOpenLocation.InUniqueTab:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.UniqueTab(), schemeId);
                    break;
                case DocumentOpenLocation.InOverview:
                    await Infrastructure.Shell.OpenScheme(DocumentOpenOptions.Overview(GetRelevantModalService()), schemeId);
                    break;
            }
        }

        #endregion

        #region Методы записей

        /// <summary>
        /// Фиксация одной записи
        /// </summary>
        public async void CommitRecord(OperjRecord record)
        {
            // Only drafts can be committed; other statuses get a toast and no database call.
            if (!record.IsDraft)
            {
                ShowToast("Можно зафиксировать только запись в статусе 'Редактируется'");
                return;
            }

            // The user confirms first; cancelling leaves everything unchanged.
            if (!await GetRelevantModalService().ConfirmAsync($"Зафиксировать запись от {record.CreatedTime:dd.MM.yyyy HH:mm:ss}?", "Фиксация"))
            {
                return;
            }

            try
            {
                // If the result is false, a toast is shown and the local record keeps its draft
                // status.
                var success = await _dbService.CommitRecord(record.Id);

                if (!success)
                {
                    ShowToast("Не удалось зафиксировать запись");
                    return;
                }

                // Обновляем локальную модель
                record.Status = OperjRecordStatus.Committed;
                // The local model is updated without a reload. The completion time comes from the
                // client clock, not from the database.
                record.CompletedTime = DateTime.Now;

                // The audit entry is written through OperjAudit.AddOrWarn with ShowToastError as
                // its warning callback. This happens after the database commit, so the commit
                // stands regardless of the audit outcome.
                await OperjAudit.AddOrWarn(
                    _dbService,
                    OperjAuditEntity.Record,
                    record.Id,
                    "record_commit",
                    changeAfter: new { CommittedItems = 1 },
                    comment: $"Запись от {record.CreatedTime:dd.MM.yyyy HH:mm:ss} зафиксирована",
                    warn: ShowToastError);

                // Other listeners receive the committed record as a DTO. If this call throws, the
                // catch shows an error even though the record is already committed and updated
                // locally.
                await _infr.MqService.PublishOperjRecordCommitted(record.MapToDto());
                // Recomputes CanCommitAllDrafts, which may turn false after the last draft is
                // committed.
                UpdateTools();
                ShowToast("Запись зафиксирована");
            }
            catch (Exception ex)
            {
                ShowToast($"Ошибка фиксации: {ex.Message}");
            }
        }

        /// <summary>
        /// Фиксация всех записей в статусе "редактируется"
        /// </summary>
        public async void CommitAllDrafts()
        {
            // This snapshot keeps the loop stable even if Records changes while the commits are
            // awaited.
            var draftRecords = Records.Where(r => r.IsDraft).ToList();

            if (draftRecords.Count == 0)
            {
                ShowToast("Нет записей для фиксации");
                return;
            }

            // The confirmation shows the number of drafts, for example "(3 шт.)".
            if (!await GetRelevantModalService().ConfirmAsync($"Зафиксировать все записи в статусе 'Редактируется'? ({draftRecords.Count} шт.)", "Фиксация всех"))
            {
                return;
            }

            try
            {
                var count = 0;
                // Commits run one at a time. A false result skips that record without a message.
                // An exception ends the loop, and records committed before it keep their new
                // status.
                foreach (var record in draftRecords)
                {
                    var success = await _dbService.CommitRecord(record.Id);

                    if (success)
                    {
                        record.Status = OperjRecordStatus.Committed;
                        record.CompletedTime = DateTime.Now;

                        await OperjAudit.AddOrWarn(
                            _dbService,
                            OperjAuditEntity.Record,
                            record.Id,
                            "record_commit",
                            changeAfter: new { CommittedItems = 1 },
                            comment: $"Запись от {record.CreatedTime:dd.MM.yyyy HH:mm:ss} зафиксирована (фиксация всех)",
                            warn: ShowToastError);

                        await _infr.MqService.PublishOperjRecordCommitted(record.MapToDto());
                        // Only successful commits are counted. With 5 drafts and 2 failures, the
                        // toast reports 3.
                        count++;
                    }
                }

                // This runs after the loop, so the commit-all state is recomputed once.
                UpdateTools();
                ShowToast($"Зафиксировано {count} записей");
            }
            catch (Exception ex)
            {
                ShowToast($"Ошибка фиксации: {ex.Message}");
            }
        }

        /// <summary>
        /// Создать новую оперативную запись из выбранного шаблона.
        /// </summary>
        public async void AddRecord()
        {
            try
            {
                // The template picker is created through IoC and shown modally. Cancelling or
                // picking no template returns without changes.
                var picker = _infr.MakeDocumentByIoC<IOperjTemplatePicker>();
                var pickerResult = await GetRelevantModalService().ShowAsync(picker);

                if (!pickerResult || picker.SelectedTemplate == null)
                {
                    return;
                }

                // Открываем редактор новой записи, преднаполненный выбранным шаблоном
                var editor = _infr.MakeDocumentByIoC<IOperjRecordEditor>().SetInput(null, picker.SelectedTemplate.Id);

                // The editor is given no record and the template id, so it opens for a new record
                // filled from that template.
                var result = await GetRelevantModalService().ShowAsync(editor);

                if (result)
                {
                    // The editor's Record may be null; RefreshAfterEdit then does a full reload.
                    RefreshAfterEdit(editor.Record);
                }
            }
            catch (Exception ex)
            {
                ShowToast($"Ошибка создания: {ex.Message}");
            }
        }

        /// <summary>
        /// Редактировать запись — удобный хелпер для установки диалога OperjRecordEditor
        /// </summary>
        public async void UpdateRecord(OperjRecord record)
        {
            // Черновик редактируем "на месте"
            if (record.IsDraft)
            {
                // The editor works on the same OperjRecord instance shown in the list, so on
                // success RefreshAfterEdit gets that instance.
                var editor = _infr.MakeDocumentByIoC<IOperjRecordEditor>().SetInput(record);
                if (await GetRelevantModalService().ShowAsync(editor))
                {
                    RefreshAfterEdit(record);
                }
                return;
            }

            // Зафиксированную запись напрямую не редактируем — сначала подтверждаем создание
            // новой версии черновика (supersede). SupersedeRecord создаст копию и сразу откроет её в редакторе.
            if (record.IsCommitted)
            {
                // SupersedeRecord asks for its own confirmation before creating the copy. It is
                // not awaited, so this method returns straight away.
                if (await GetRelevantModalService().ConfirmAsync("Редактирование доступно только для записей в статусе 'Редактируется'. Создать копию?", "Создать копию"))
                {
                    SupersedeRecord(record);
                }
                return;
            }

            // This is reached for any record that is neither a draft nor committed.
            ShowToast("Эту запись нельзя редактировать");
        }

        /// <summary>
        /// Удалить запись - удобный хелпер
        /// </summary>
        public async void DeleteRecord(OperjRecord record)
        {
            // Only drafts can be deleted. The order is: database delete, audit entry with the
            // prior state, then removal from Records.
            if (record.IsDraft)
            {
                if (!await GetRelevantModalService().ConfirmAsync($"Удалить запись от {record.CreatedTime:dd.MM.yyyy HH:mm:ss}?", "Удаление"))
                {
                    return;
                }

                try
                {
                    var success = await _dbService.DeleteDraftRecord(record.Id);

                    if (success)
                    {
                        // The changeBefore snapshot is taken from the record as it is before
                        // removal.
                        await OperjAudit.AddOrWarn(
                            _dbService,
                            OperjAuditEntity.Record,
                            record.Id,
                            "record_delete",
                            changeBefore: record.MapToDto(),
                            comment: $"Запись от {record.CreatedTime:dd.MM.yyyy HH:mm:ss} удалена",
                            warn: ShowToastError);

                        // Removed locally without a reload; UpdateTools then recomputes the
                        // commit-all state.
                        Records.Remove(record);
                        UpdateTools();
                        ShowToast("Запись удалена");
                    }
                    else
                    {
                        ShowToast("Не удалось удалить запись");
                    }
                }
                catch (Exception ex)
                {
                    ShowToast($"Ошибка удаления: {ex.Message}");
                }
            }
            else if (record.IsCommitted)
            {
                // Committed records are never deleted; the message points to the replace action
                // instead.
                ShowToast("Зафиксированную запись нельзя удалить. Используйте 'Заменить' для создания копии.");
            }
            else
            {
                ShowToast("Эту запись нельзя удалить");
            }
        }

        /// <summary>
        /// Заменить запись — создать новую версию и перенаправить
        /// </summary>
        public async void SupersedeRecord(OperjRecord record)
        {
            // Only committed records can be superseded.
            if (!record.IsCommitted)
            {
                ShowToast("Заменить можно только зафиксированную запись");
                return;
            }

            if (!await GetRelevantModalService().ConfirmAsync($"Создать копию записи от {record.CreatedTime:dd.MM.yyyy HH:mm:ss} для редактирования?", "Замена записи"))
            {
                return;
            }

            try
            {
                // Передаём автора и дату новой версии записи.
                var replacementDto = record.MapToReplacementDto(_infr.UserService.GetName(), DateTime.Now);
                // The database returns a success flag and the new record id; both are needed
                // before the local state changes.
                var (success, newRecordId) = await _dbService.SupersedeRecord(record.Id, replacementDto);

                if (!success || !newRecordId.HasValue)
                {
                    ShowToast("Не удалось заменить запись");
                    return;
                }

                // This snapshot is taken before the status change so the audit can show both
                // states.
                var sourceBefore = record.MapToDto();

                // Обновляем локальную модель старой записи
                record.Status = OperjRecordStatus.Superseded;
                // The old record is marked superseded and linked to the new id.
                record.SupersededById = newRecordId.Value;
                var sourceAfter = record.MapToDto();

                // The old record is published with its new superseded status.
                await _infr.MqService.PublishOperjRecordSuperseded(sourceAfter);

                // Создаём новую запись и показываем её в журнале
                var newRecordDto = replacementDto;
                // The new record is built from the replacement DTO sent to the database, not read
                // back from it.
                var newRecord = newRecordDto.MapToEntity();
                // The null-conditional access passes null dictionaries when the CIM model is not
                // loaded.
                OperjCimObjects.FillNames(newRecord, _infr.DataContext.CimModel?.Equipment, _infr.DataContext.CimModel?.Substations);
                // The new record is inserted at the top without a reload, whatever the filter
                // period.
                Records.Insert(0, newRecord);
                UpdateTools();

                // The audit entry is attached to the old record's id, and its comment carries the
                // replacement's creation time.
                await OperjAudit.AddOrWarn(
                    _dbService,
                    OperjAuditEntity.Record,
                    record.Id,
                    "record_supersede",
                    changeBefore: sourceBefore,
                    changeAfter: sourceAfter,
                    comment: $"Запись заменена новой от {newRecordDto.CreatedTime:dd.MM.yyyy HH:mm:ss}",
                    warn: ShowToastError);

                // Сразу открываем редактор новой записи
                var editor = _infr.MakeDocumentByIoC<IOperjRecordEditor>().SetInput(newRecord);
                // The caption names the date of the record being replaced.
                editor.DisplayName = $"Замена записи от {record.CreatedTime:dd.MM.yyyy HH:mm:ss}";

                var result = await GetRelevantModalService().ShowAsync(editor);
                if (result)
                {
                    // After a successful edit, RefreshAfterEdit either reloads or keeps the
                    // already inserted record without adding it twice.
                    RefreshAfterEdit(newRecord);
                }
            }
            catch (Exception ex)
            {
                ShowToast($"Ошибка замены: {ex.Message}");
            }
        }

        /// <summary>
        /// Локально обновляет список записей после успешного диалога редактора.
        ///
        /// Если запись не передана или попадает в период фильтра — список перезагружается целиком.
        ///
        /// Запись вне периода фильтра добавляется в начало, если её ещё нет в коллекции.
        /// </summary>
        private void RefreshAfterEdit(OperjRecord? record)
        {
            // A missing record, or one inside the filter period, leads to a full reload so that
            // order and content come from the database.
            if (record == null || record.IsInPeriod(FilterStartTime, FilterEndTime))
            {
                Update();
                return;
            }

            // The Contains check avoids a duplicate when the record is already listed, for example
            // the copy SupersedeRecord inserted.
            if (!Records.Contains(record))
            {
                Records.Insert(0, record);
                UpdateTools();
            }
        }

        /// <summary>
        /// Открывает окно комментариев записи.
        /// </summary>
        public async void OpenComments(OperjRecord record)
        {
            // A null record opens nothing.
            if (record == null) return;

            try
            {
                // Открываем модальное окно
                var commentsVM = new OperjRecordCommentsViewModel(_infr, _dbService, record);
                // The dialog is shown through the modal service for this document, as the other
                // dialogs are.
                var modalService = GetRelevantModalService();
                await modalService.ShowAsync(commentsVM);
            }
            catch (Exception ex)
            {
                ShowToast($"Ошибка открытия комментариев: {ex.Message}");
            }
        }

        /// <summary>
        /// Открывает окно истории (аудита) записи оперативного журнала.
        /// </summary>
        public async void OpenAudit(OperjRecord record)
        {
            // A null record opens nothing.
            if (record == null) return;

            try
            {
                // The audit view model receives the record and the database service to load its
                // history.
                var auditVM = new OperjRecordAuditViewModel(_infr, _dbService, record);
                var modalService = GetRelevantModalService();
                await modalService.ShowAsync(auditVM);
            }
            catch (Exception ex)
            {
                ShowToast($"Ошибка открытия истории: {ex.Message}");
            }
        }

        #endregion

        #region Взаимодействия с системой

        /// <summary>
        /// Сформировать отчёт по зафиксированным записям периода и открыть его в новой вкладке
        /// </summary>
        public async void OpenReportCommittedRecords()
        {
            // The caption shows the filter period to the minute.
            var caption = $"Оперативный журнал от {FilterStartTime:dd.MM.yyyy HH:mm} до {FilterEndTime:dd.MM.yyyy HH:mm}";

            // Only records already loaded are used, with no new query. They are kept if committed
            // and inside the period, and ordered newest first.
            var committedRecords = Records
                .Where(record => record.IsCommitted
                                 && record.IsInPeriod(FilterStartTime, FilterEndTime))
                .OrderByDescending(record => record.CreatedTime)
                .ToList();

            // Without any matching record, no report tab is opened.
            if (committedRecords.Count == 0)
            {
                ShowToast("В выбранном периоде нет зафиксированных записей");
                return;
            }

            // Each record is mapped to the report DTO shape before it is passed to the shell.
            var reportRecords = committedRecords
                .Select(record => record.MapToReportDto())
                .ToList();

            // The shell opens the report in a new tab and also receives this document's caption.
            await _shell.OpenReportInNewTab(reportRecords, caption, DisplayName);
        }

        /// <summary>
        /// Обновляет состояние кнопки "Зафиксировать всё".
        /// </summary>
        private void UpdateTools()
        {
            // Активно есть записи в статусе "редактируется"
            CanCommitAllDrafts = Records.Any(r => r.IsDraft);
            // The property is notified again after the private setter.
            NotifyOfPropertyChange(() => CanCommitAllDrafts);
        }

        #endregion

        #region Интеграция с системой

        /// <summary>
        /// F5 runs UpdateCommand, which reloads the records.
        /// </summary>
        protected override IList<HotKeyPresentation> CreateHotKeys()
        {
            return new[]
            {
                HotKeyPresentation.Create(Key.F5, UpdateCommand, "Обновить записи оперативного журнала")
            };
        }

        /// <summary>
        /// The workspace bar tools receive this view model, so they act on its records and
        /// commands.
        /// </summary>
        protected override ICustomTools? CreateToolsForExportToWorkspaceBar()
        {
            return new OperjTools(this);
        }

        #endregion
    }
}
