/*
 * Backs an editor document for operational journal templates and their parameters, stored through
 * DbService. On the first polling activation it loads templates and parameters concurrently. The
 * attached view holds the template text, and text edits are debounced for 500 ms before the parser
 * resolves which known parameters the text uses. Switching templates asks for confirmation when
 * there are unsaved edits and restores the previous selection if the user declines, guarded by
 * several reentrancy flags. Template saves, property edits and deletions write to the database,
 * record audit entries from before/after DTO snapshots and publish a message through the
 * infrastructure's MQ service, while parameter changes reload the parameter index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Util;
using Belbeno.Oik.Utils;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Documents.Documents.OperjEditor;

/// <summary>
/// Exported to MEF with a NonShared creation policy, so each import gets its own instance, and
/// registered as a document under the OperjEditor factory id.
/// </summary>
[Export(typeof(IOperjEditor))]
[PartCreationPolicy(CreationPolicy.NonShared)]
[SingletonDocument(FactoryId = FactoryIds.OperjEditor, DocumentType = typeof(IOperjEditor), FactoryName = "Редактор оперативных журналов")]
public sealed class OperjEditorViewModel : Document, IOperjEditor
{
    /// <summary>
    /// Supplies the data context used for user settings and the MQ service used to publish template
    /// changes.
    /// </summary>
    private readonly IInfrastructure _infr;
    private readonly DbService _dbService;
    /// <summary>
    /// Null until OnViewLoaded runs, and stays null if the view does not implement
    /// IOperjEditorView; the template text lives in the view, so selection and save paths return
    /// early without it.
    /// </summary>
    private IOperjEditorView? _view;

    private OperjTemplate? _selectedTemplate;
    public override PollingStartApproach PollingStartApproach => PollingStartApproach.View;

    public override bool IsSystemDocument => true;

    /// <summary>
    /// The setter notifies TemplateName, then runs OnSelectedTemplateChanged, and only then
    /// notifies SelectedTemplate. That handler is async void, so it runs synchronously up to its
    /// confirmation dialog and can assign this property again when reverting.
    /// </summary>
    public OperjTemplate? SelectedTemplate
    {
        get => _selectedTemplate;

        set
        {
            // Assigning the value already held does nothing, so restoring a selection that never
            // visibly changed raises no events and does not re-enter the change handler.
            if (Equals(_selectedTemplate, value)) return;

            _selectedTemplate = value;
            NotifyOfPropertyChange(() => TemplateName);
            OnSelectedTemplateChanged();
            NotifyOfPropertyChange(() => SelectedTemplate);
        }
    }

    public string TemplateName => SelectedTemplate?.Name ?? string.Empty;

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;

        set
        {
            if (_isBusy == value) return;

            _isBusy = value;
            NotifyOfPropertyChange(() => IsBusy);
        }
    }

    private string? _loadErrorMessage;
    public string? LoadErrorMessage
    {
        get => _loadErrorMessage;

        set
        {
            if (string.Equals(_loadErrorMessage, value, StringComparison.Ordinal)) return;

            _loadErrorMessage = value;
            NotifyOfPropertyChange(() => LoadErrorMessage);
        }
    }

    private bool _isDirty;
    /// <summary>
    /// Set by text edits, cleared by a successful save, and set from _dirtyAfterSwitch whenever a
    /// template switch is accepted.
    /// </summary>
    public bool IsDirty
    {
        get => _isDirty;

        set
        {
            if (_isDirty == value) return;

            _isDirty = value;
            NotifyOfPropertyChange(() => IsDirty);
        }
    }

    public IObservableCollection<OperjTemplate> Templates { get; } = new BindableCollection<OperjTemplate>();
    public IObservableCollection<OperjParameter> Parameters { get; } = new BindableCollection<OperjParameter>();
    /// <summary>
    /// Keyed by parameter code. When the database returns the same code twice, the first parameter
    /// is kept and later ones are dropped; this deduplicated set feeds the parser, the Parameters
    /// list and the view.
    /// </summary>
    private readonly Dictionary<string, OperjParameter> _indexedParameters = new();
    /// <summary>
    /// Holds the parameters found in the current text, refilled by PopulateTemplateParameters.
    /// </summary>
    public IObservableCollection<OperjParameter> SelectedTemplateParameters { get; } = new BindableCollection<OperjParameter>();
    public IObservableCollection<OperjParameter> OptionalTemplateParameters { get; } = new BindableCollection<OperjParameter>();

    /// <summary>
    /// Replaced on each text edit, so only the newest pending parse survives; also cancelled on a
    /// template switch and on the last polling deactivation.
    /// </summary>
    private CancellationTokenSource? _debounceCts;
    /// <summary>
    /// The last selection the user accepted, used as the target when a switch is declined.
    /// </summary>
    private OperjTemplate? _selectedTemplateBeforeChange;
    /// <summary>
    /// True while the previous selection is being restored, so the nested change handler returns
    /// without prompting again.
    /// </summary>
    private bool _isRevertingSelection;
    /// <summary>
    /// True while the unsaved-changes dialog is open; selection changes arriving in that window
    /// skip the confirmation logic.
    /// </summary>
    private bool _isChangingTemplate;
    /// <summary>
    /// True while text is pushed into the view programmatically, so HandleTemplateTextChanged does
    /// not treat it as a user edit.
    /// </summary>
    private bool _isSettingText;
    /// <summary>
    /// Set by the add methods so a freshly added, unsaved template stays dirty after it is
    /// selected; every exit of the change handler clears it again.
    /// </summary>
    private bool _dirtyAfterSwitch;
    /// <summary>
    /// DTO snapshot of the selected template as last loaded or saved, passed as the before state of
    /// update audits.
    /// </summary>
    private OperjTemplateDto? _auditTemplateBefore;

    [ImportingConstructor]
    public OperjEditorViewModel(IInfrastructure infr, DbService dbService)
    {
        _infr = infr;
        _dbService = dbService;
        DisplayName = "Редактор оперативных журналов";
    }

    /// <summary>
    /// Hands the model to the view and applies the theme from the current user's settings.
    /// </summary>
    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);

        _view = view as IOperjEditorView;
        if (_view == null) return;

        _view.OnModelLoaded(this);

        var userSettings = _infr.DataContext.GetUserSettings();
        _view.SetTheme(userSettings.ThemeId);
    }

    protected override void OnPollingActivated(bool isFirst)
    {
        // Only the first activation loads; later reactivations keep the data already in memory.
        if (isFirst)
            LoadData();
    }

    protected override void OnPollingDeactivated(bool isLast)
    {
        // On the final deactivation a pending debounced parse is cancelled so it cannot run
        // against a view that is going away.
        if (isLast)
        {
            _debounceCts?.Cancel();
            _debounceCts?.Dispose();
        }
    }

    /// <summary>
    /// Wraps the load so failures become an error message and a toast. IsBusy is reset here because
    /// LoadDataCore never reaches its own reset when it throws.
    /// </summary>
    private async void LoadData()
    {
        try
        {
            await LoadDataCore().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            IsBusy = false;
            LoadErrorMessage = $"Не удалось загрузить справочники: {ex.Message}";
            NotifyOfPropertyChange(() => LoadErrorMessage);
            ShowToastError(LoadErrorMessage);
        }
    }

    private async Task LoadDataCore()
    {
        IsBusy = true;
        // Both loads run together; ConfigureAwait(true) resumes each continuation on the captured
        // context, where the bound collections are updated.
        await Task.WhenAll(LoadTemplates(), LoadParameters()).ConfigureAwait(true);
        IsBusy = false;
    }

    private async Task LoadTemplates()
    {
        var templateDtos = await _dbService.GetOperjTemplates().ConfigureAwait(true);
        Templates.Clear();
        // The list is replaced wholesale; the current selection is not reset here.
        Templates.AddRange(templateDtos.Select(t => t.MapToEntity()).ToList());
    }

    private async Task LoadParameters()
    {
        var parameterDtos = await _dbService.GetOperjParameters().ConfigureAwait(true);
        _indexedParameters.Clear();
        // For example, two DTOs with code "A": the first is indexed and the second is skipped by
        // the ContainsKey check.
        foreach (var dto in parameterDtos.Select(p => p.MapToEntity()))
        {
            if (!_indexedParameters.ContainsKey(dto.Code))
                _indexedParameters.Add(dto.Code, dto);
        }

        Parameters.Clear();
        Parameters.AddRange(_indexedParameters.Values);
        // The view receives the same deduplicated list the parser uses.
        _view?.SetKnownParameters(_indexedParameters.Values.ToList());
    }

    /// <summary>
    /// Called on text edits. Each call cancels the previous delay, so with edits at 0, 200 and 600
    /// ms the first two parses are cancelled and a single parse runs at about 1100 ms. Cancellation
    /// is swallowed; other errors become a toast.
    /// </summary>
    public async void HandleTemplateTextChanged()
    {
        if (_isSettingText) return;
        IsDirty = true;
        _debounceCts?.Cancel();
        _debounceCts = new CancellationTokenSource();
        var token = _debounceCts.Token;

        try
        {
            await Task.Delay(500, token).ConfigureAwait(true);
            // Covers a cancellation that lands after the delay finished but before this
            // continuation ran.
            token.ThrowIfCancellationRequested();

            PopulateTemplateParameters();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            ShowToastError($"Ошибка разбора шаблона: {ex.Message}");
        }
    }

    public async void OnSelectedTemplateChanged()
    {
        // Reverts, nested changes during the dialog, and a missing view skip all switch handling,
        // but still clear the pending dirty flag.
        if (_isRevertingSelection || _isChangingTemplate || _view == null)
        {
            _dirtyAfterSwitch = false;
            return;
        }

        var newTemplate = SelectedTemplate;
        // A null selection, for example after the selected template is deleted, leaves the text
        // and parameter list as they are.
        if (newTemplate == null) return;

        _isChangingTemplate = true;
        try
        {
            // Confirmation is needed only when there are unsaved edits; a clean switch goes
            // straight through.
            if (IsDirty)
            {
                var confirmed = await GetRelevantModalService().ConfirmAsync(
                    "Подтвердите переход к другому шаблону. Несохранённые изменения будут потеряны",
                    "Перейти без сохранения");

                if (!confirmed)
                {
                    _dirtyAfterSwitch = false;
                    // The flag makes the nested handler call triggered by the setter return early
                    // while the old selection is put back.
                    _isRevertingSelection = true;
                    SelectedTemplate = _selectedTemplateBeforeChange;
                    _isRevertingSelection = false;
                    return;
                }
            }
        }
        finally
        {
            _isChangingTemplate = false;
        }

        // An accepted switch becomes the new revert target, and its DTO becomes the audit baseline
        // for the next update.
        _selectedTemplateBeforeChange = newTemplate;
        _auditTemplateBefore = newTemplate.MapToDto();
        // False for existing templates; true for a template just added locally, which has no
        // stored row yet.
        IsDirty = _dirtyAfterSwitch;
        _dirtyAfterSwitch = false;

        // Stops a pending parse of the old text; the new text is parsed right below instead.
        _debounceCts?.Cancel();

        // Only guards a text-changed callback raised synchronously from SetTemplateText, so
        // loading a template does not mark it dirty.
        _isSettingText = true;
        try
        {
            _view.SetTemplateText(newTemplate.TemplateText);
        }
        finally
        {
            _isSettingText = false;
        }
        PopulateTemplateParameters();
    }

    private void PopulateTemplateParameters()
    {
        // Reads the text currently in the view rather than template.TemplateText, and assumes
        // _view is set.
        var discovered = OperjTemplateParser.ResolveParameters(_view!.GetTemplateText(), _indexedParameters.Values.ToList());
        SelectedTemplateParameters.Clear();
        SelectedTemplateParameters.AddRange(discovered);
    }

    public async void SaveTemplate()
    {
        try
        {
            await SaveTemplateCore().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            ShowToastError($"Не удалось сохранить шаблон: {ex.Message}");
        }
    }

    private async Task SaveTemplateCore()
    {
        var template = SelectedTemplate;
        if (template is null || _view is null) return;

        {
            // The view text goes through ReplaceDescriptionsWithCodes with the known parameters,
            // and that result becomes the stored TemplateText. The model's text changes only here.
            var plainText = OperjTemplateParser.ReplaceDescriptionsWithCodes(_view.GetTemplateText(), _indexedParameters.Values.ToList());
            template.TemplateText = plainText;

            var dto = template.MapToDto();
            // A false result from the update is treated as no stored row, so the template is
            // created instead. This is how a locally added template is inserted on its first save.
            if (await _dbService.UpdateOperjTemplate(dto).ConfigureAwait(true))
            {
                await OperjAudit.AddOrWarn(
                    _dbService,
                    OperjAuditEntity.Template,
                    template.Id,
                    "template_update",
                    _auditTemplateBefore,
                    dto,
                    $"Шаблон «{template.Name}» изменён",
                    null,
                    ShowToastError).ConfigureAwait(true);

                await _infr.MqService.PublishOperjTemplateUpdated(dto).ConfigureAwait(true);
            }
            else
            {
                await _dbService.CreateOperjTemplate(dto).ConfigureAwait(true);
                await OperjAudit.AddOrWarn(
                    _dbService,
                    OperjAuditEntity.Template,
                    template.Id,
                    "template_create",
                    null,
                    dto,
                    $"Шаблон «{template.Name}» создан",
                    null,
                    ShowToastError).ConfigureAwait(true);

                await _infr.MqService.PublishOperjTemplateCreated(dto).ConfigureAwait(true);
            }
            // Moves the audit baseline to what was just saved, so the next update audit compares
            // against it.
            _auditTemplateBefore = dto;
            IsDirty = false;
            ShowToast("Шаблон сохранён");
        }
    }

    public async void AddTemplate()
    {
        try { await AddTemplateCore().ConfigureAwait(true); }
        catch (Exception ex) { ShowToastError($"Не удалось добавить шаблон: {ex.Message}"); }
    }

    private async Task AddTemplateCore()
    {
        // A null source with false builds a new template; Result is read only after the dialog is
        // confirmed.
        var editor = new OperjTemplateEditorViewModel(null, false);
        if (!await GetRelevantModalService().ShowAsync(editor))
            return;

        var newTemplate = editor.Result;
        Templates.Add(newTemplate);
        // Keeps the new template dirty once selected, since it exists only in memory until saved.
        _dirtyAfterSwitch = true;
        SelectedTemplate = newTemplate;
        ShowToast($"Шаблон «{newTemplate.Name}» добавлен — введите текст и нажмите «Сохранить»");
    }

    public async void AddTemplateFromExisting(OperjTemplate? existingTemplate)
    {
        try { await AddTemplateFromExistingCore(existingTemplate).ConfigureAwait(true); }
        catch (Exception ex) { ShowToastError($"Не удалось скопировать шаблон: {ex.Message}"); }
    }

    private async Task AddTemplateFromExistingCore(OperjTemplate? existingTemplate)
    {
        if (existingTemplate is null) return;

        // Same flow as AddTemplateCore, but the dialog is seeded from the existing template.
        var editor = new OperjTemplateEditorViewModel(existingTemplate, false);
        if (!await GetRelevantModalService().ShowAsync(editor))
            return;

        var newTemplate = editor.Result;
        Templates.Add(newTemplate);
        _dirtyAfterSwitch = true;
        SelectedTemplate = newTemplate;
        ShowToast($"Шаблон «{newTemplate.Name}» добавлен — введите текст и нажмите «Сохранить»");
    }

    public async void EditTemplateProperties(OperjTemplate? template)
    {
        try
        {
            await EditTemplatePropertiesCore(template).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            ShowToastError($"Не удалось сохранить свойства шаблона: {ex.Message}");
        }
    }

    private async Task EditTemplatePropertiesCore(OperjTemplate? template)
    {
        if (template is null) return;
        var editor = new OperjTemplateEditorViewModel(template, editProperties: true);
        if (!await GetRelevantModalService().ShowAsync(editor))
            return;

        var updated = editor.Result;
        // For the selected template the stored baseline is reused as the before state; for any
        // other template a fresh DTO is taken before its fields are overwritten below.
        var auditBefore = ReferenceEquals(template, SelectedTemplate) ? _auditTemplateBefore : template.MapToDto();
        // Only name, active flag and binding kind are copied. The text keeps its last saved or
        // loaded value, so unsaved editor text is not written by this path.
        template.Name = updated.Name;
        template.IsActive = updated.IsActive;
        template.BindingKind = updated.BindingKind;
        // Refreshes the bound list so the renamed entry redraws; TemplateName is notified in case
        // this is the selected template.
        Templates.Refresh();
        NotifyOfPropertyChange(() => TemplateName);

        var dto = template.MapToDto();
        if (await _dbService.UpdateOperjTemplate(dto).ConfigureAwait(true))
        {
            await OperjAudit.AddOrWarn(
                _dbService,
                OperjAuditEntity.Template,
                template.Id,
                "template_update",
                auditBefore,
                dto,
                $"Шаблон «{template.Name}» изменён",
                null,
                ShowToastError).ConfigureAwait(true);

            await _infr.MqService.PublishOperjTemplateUpdated(dto).ConfigureAwait(true);
        }
        else
        {
            await _dbService.CreateOperjTemplate(dto).ConfigureAwait(true);
            await OperjAudit.AddOrWarn(
                _dbService,
                OperjAuditEntity.Template,
                template.Id,
                "template_create",
                null,
                dto,
                $"Шаблон «{template.Name}» создан",
                null,
                ShowToastError).ConfigureAwait(true);

            await _infr.MqService.PublishOperjTemplateCreated(dto).ConfigureAwait(true);
        }

        // Only the selected template keeps a baseline; other templates get a fresh snapshot when
        // they are next selected.
        if (ReferenceEquals(template, SelectedTemplate))
            _auditTemplateBefore = dto;

        ShowToast($"Свойства шаблона «{template.Name}» сохранены");
    }

    public async void DeleteTemplate(OperjTemplate? template)
    {
        if (template is null) return;
        if (!await GetRelevantModalService().ConfirmAsync($"Подтвердите удаление шаблона \"{template.Name}\"", "Удалить шаблон"))
            return;

        try
        {
            // Taken before deletion and used both as the audit before state and as the published
            // payload.
            var auditTemplateBefore = template.MapToDto();

            // False means the row was already gone, for example removed by another client or never
            // saved; nothing is audited or published then, and the template is only removed locally.
            if (!await _dbService.DeleteOperjTemplate(template.Id).ConfigureAwait(true))
            {
                RemoveTemplateLocally(template);
                ShowToastError($"Шаблон «{template.Name}» уже удалён");
                return;
            }

            await OperjAudit.AddOrWarn(
                _dbService,
                OperjAuditEntity.Template,
                template.Id,
                "template_delete",
                auditTemplateBefore,
                null,
                $"Шаблон «{template.Name}» удалён",
                null,
                ShowToastError).ConfigureAwait(true);

            await _infr.MqService.PublishOperjTemplateDeleted(auditTemplateBefore).ConfigureAwait(true);

            RemoveTemplateLocally(template);

            ShowToast($"Шаблон \"{template.Name}\" удалён");
        }
        catch (Exception ex)
        {
            ShowToastError($"Не удалось удалить шаблон: {ex.Message}");
        }
    }

    /// <summary>
    /// Clearing the selection runs the change handler, which returns at its null check. IsDirty is
    /// reset because the edited template no longer exists.
    /// </summary>
    private void RemoveTemplateLocally(OperjTemplate template)
    {
        Templates.Remove(template);
        if (ReferenceEquals(SelectedTemplate, template))
        {
            SelectedTemplate = null;
            IsDirty = false;
        }
    }

    public async void AddParameter()
    {
        try { await AddParameterCore().ConfigureAwait(true); }
        catch (Exception ex) { ShowToastError($"Не удалось добавить параметр: {ex.Message}"); }
    }

    private async Task AddParameterCore()
    {
        // After a confirmed dialog the parameters are reloaded from the database, so the index,
        // the list and the view all reflect the change.
        var editor = new OperjParameterEditorViewModel(_infr, _dbService, null);
        if (await GetRelevantModalService().ShowAsync(editor))
            await LoadParameters();
    }

    public async void AddParameterFromExisting(OperjParameter? existingParameter)
    {
        try { await AddParameterFromExistingCore(existingParameter).ConfigureAwait(true); }
        catch (Exception ex) { ShowToastError($"Не удалось скопировать параметр: {ex.Message}"); }
    }

    private async Task AddParameterFromExistingCore(OperjParameter? existingParameter)
    {
        if (existingParameter is null) return;

        // Builds a seed copy with a new id and a random four-character suffix, so code "P" becomes
        // "P_" plus four characters. It is only passed to the dialog here.
        var template = new OperjParameter
        {
            Id = Guid.NewGuid(),
            Code = existingParameter.Code + "_" + StringUtil.GenerateRandomString(4),
            Description = existingParameter.Description + " " + StringUtil.GenerateRandomString(4),
            DataType = existingParameter.DataType,
            IsActive = existingParameter.IsActive,
            DefaultValueJson = existingParameter.DefaultValueJson
        };

        var editor = new OperjParameterEditorViewModel(_infr, _dbService, template);
        if (await GetRelevantModalService().ShowAsync(editor))
            await LoadParameters();
    }

    public async void CopyParameterCodeToClipboard(OperjParameter parameter)
    {
        // Doubled braces in the interpolated string produce literal braces, so code "P" is copied
        // as "{P}".
        var code = $"{{{parameter.Code}}}";
        System.Windows.Clipboard.SetText(code);
        ShowToast($"Код \"{code}\" скопирован в буфер обмена");
    }

    public async void UpdateParameter(OperjParameter? parameter)
    {
        try { await UpdateParameterCore(parameter).ConfigureAwait(true); }
        catch (Exception ex) { ShowToastError($"Не удалось изменить параметр: {ex.Message}"); }
    }

    private async Task UpdateParameterCore(OperjParameter? parameter)
    {
        if (parameter is null) return;

        // The existing parameter object itself is handed to the dialog, and parameters are
        // reloaded only if it is confirmed.
        var editor = new OperjParameterEditorViewModel(_infr, _dbService, parameter);
        if (await GetRelevantModalService().ShowAsync(editor))
        {
            await LoadParameters();
        }
    }

    public async void OpenAudit()
    {
        try
        {
            // Shows the audit history in a modal; errors opening it become a toast.
            var viewModel = new OperjReferenceAuditViewModel(_dbService);
            await GetRelevantModalService().ShowAsync(viewModel);
        }
        catch (Exception ex)
        {
            ShowToastError($"Не удалось открыть историю: {ex.Message}");
        }
    }

    public async void DeleteParameter(OperjParameter? parameter)
    {
        if (parameter == null) return;
        if (!await GetRelevantModalService().ConfirmAsync(
                $"Подтвердите удаление параметра {{{parameter.Code}}}",
                "Удалить параметр"))
            return;

        try
        {
            // False means the row was already gone; then nothing is audited and the list is not
            // reloaded.
            if (!await _dbService.DeleteOperjParameter(parameter.Id).ConfigureAwait(true))
            {
                ShowToastError($"Параметр {{{parameter.Code}}} уже удалён");
                return;
            }
            await OperjAudit.AddOrWarn(
                _dbService,
                OperjAuditEntity.Parameter,
                parameter.Id,
                "parameter_delete",
                parameter.MapToDto(),
                null,
                $"Параметр {{{parameter.Code}}} удалён",
                null,
                ShowToastError).ConfigureAwait(true);
            // Reloads so the deleted parameter leaves the index, the list and the view's known
            // parameters.
            await LoadParameters().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            ShowToastError($"Не удалось удалить параметр: {ex.Message}");
        }
    }
}
