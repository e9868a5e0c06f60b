/*
 * Loads a switching-form document, parses its text into an ordered list of steps, and then walks
 * an operator through those steps against live telemetry. CanChangeDocIdAsync fetches the
 * document, parses it, and loads properties for every telemetry tag it references. The tags go
 * into Statuses and Analogs, with one shared instance per address. StartForm records who performs
 * and who checks the switching, opens a database log and starts a background UpdateService. From
 * then on, MakeNextStepActive advances through Steps, logs each finished step and keeps the
 * Conditions list that each one-second poll re-evaluates. SWITCH steps can issue a telecontrol
 * command; the form advances on its own once telemetry confirms the new state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm;

/// <summary>
/// Exported with a non-shared creation policy, so each import gets its own view model and its own
/// form state.
/// </summary>
[RegularDocument(
    FactoryId = FactoryIds.SwitchForm,
    FactoryName = "Бланки переключений",
    IconKey = "|TabReport",
    DocumentType = typeof(ISwitchFormDocument)
)]
[Export(typeof(ISwitchFormDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SwitchFormDocumentViewModel : Document, ISwitchFormDocument
{
    /// <summary>
    /// The same document type is used to fetch the content in CanChangeDocIdAsync and to open the
    /// editor in UpdateContent.
    /// </summary>
    private const DocumentType DocType = DocumentType.SwitchForm;
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Any;

    /// <summary>
    /// Set only from CanChangeDocIdAsync, and later used as the key for the log, the editor and
    /// report lookups.
    /// </summary>
    public Guid DocumentId
    {
        get => _documentId;
        private set
        {
            if (_documentId != value)
            {
                _documentId = value;
                OnPropertyChanged(nameof(DocumentId));
            }
        }
    }

    public string DocumentName
    {
        get => _documentName;
        private set
        {
            if (!string.Equals(_documentName, value, StringComparison.Ordinal))
            {
                _documentName = value;
                OnPropertyChanged(nameof(DocumentName));
            }
        }
    }

    /// <summary>
    /// Commands are kept in private properties and reach the UI only through CollectToolMenu. The
    /// catalog side item created here is what ToggleCatalog shows and hides.
    /// </summary>
    [ImportingConstructor]
    public SwitchFormDocumentViewModel(
        IInfrastructure infr,
        IOikDataApi api,
        IShell shell,
        DbService dbService,
        ITmTelecontrolService tmTelecontrolService)
    {
        _infr = infr;
        _api = api;
        _shell = shell;
        _dbService = dbService;
        _tmTelecontrolService = tmTelecontrolService;

        SideScreen = new SideScreen { Parent = this };
        _catalogScreen = SideScreen.AddItem(VarKeys.DocumentsSideCatalog);
        DisplayName = "Бланк переключений";

        UpdateContentCommand = new RelayCommand(_ => UpdateContent());
        OpenReportCommand = new RelayCommand(_ => OpenReport());
    }

    /// <summary>
    /// Runs the load path, which ReloadDocument also uses. The steps are: validate the key, fetch
    /// the DTO, parse the steps, load tag properties, then refresh step texts. Any failure clears
    /// IsBusy, leaves the container hidden, puts the message in LoadErrorMessage and returns false.
    /// For example, a VarKey that is not a Guid fails at once, before any fetch.
    /// </summary>
    protected override async Task<bool> CanChangeDocIdAsync(VarKey newId, object? documentContext)
    {
        IsBusy = true;
        IsContainerVisible = false;
        LoadErrorMessage = null;

        if (newId?.Type != VarKeyType.Guid)
        {
            IsBusy = false;
            LoadErrorMessage = "Ошибка: некорректный идентификатор документа";
            return false;
        }

        // Assigned before the fetch, so if the fetch then fails, DocumentId already holds the new
        // id.
        DocumentId = newId.GuidValue;

        DocumentSwitchFormDto doc;
        try
        {
            doc = await DocumentHelper.Create(DocType).GetDto<DocumentSwitchFormDto>(DocumentId);
        }
        catch (Exception ex)
        {
            IsBusy = false;
            LoadErrorMessage = ex.Message;
            return false;
        }

        DocumentName = doc.Name;
        DisplayName = DocumentName;

        // ParseSteps either returns the full list or throws, so after a parse error Steps stays
        // empty rather than half filled.
        Steps.Clear();
        try
        {
            Steps.AddRange(ParseSteps(doc.Content));
        }
        catch (Exception ex)
        {
            IsBusy = false;
            LoadErrorMessage = ex.Message;
            return false;
        }
        // Must follow parsing, because parsing is what fills Statuses and Analogs. Raising Text
        // changes afterwards makes bindings re-read each step's text once tag data is loaded.
        await UpdateTelemetryInfo();
        InvalidateStepsText();

        IsBusy = false;
        IsContainerVisible = true;

        return true;
    }

    /// <summary>
    /// Polling is restarted only for a form that is started and not finished. Before StartForm, or
    /// after FinishForm, no updater runs.
    /// </summary>
    protected override void OnPollingActivated(bool isFirst)
    {
        if (IsStarted && !IsFinished)
            StartUpdateService();
    }

    /// <summary>
    /// Null-conditional because no updater exists until a form is started. The stop is not awaited.
    /// </summary>
    protected override void OnPollingDeactivated(bool isLast)
    {
        _updateService?.StopAsync();
    }

    /// <summary>
    /// A byte-order mark is stripped before UTF-8 decoding, so it cannot end up glued to the first
    /// keyword.
    /// </summary>
    private List<SwitchFormStep> ParseSteps(byte[] content)
    {
        var code = Encoding.UTF8.GetString(EncodingUtil.StripBom(content));
        return ParseSteps(code);
    }

    /// <summary>
    /// Each line is split on single spaces. The first token, upper-cased, selects the step kind,
    /// and the remaining tokens go to that kind's parser. A line whose first token matches no
    /// keyword, such as a blank line, adds no step. Any exception is rethrown as
    /// SwitchFormParserException with the line text in front. Statuses and Analogs are cleared
    /// first, so a reload rebuilds the tag registry from scratch.
    /// </summary>
    private List<SwitchFormStep> ParseSteps(string content)
    {
        Statuses.Clear();
        Analogs.Clear();

        var result = new List<SwitchFormStep>();
        foreach (var line in StringUtil.ReadLines(content))
        {
            try
            {
                var components = line.Split(' ');
                var instruction = components[0].ToUpperInvariant();
                var arguments = components.Skip(1);

                switch (instruction)
                {
                    case "MESSAGE":
                        result.Add(ParseStepMessage(arguments));
                        break;
                    case "LOOKUP":
                        result.Add(ParseStepLookup(arguments));
                        break;
                    case "MONITOR":
                        result.Add(ParseStepMonitor(arguments));
                        break;
                    case "STOPMONITOR":
                        result.Add(ParseStepStopMonitor(arguments));
                        break;
                    case "SWITCH":
                        result.Add(ParseStepSwitch(arguments));
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new SwitchFormParserException(line + ex.Message);
            }
        }

        // Each step's Idx becomes its position in the list. MakeNextStepActive relies on this,
        // finding the next step as Steps[Idx + 1].
        return result.ForEach((step, idx) => step.Idx = idx).ToList();
    }

    /// <summary>
    /// Split(' ') keeps empty tokens for repeated spaces, so joining with single spaces restores
    /// the text after the keyword exactly.
    /// </summary>
    private static SwitchFormStep ParseStepMessage(IEnumerable<string> arguments)
    {
        return new SwitchFormStepMessage
        {
            Type = SwitchFormStepType.Message,
            Message = string.Join(" ", arguments)
        };
    }

    /// <summary>
    /// Arguments are joined without separators, so spaces inside the condition list are dropped,
    /// and the result is split on commas. Each condition is either an address alone or an address,
    /// an operator and a number. All lookup conditions are temporary, so they are cleared when the
    /// step is left.
    /// </summary>
    private SwitchFormStep ParseStepLookup(IEnumerable<string> arguments)
    {
        var conditions = new List<SwitchFormCondition>();

        // Shared across iterations through ref. It is read only in the branch where parsing
        // succeeded.
        float compareValue = default;
        foreach (var conditionString in string.Join("", arguments)
                     .Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries))
        {
            // The capturing group keeps the operator in the result. For example, "A>5" splits into
            // "A", ">" and "5", so index 1 holds the operator and index 2 holds the number.
            var componentsArray = System.Text.RegularExpressions.Regex.Split(conditionString, @"([=<>])");
            if (!TmAddr.TryParse(componentsArray[0], out var tmAddr))
                throw new SwitchFormParserException("Некорректный формат ТМ-адреса");

            var tmTag = FindOrCreateTmTag(tmAddr);

            // ElementAtOrDefault avoids an index error when the condition has no operator and the
            // split yields a single element.
            if (StringUtil.TryParseFloat(componentsArray.ElementAtOrDefault(2), ref compareValue))
            {
                conditions.Add(new SwitchFormCondition
                {
                    TmTag = tmTag,
                    CompareType = SwitchFormCompareTypeUtil.GetTypeFromChar(componentsArray[1][0]),
                    CompareValue = compareValue,
                    IsTemporary = true
                });
            }
            else
            {
                conditions.Add(new SwitchFormCondition
                {
                    TmTag = tmTag,
                    IsTemporary = true
                });
            }
        }

        return new SwitchFormStepLookup
        {
            Type = SwitchFormStepType.Lookup,
            Conditions = conditions
        };
    }

    /// <summary>
    /// Parsed exactly like LOOKUP, except that the conditions are not temporary. They stay in
    /// Conditions across later steps until a STOPMONITOR step names their tag or the form finishes.
    /// </summary>
    private SwitchFormStep ParseStepMonitor(IEnumerable<string> arguments)
    {
        var conditions = new List<SwitchFormCondition>();

        float compareValue = default;
        foreach (var conditionString in string.Join("", arguments)
                     .Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries))
        {
            var componentsArray = System.Text.RegularExpressions.Regex.Split(conditionString, @"([=<>])");
            if (!TmAddr.TryParse(componentsArray[0], out var tmAddr))
                throw new SwitchFormParserException("Некорректный формат ТМ-адреса");

            var tmTag = FindOrCreateTmTag(tmAddr);

            if (StringUtil.TryParseFloat(componentsArray.ElementAtOrDefault(2), ref compareValue))
            {
                conditions.Add(new SwitchFormCondition
                {
                    TmTag = tmTag,
                    CompareType = SwitchFormCompareTypeUtil.GetTypeFromChar(componentsArray[1][0]),
                    CompareValue = compareValue
                });
            }
            else
            {
                conditions.Add(new SwitchFormCondition {TmTag = tmTag});
            }
        }

        return new SwitchFormStepMonitor
        {
            Type = SwitchFormStepType.Monitor,
            Conditions = conditions
        };
    }

    /// <summary>
    /// Takes a comma-separated list of bare addresses with no operators. FindOrCreateTmTag returns
    /// the same instance the MONITOR step received, which RemoveTmTagFromConditions needs because
    /// it matches by reference.
    /// </summary>
    private SwitchFormStep ParseStepStopMonitor(IEnumerable<string> arguments)
    {
        var tags = new List<TmTag>();

        foreach (var conditionString in string.Join("", arguments)
                     .Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries))
        {
            if (!TmAddr.TryParse(conditionString, out var tmAddr))
                throw new SwitchFormParserException("Некорректный формат ТМ-адреса");

            var tmTag = FindOrCreateTmTag(tmAddr);

            tags.Add(tmTag);
        }

        return new SwitchFormStepStopMonitor
        {
            Type = SwitchFormStepType.StopMonitor,
            Tags = tags
        };
    }

    /// <summary>
    /// The joined arguments must be an address, "=", and exactly one digit at the end. For example,
    /// "X=1" gives address "X" and value 1, while "X=10" fails the pattern. The address is parsed
    /// as a status. The condition is marked IsCurrentSwitch, so UpdateConditions does not let an
    /// unmet switch condition block completion.
    /// </summary>
    private SwitchFormStep ParseStepSwitch(IEnumerable<string> arguments)
    {
        var regex = System.Text.RegularExpressions.Regex.Match(string.Join("", arguments), @"^(.*)=(\d)$");
        if (!regex.Success
            || !TmAddr.TryParse(regex.Groups[1].Value, out var tmAddr, TmType.Status)
            || !int.TryParse(regex.Groups[2].Value, out var value))
        {
            throw new SwitchFormParserException("Некорректный формат");
        }

        var tmTag = FindOrCreateTmTag(tmAddr);
        return new SwitchFormStepSwitch
        {
            Type = SwitchFormStepType.Switch,
            Condition = new SwitchFormCondition
            {
                TmTag = tmTag,
                CompareType = SwitchFormCompareType.Equal,
                CompareValue = value,
                IsTemporary = true,
                IsCurrentSwitch = true
            }
        };
    }

    /// <summary>
    /// Looks up existing tags by address in Statuses, then in Analogs, and creates a tag only when
    /// neither holds one. This lets every step share one instance per address, so each poll updates
    /// a single object. A created tag that is neither a status nor an analog is returned but kept
    /// in neither list.
    /// </summary>
    private TmTag FindOrCreateTmTag(TmAddr tmAddr)
    {
        var tmStatus = Statuses.FirstOrDefault(t => t.TmAddr == tmAddr);
        if (tmStatus != null)
            return tmStatus;

        var tmAnalog = Analogs.FirstOrDefault(t => t.TmAddr == tmAddr);
        if (tmAnalog != null)
            return tmAnalog;

        var tmTag = TmTag.Create(tmAddr);
        switch (tmTag)
        {
            case TmStatus status:
                Statuses.Add(status);
                break;
            case TmAnalog analog:
                Analogs.Add(analog);
                break;
        }

        return tmTag;
    }

    /// <summary>
    /// Raises a Text change for every step so the UI re-reads it.
    /// </summary>
    private void InvalidateStepsText()
    {
        foreach (var step in Steps)
            step.NotifyOfPropertyChange(() => step.Text);
    }


    /// <summary>
    /// Entry point for starting the form; it is async void so it can be bound directly to the UI.
    /// If the name prompt is cancelled, the method returns before any state changes. Otherwise it
    /// sets up a new form id and start time, clears conditions, and blocks closing. It then writes
    /// the log header, starts the updater and activates the first step.
    /// </summary>
    public async void StartForm()
    {
        // The callback replaces this array, so the element reads below see whatever the dialog
        // returned.
        string[] names = new string[2];
        if (!await this.GetRelevantModalService().TryPromptStringsAsync(
                value => names = value,
                new[] {"Производит переключения", "Контролирует переключения"},
                okButtonContent: "Начать переключения",
                defaultValues: new[] {_infr.TmUserInfo.Name, string.Empty}))
            return;

        Operator = names.ElementAtOrDefault(0);
        Inspector = names.ElementAtOrDefault(1);

        FormId = Guid.NewGuid();
        IsStarted = true;
        StartTime = DateTime.Now;
        ClearConditions();

        // Closing stays blocked until FinishForm calls UnprotectFromClosing.
        ProtectFromClosing("Переключения не завершены");

        // FormId is set above before this call because every later log write is keyed by it.
        await _dbService.StartSwitchFormLog(new SwitchFormLogDto
        {
            Id = FormId,
            DocId = DocumentId,
            DocName = DocumentName,
            Operator = Operator,
            Inspector = Inspector
        });

        StartUpdateService();

        await MakeNextStepActive();
    }

    /// <summary>
    /// Does nothing unless the last poll allowed completion. For a SWITCH step whose target state
    /// is not reached yet, this tries to issue a command instead of advancing. The advance then
    /// comes from UpdateConditions once telemetry confirms the state. For any other step, it
    /// advances immediately.
    /// </summary>
    public async void CompleteCurrentStep()
    {
        if (CurrentStep == null || IsFinished || !CanCompleteCurrentStep)
            return;

        if (CurrentStep is SwitchFormStepSwitch {Condition.IsConditionOk: false} stepSwitch)
        {
            await TryTelecontrolStepSwitch(stepSwitch);
            return;
        }

        await MakeNextStepActive();
    }

    /// <summary>
    /// The new state is the single digit parsed from the SWITCH line. A tag that is not a status,
    /// or one that fails ValidateTelecontrol, ends the attempt with no command sent.
    /// </summary>
    private async Task TryTelecontrolStepSwitch(SwitchFormStepSwitch stepSwitch)
    {
        if (stepSwitch == null)
            return;

        var tmStatus = stepSwitch.Condition.TmTag as TmStatus;
        var explicitNewStatus = (int) stepSwitch.Condition.CompareValue;

        if (tmStatus == null || !ValidateTelecontrol(tmStatus))
            return;

        // The script check decides which path follows. If the script allows the command, a plain
        // confirmation is shown. If not, the blocking conditions are listed, and an override is
        // offered only when the service permits one.
        var (scriptAllowed, scriptConditions) =
            await _tmTelecontrolService.CheckScriptExplicitly(tmStatus, explicitNewStatus);

        bool overrideScript;
        if (scriptAllowed)
        {
            // A value of 1 uses the "on" command caption; any other value uses the "off" caption.
            if (!await this.GetRelevantModalService().ConfirmAsync(
                    $"{(explicitNewStatus == 1 ? tmStatus.CaptionCommandOn : tmStatus.CaptionCommandOff)} {tmStatus.Name}?",
                    "Подать команду"))
                return;

            overrideScript = false;
        }
        else
        {
            var message = "Выдача команды управления запрещена следующими условиями:\n";
            // Each script condition is listed with a mark showing whether it is met.
            scriptConditions?.ForEach(c => message += $"\n{(c.IsConditionMet ? "✓" : "✘")}   {c.Text}");

            if (!_tmTelecontrolService.CanOverrideScript())
            {
                await this.GetRelevantModalService().AlertAsync(message);
                return;
            }
            message += "\n\nИгнорировать блокировку и подать команду?";
            if (!await this.GetRelevantModalService().ConfirmAsync(message, "Подать команду в обход блокировки"))
                return;

            overrideScript = true;
        }

        // The overrideScript choice made above is passed again on every password retry, so a retry
        // keeps the same override decision.
        var execResult = await _tmTelecontrolService.ExecuteExplicitly(tmStatus, explicitNewStatus, overrideScript);
        // Keeps asking for a password while the result is WrongPassword. Cancelling the prompt
        // exits with no further command.
        while (execResult == TmTelecontrolResult.WrongPassword)
        {
            string password = string.Empty;
            if (!await this.GetRelevantModalService().TryPromptPasswordAsync(
                    value => password = value,
                    content: "Введите пароль для выполнения команды ТУ",
                    okButtonContent: "Подать команду с паролем"))
                return;

            await _tmTelecontrolService.InputTelecontrolPassword(password);

            execResult = await _tmTelecontrolService.ExecuteExplicitly(tmStatus, explicitNewStatus, overrideScript);
        }

        // The flag is set only on Ok. UpdateConditions needs it to advance the form automatically,
        // and it changes the text logged for the step.
        if (execResult == TmTelecontrolResult.Ok)
        {
            ShowToast("Команда выдана");
            _wasTelecontrolCommandDone = true;
        }
        else
            ShowToastError("Ошибка команды: " + execResult.GetDescription());
    }

    /// <summary>
    /// Three validation outcomes block the command, each with its own error toast. Any other result
    /// lets the command proceed.
    /// </summary>
    private bool ValidateTelecontrol(TmStatus tmStatus)
    {
        switch (_tmTelecontrolService.Validate(tmStatus))
        {
            case TmTelecontrolValidationResult.NotFound:
                ShowToastError("Для данного сигнала не определено телеуправление");
                return false;
            case TmTelecontrolValidationResult.AccessDenied:
                ShowToastError("Недостаточно прав для телеуправления");
                return false;
            case TmTelecontrolValidationResult.QualityError:
                ShowToastError("Телеуправление невозможно — нет достоверной информации о положении");
                return false;
        }

        return true;
    }

    /// <summary>
    /// Completes the current step, logs it and activates the next one. For example, leaving the
    /// step with Idx 2 logs its text and button text, then looks for Idx 3. With three steps there
    /// is no Idx 3, so FinishForm runs instead. CanCompleteCurrentStep is reset so completion stays
    /// disabled until the next poll recomputes it.
    /// </summary>
    private async Task MakeNextStepActive()
    {
        CanCompleteCurrentStep = false;
        int nextStepIdx;
        if (CurrentStep != null)
        {
            CurrentStep.IsActive = false;
            CurrentStep.IsCompleted = true;
            nextStepIdx = CurrentStep.Idx + 1;
            // A SWITCH step completed after a successful command is logged with a fixed text
            // instead of the step's own ButtonText.
            var buttonText = CurrentStep is SwitchFormStepSwitch && _wasTelecontrolCommandDone
                ? "Команда ТУ подана"
                : CurrentStep.ButtonText;
            await _dbService.AddStepToSwitchFormLog(FormId, CurrentStep.Text, buttonText);
        }
        else
            nextStepIdx = 0;

        // Temporary conditions from LOOKUP and SWITCH steps are dropped before the new step adds
        // its own. MONITOR conditions survive.
        ClearTemporaryConditions();

        CurrentStep = Steps.ElementAtOrDefault(nextStepIdx);
        if (CurrentStep == null)
        {
            await FinishForm();
            return;
        }

        CurrentStep.IsActive = true;

        // MESSAGE steps add no conditions, so with no pending conditions they become completable
        // on the next poll.
        switch (CurrentStep)
        {
            case SwitchFormStepLookup step:
                foreach (var condition in step.Conditions)
                    AddCondition(condition);
                break;
            case SwitchFormStepMonitor step:
                foreach (var condition in step.Conditions)
                    AddCondition(condition);
                break;
            case SwitchFormStepStopMonitor step:
                foreach (var tmTag in step.Tags)
                    RemoveTmTagFromConditions(tmTag);
                break;
            case SwitchFormStepSwitch step:
                // Reset on entering each SWITCH step, so automatic advance waits for a command
                // issued during this step.
                _wasTelecontrolCommandDone = false;
                AddCondition(step.Condition);
                break;
        }
    }

    /// <summary>
    /// Inserting at the front puts the newest condition first in the bound list.
    /// </summary>
    private void AddCondition(SwitchFormCondition condition)
    {
        Conditions.Insert(0, condition);
    }

    /// <summary>
    /// Matches by reference, which works because FindOrCreateTmTag hands out one instance per
    /// address. The matches are copied to an array before removal so the collection is not changed
    /// while it is being enumerated.
    /// </summary>
    private void RemoveTmTagFromConditions(TmTag tmTag)
    {
        var conditionsForRemove = Conditions.Where(c => ReferenceEquals(c.TmTag, tmTag)).ToArray();
        foreach (var condition in conditionsForRemove)
            Conditions.Remove(condition);
    }

    private void ClearConditions()
    {
        Conditions.Clear();
    }

    /// <summary>
    /// The filter runs over a copy and is materialised with ToArray before any removal.
    /// </summary>
    private void ClearTemporaryConditions()
    {
        var conditionsForRemove = new List<SwitchFormCondition>(Conditions).Where(c => c.IsTemporary).ToArray();
        foreach (var condition in conditionsForRemove)
            Conditions.Remove(condition);
    }

    /// <summary>
    /// Marks the form finished and records the end time, then stops polling and closes the log.
    /// Only after that is closing allowed again.
    /// </summary>
    private async Task FinishForm()
    {
        IsFinished = true;
        EndTime = DateTime.Now;
        ClearConditions();
        await _updateService.StopAsync();

        await _dbService.FinishSwitchFormLog(FormId);

        UnprotectFromClosing();
        ShowToast("Программа переключений завершена");
    }

    /// <summary>
    /// Loads tag properties and class data for both lists in parallel, with each dictionary keyed
    /// by the tag's Tma form.
    /// </summary>
    private async Task UpdateTelemetryInfo()
    {
        await Task.WhenAll(
            _api.UpdateStatusesPropertiesAndClassData(
                Statuses.ToDictionary(t => t.TmAddr.ToTma()),
                PreferApi.Auto),
            _api.UpdateAnalogsPropertiesAndClassData(
                Analogs.ToDictionary(t => t.TmAddr.ToTma()),
                PreferApi.Auto)
        );
    }

    /// <summary>
    /// Refreshes the current values of every collected tag on each poll.
    /// </summary>
    private async Task UpdateTelemetry()
    {
        await Task.WhenAll(
            _api.UpdateStatuses(Statuses, PreferApi.Auto),
            _api.UpdateAnalogs(Analogs, PreferApi.Auto)
        );
    }

    /// <summary>
    /// Stays null until StartForm sets StartTime. After that, each poll recomputes the elapsed time
    /// from the start to now.
    /// </summary>
    private void UpdateWorkSpan()
    {
        if (StartTime == null)
            return;

        var endTime = DateTime.Now;
        WorkSpan = endTime.Subtract(StartTime.Value);
    }

    /// <summary>
    /// First handles the automatic advance: the SWITCH condition now holds and a command was sent
    /// this step, so the form moves on without a click. Otherwise, completion requires every
    /// condition to hold, with the current SWITCH condition left out. For example, a held MONITOR
    /// condition and an unmet LOOKUP condition give false. An empty list gives true.
    /// </summary>
    private void UpdateConditions()
    {
        if (CurrentStep is SwitchFormStepSwitch {Condition.IsConditionOk: true} && _wasTelecontrolCommandDone)
        {
            // Not awaited, so the poll tick ends while the step change continues on its own.
            _ = MakeNextStepActive();
            return;
        }

        var isConditionConjuncted = true;
        foreach (var condition in Conditions)
        {
            if (!condition.IsConditionOk && !condition.IsCurrentSwitch)
                isConditionConjuncted = false;

            condition.NotifyOfPropertyChange(() => condition.IsConditionOk);
            CurrentStep.NotifyOfPropertyChange(() => CurrentStep.ButtonText);
        }

        CanCompleteCurrentStep = isConditionConjuncted;
    }

    /// <summary>
    /// Script conditions are shown only while a SWITCH step is pending. In every other case the
    /// list is emptied, and a null result from the API is treated as empty.
    /// </summary>
    private async Task UpdateTelecontrolScriptConditions()
    {
        if (CurrentStep is not SwitchFormStepSwitch switchStep)
        {
            TelecontrolScriptConditions.Clear();
            return;
        }

        if (switchStep.Condition.IsConditionOk)
        {
            TelecontrolScriptConditions.Clear();
            return;
        }

        var (_, conditions) =
            await _api.CheckTelecontrolScript(switchStep.Condition.TmTag as TmStatus, PreferApi.Auto);
        TelecontrolScriptConditions.Clear();
        TelecontrolScriptConditions.AddRange(conditions ?? Array.Empty<TmControlScriptCondition>());
    }

    /// <summary>
    /// Each call creates a new updater that polls the owner.
    /// </summary>
    private void StartUpdateService()
    {
        _updateService = new UpdateService(this);
        _updateService.StartAsync();
    }

    /// <summary>
    /// Telemetry is refreshed first, so that the script and condition checks below evaluate fresh
    /// values.
    /// </summary>
    private async Task Update()
    {
        await UpdateTelemetry();
        await UpdateTelecontrolScriptConditions();
        UpdateConditions();
        UpdateWorkSpan();
    }

    private const int UpdateInterval = 1000;

    /// <summary>
    /// Calls Update, then waits UpdateInterval milliseconds, until stopped. Cancellation also
    /// interrupts the delay, which ends the loop without another tick.
    /// </summary>
    private class UpdateService : BackgroundService
    {
        private readonly SwitchFormDocumentViewModel _owner;

        public UpdateService(SwitchFormDocumentViewModel owner)
        {
            _owner = owner;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    await _owner.Update();
                }
                catch (Exception)
                {
                    // A failed tick is skipped; polling continues on the next one.
                }
                await Task.Delay(UpdateInterval, stoppingToken);
            }
        }
    }


    public SideScreen SideScreen { get; }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (_isBusy != value)
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
    }


    public string? LoadErrorMessage
    {
        get => _loadErrorMessage;
        private set
        {
            if (!string.Equals(_loadErrorMessage, value, StringComparison.Ordinal))
            {
                _loadErrorMessage = value;
                OnPropertyChanged(nameof(LoadErrorMessage));
            }
        }
    }

    public bool IsContainerVisible
    {
        get => _isContainerVisible;
        private set
        {
            if (_isContainerVisible != value)
            {
                _isContainerVisible = value;
                OnPropertyChanged(nameof(IsContainerVisible));
            }
        }
    }

    public Guid FormId
    {
        get => _formId;
        private set
        {
            if (_formId != value)
            {
                _formId = value;
                OnPropertyChanged(nameof(FormId));
            }
        }
    }

    public string? Operator
    {
        get => _operator;
        private set
        {
            if (!string.Equals(_operator, value, StringComparison.Ordinal))
            {
                _operator = value;
                OnPropertyChanged(nameof(Operator));
            }
        }
    }

    public string? Inspector
    {
        get => _inspector;
        private set
        {
            if (!string.Equals(_inspector, value, StringComparison.Ordinal))
            {
                _inspector = value;
                OnPropertyChanged(nameof(Inspector));
            }
        }
    }

    public bool IsStarted
    {
        get => _isStarted;
        private set
        {
            if (_isStarted != value)
            {
                _isStarted = value;
                // IsUnderWay is derived from this flag, so its change is raised here too.
                // IsFinished does the same.
                OnPropertyChanged(nameof(IsUnderWay));
                OnPropertyChanged(nameof(IsStarted));
            }
        }
    }

    public SwitchFormStep? CurrentStep
    {
        get => _currentStep;
        private set
        {
            if (Equals(_currentStep, value))
                return;

            _currentStep = value;
            OnPropertyChanged(nameof(CurrentStep));
        }
    }

    public DateTime? StartTime
    {
        get => _startTime;
        private set
        {
            if (_startTime == value)
                return;

            _startTime = value;
            OnPropertyChanged(nameof(StartTime));
        }
    }

    public DateTime? EndTime
    {
        get => _endTime;
        private set
        {
            if (_endTime == value)
                return;

            _endTime = value;
            OnPropertyChanged(nameof(EndTime));
        }
    }

    public TimeSpan? WorkSpan
    {
        get => _workSpan;
        private set
        {
            if (_workSpan == value)
                return;

            _workSpan = value;
            OnPropertyChanged(nameof(WorkSpan));
        }
    }

    public bool IsFinished
    {
        get => _isFinished;
        private set
        {
            if (_isFinished != value)
            {
                _isFinished = value;
                OnPropertyChanged(nameof(IsUnderWay));
                OnPropertyChanged(nameof(IsFinished));
            }
        }
    }

    /// <summary>
    /// Drives whether the report menu item is enabled.
    /// </summary>
    public bool IsUnderWay => IsStarted && !IsFinished;

    public bool CanCompleteCurrentStep
    {
        get => _canCompleteCurrentStep;
        private set
        {
            if (_canCompleteCurrentStep != value)
            {
                _canCompleteCurrentStep = value;
                OnPropertyChanged(nameof(CanCompleteCurrentStep));
            }
        }
    }

    private ICommand UpdateContentCommand { get; }

    public void ToggleCatalog()
    {
        SideScreen.TogglePanel(_catalogScreen);
    }

    /// <summary>
    /// Editing is refused once a form has started. After the editor saves changes, the user is
    /// asked whether to reload now. Reloading reruns CanChangeDocIdAsync, which re-parses the
    /// content.
    /// </summary>
    private async void UpdateContent()
    {
        if (IsStarted)
        {
            ShowToastError("Невозможно редактировать бланк переключений после начала работы");
            return;
        }

        var document = new DocumentDto
        {
            Id = DocumentId,
            Name = DocumentName,
            DocType = DocType
        };

        try
        {
            ShowToast("Открывается редактор, вы можете продолжать работу с документом");
            var result = await DocumentHelper.Create(DocType).UpdateContent(document, true);

            if (result)
            {
                // When the document is being disposed, the short-circuit skips the dialog and
                // nothing is reloaded.
                var userConfirm = !InDisposing && await this.GetRelevantModalService().ConfirmAsync(new ConfirmDialogOptions
                {
                    Content = "Изменения записаны в базу, обновить содержимое сейчас?",
                    OkButtonContent = "Обновить сейчас",
                    CancelButtonContent = "Обновлю самостоятельно позже"
                });

                if (userConfirm)
                    ReloadDocument();
            }
            else
                ShowToast("Файл не изменен");
        }
        catch (Exception ex)
        {
            ShowToastError(ex.Message);
        }
    }

    private async void OpenReport()
    {
        var formLog = await FindFormLog();
        if (formLog == null)
            return;

        await _shell.OpenSwitchFormReportInNewTab(formLog.Id);
    }

    /// <summary>
    /// Finds the log entry to report on. With no logs it shows a toast and returns null, and with
    /// exactly one it returns that log. With more, the user picks from a list keyed by index;
    /// cancelling returns null.
    /// </summary>
    private async Task<SwitchFormLogDto?> FindFormLog()
    {
        var logs = await _dbService.GetSwitchFormLogs(DocumentId);
        switch (logs.Count)
        {
            case 0:
                ShowToast("История переключений по данному бланку отсутствует");
                return null;
            case 1:
                return logs.First();
            default:
                var logsDictionary = new Dictionary<int, string>();
                logs.ForEach((log, idx) => logsDictionary.Add(idx,
                    $"Переключение: {log.StartTime}; производил: {log.Operator}"));

                int selectedIdx = -1;
                if (!await this.GetRelevantModalService().TrySelectAsync(
                        result => selectedIdx = result,
                        new SelectDialogOptions
                        {
                            Title = "Выбор переключения",
                            Content = "Список выполненных переключений:",
                            OkButtonContent = "Открыть отчет",
                            Values = logsDictionary
                        }))
                    return null;

                // An index still at -1 yields null rather than an exception.
                return logs.ElementAtOrDefault(selectedIdx);
        }
    }

    public override void ApplyNormalDialogSize()
    {
        SetDefaultOverviewSize();
    }

    protected override ICustomTools CreateToolsForExportToWorkspaceBar() => new SwitchFormTools(this);

    /// <summary>
    /// The enabled states are computed when the menu is collected, from the current IsUnderWay and
    /// IsStarted values.
    /// </summary>
    public override IList<ItemBase> CollectToolMenu()
    {
        return new List<ItemBase>
        {
            new CommandItem
            {
                DisplayName = "Открыть отчет по переключениям",
                Command = OpenReportCommand,
                BelbenoGlyph = 's',
                IsEnabled = !IsUnderWay
            },
            new SeparatorItem(),
            new CommandItem
            {
                DisplayName = "Редактировать бланк",
                Command = UpdateContentCommand,
                BelbenoGlyph = 'L',
                IsEnabled = !IsStarted
            },
        };
    }

    private ICommand OpenReportCommand { get; }

    private readonly SideScreenItem _catalogScreen;

    /// <summary>
    /// Steps and Conditions are bindable for the UI. Statuses and Analogs are plain lists that the
    /// parser fills and each poll updates.
    /// </summary>
    public IObservableCollection<SwitchFormStep> Steps { get; } = new BindableCollection<SwitchFormStep>();
    public List<TmStatus> Statuses { get; } = new();
    public List<TmAnalog> Analogs { get; } = new();
    public IObservableCollection<SwitchFormCondition> Conditions { get; } = new BindableCollection<SwitchFormCondition>();
    public IObservableCollection<TmControlScriptCondition> TelecontrolScriptConditions { get; } = new BindableCollection<TmControlScriptCondition>();

    /// <summary>
    /// Reloads through the same load path with a new VarKey built from the current id; the returned
    /// task is discarded.
    /// </summary>
    private void ReloadDocument()
    {
        _ = TryChangeDocIdAsync(new VarKey(DocumentId), null);
    }

    private Guid _documentId;
    private string? _documentName;
    private UpdateService? _updateService;
    private readonly IInfrastructure _infr;
    private readonly IOikDataApi _api;
    private readonly IShell _shell;
    private readonly DbService _dbService;
    private readonly ITmTelecontrolService _tmTelecontrolService;
    private bool _isBusy;
    private string? _loadErrorMessage;
    private bool _isContainerVisible;
    private Guid _formId;
    private string? _operator;
    private string? _inspector;
    private bool _isStarted;
    private SwitchFormStep? _currentStep;
    private DateTime? _startTime;
    private DateTime? _endTime;
    private TimeSpan? _workSpan;
    private bool _isFinished;
    private bool _canCompleteCurrentStep;
    /// <summary>
    /// Set only after a successful command and reset whenever a SWITCH step becomes active.
    /// </summary>
    private bool _wasTelecontrolCommandDone;
}
