/*
 * Keeps the element's full binding list in one field and fills the shown collection from it, with
 * only technical parameters shown when the tech-only mode is on. The scheme first calls SetOwner,
 * then SetInput, and in tech-only mode SetTechParamsOnly after that; later reloads call SetInput
 * alone. Most edits open a modal editor through the owner, save through the bindings service, then
 * ask the owner to reload, which comes back through SetInput. Technical parameters skip the
 * reload: they are added to or removed from the owner's element and the local list directly.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor;

using System.ComponentModel.Composition;
using System.Text.Json;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Caliburn.Micro;
using Interfaces;
using Services;

/// <summary>
/// Side-panel editor of one element's bindings (108): lists them, adds and edits technical
/// parameters and the special bindings (program, script, map placemark, video) through their
/// editor dialogs, deletes them, and copies them to / pastes them from the clipboard
/// (<see cref="BindingsClipboard"/>). Every change goes through <see cref="SchemeBindingsService"/>
/// and the scheme then reloads its bindings and hands them back through <see cref="SetInput"/>.
/// </summary>
[RegularDocument(FactoryId = FactoryIds.SchemeBindingsEditor, DocumentType = typeof(ISchemeBindingsEditorDocument), FactoryName = "Редактор привязок")]
[Export(typeof(ISchemeBindingsEditorDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeBindingsEditorDocumentViewModel : Document, ISchemeBindingsEditorDocument
{
    /// <summary>
    /// Infrastructure used to build the editor dialogs by IoC and, in the partial scheme class, to
    /// read placard types and the database.
    /// </summary>
    private readonly IInfrastructure _infr;
    /// <summary>
    /// Performs every save and delete; it gets the same owner as this editor in SetOwner.
    /// </summary>
    private readonly SchemeBindingsService _bindingsService;
    /// <summary>
    /// Scheme that opened the editor; it shows modals and toasts and reloads bindings, so it must
    /// be set before any command runs.
    /// </summary>
    private ISchemeDocument _owner;
    /// <summary>
    /// Full list of the element's bindings, whatever is shown; NextOrderIx, the tech-only filter
    /// and the clipboard copy all read this, not Bindings.
    /// </summary>
    private List<TobBinding> _allBindings = [];
    private bool _isTechParamsOnlyMode;

    /// <summary>Element whose bindings are shown.</summary>
    public Tob Tob { get; private set; }

    /// <summary>
    /// Bound view of the bindings, rebuilt by ShowBindings from the full list.
    /// </summary>
    public IObservableCollection<TobBinding> Bindings { get; } = new BindableCollection<TobBinding>();

    public bool IsTechParamsOnlyMode
    {
        get => _isTechParamsOnlyMode;
        private set
        {
            // Equal values return early so no property-change event fires when the mode does not
            // change.
            if (_isTechParamsOnlyMode == value)
                return;
            _isTechParamsOnlyMode = value;
            NotifyOfPropertyChange(nameof(IsTechParamsOnlyMode));
        }
    }

    /// <summary>
    /// Counts only the shown bindings, so in tech-only mode it is true only when technical
    /// parameters exist.
    /// </summary>
    public bool HasAnyBindings => Bindings.Count > 0;

    [ImportingConstructor]
    public SchemeBindingsEditorDocumentViewModel(IInfrastructure infr, SchemeBindingsService bindingsService)
    {
        _infr = infr;
        _bindingsService = bindingsService;
        DisplayName = "Привязки";
    }

    /// <summary>
    /// The scheme sets its owner each time it opens the editor (and calls <see cref="SetTechParamsOnly"/>
    /// after the input when it opens the technical parameters alone), so the editor shows every
    /// binding again here; a refresh after an edit passes only a new input and keeps the mode.
    /// </summary>
    public ISchemeBindingsEditorDocument SetOwner(ISchemeDocument owner)
    {
        // The service needs the owner too, to update the scheme's element when it saves.
        _owner = owner;
        _bindingsService.SetOwner(owner);
        // Each new opening starts in full mode, whatever mode the editor was in before.
        IsTechParamsOnlyMode = false;
        DisplayName = "Привязки";
        return this;
    }

    public ISchemeBindingsEditorDocument SetInput(Tob tob, IEnumerable<TobBinding> bindings)
    {
        Tob = tob;
        // A null input gives an empty list; ToList makes a new list, so later local adds and
        // removes do not touch the caller's sequence.
        _allBindings = bindings?.ToList() ?? [];
        // Tob has a private setter with no notification of its own, so the change is raised here.
        NotifyOfPropertyChange(nameof(Tob));
        ShowBindings();
        return this;
    }

    public ISchemeBindingsEditorDocument SetTechParamsOnly()
    {
        IsTechParamsOnlyMode = true;
        // Only the title and the filter change; the full list stays as it is.
        DisplayName = "Технические параметры";
        ShowBindings();
        return this;
    }

    private void ShowBindings()
    {
        // Clearing and refilling keeps the same collection instance that the view is bound to.
        Bindings.Clear();
        Bindings.AddRange(IsTechParamsOnlyMode
            ? _allBindings.Where(b => b.BindingType == TobBindingType.TechInfo)
            : _allBindings);
        // HasAnyBindings is computed from Bindings, so it is announced after the refill.
        NotifyOfPropertyChange(nameof(HasAnyBindings));
    }

    /// <summary>
    /// New bindings go one past the highest order index of all bindings, not just the shown ones;
    /// with indices 0, 3 and 5 the result is 6, and with no bindings it is 0.
    /// </summary>
    private int NextOrderIx => _allBindings.Count == 0 ? 0 : _allBindings.Max(b => b.OrderIx) + 1;

    /// <summary>
    /// The owner reloads from storage and calls SetInput back, which replaces the full list and
    /// keeps the current mode.
    /// </summary>
    private async Task ReloadBindings() => await _owner.UpdateBindingsAndRefreshEditor(Tob);

    #region Технические параметры

    public async void AddTechBinding()
    {
        var doc = _infr.MakeDocumentByIoC<ISchemeTechBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Add;
        // A cancelled dialog returns false, so nothing is saved.
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Добавление технического параметра"))
            return;

        // The new binding goes into the scheme's element and this list as it is, with no reload.
        var binding = await _bindingsService.AddTechBindingAndFetchIt(Tob, doc.Name, doc.Value, NextOrderIx);
        // A null result means the service did not add the binding, so nothing changes locally and
        // no toast is shown.
        if (binding == null)
            return;
        // The scheme's element gets the binding first, then this list, so both show it without a
        // round trip.
        _owner.AddTechBinding(Tob, binding);
        _allBindings.Add(binding);
        ShowBindings();
        _owner.ShowToast("Привязка добавлена");
    }

    public async void UpdateTechBinding(TobBinding binding)
    {
        var doc = _infr.MakeDocumentByIoC<ISchemeTechBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Update;
        doc.Name = binding.Name;
        doc.Value = binding.Value;
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Изменение технического параметра"))
            return;
        // When the name and value are unchanged, the save and reload are skipped and no toast is
        // shown.
        if (doc.Name == binding.Name && doc.Value == binding.Value)
            return;

        // A failed save leaves the list as it is and shows no toast.
        if (await _bindingsService.UpdateTechBinding(binding, doc.Name, doc.Value))
        {
            await ReloadBindings();
            _owner.ShowToast("Привязка изменена");
        }
    }

    #endregion

    #region Программы, скрипты, метки на карте, видео

    public async void AddProcessBinding()
    {
        // In tech-only mode every program, script, map and video command does nothing.
        if (IsTechParamsOnlyMode)
            return;
        var doc = _infr.MakeDocumentByIoC<ISchemeProcessBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Add;
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Добавление привязки запуска программы"))
            return;
        if (await _bindingsService.AddProcessBinding(Tob, doc.Name, doc.ProcessFilename, doc.ProcessArguments, NextOrderIx))
            await AfterAdded();
    }

    public async void UpdateProcessBinding(TobBinding binding)
    {
        if (IsTechParamsOnlyMode)
            return;
        // The stored value holds the file name and its arguments together; they are split to fill
        // the editor's two fields.
        var (filename, arguments) = ProcessUtil.SplitFilenameArguments(binding.Value);
        var doc = _infr.MakeDocumentByIoC<ISchemeProcessBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Update;
        doc.Name = binding.Name;
        doc.ProcessFilename = filename;
        doc.ProcessArguments = arguments;
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Изменение данных привязки запуска программы"))
            return;
        if (await _bindingsService.UpdateProcessBinding(binding, doc.Name, doc.ProcessFilename, doc.ProcessArguments))
            await AfterUpdated();
    }

    public async void AddScriptBinding()
    {
        if (IsTechParamsOnlyMode)
            return;
        var doc = _infr.MakeDocumentByIoC<ISchemeScriptBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Add;
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Добавление привязки скрипта"))
            return;
        if (await _bindingsService.AddScriptBinding(Tob, doc.Name, doc.FunctionName, doc.Arguments, NextOrderIx))
            await AfterAdded();
    }

    public async void UpdateScriptBinding(TobBinding binding)
    {
        if (IsTechParamsOnlyMode)
            return;
        // The stored value holds the function name and its arguments together; the split gives the
        // name and a list of arguments.
        var (functionName, arguments) = CalcScriptUtil.SplitFunctionArguments(binding.Value);
        var doc = _infr.MakeDocumentByIoC<ISchemeScriptBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Update;
        doc.Name = binding.Name;
        doc.FunctionName = functionName;
        // The editor holds a fixed number of argument boxes; the stored arguments fill them in order.
        for (var i = 0; i < doc.Arguments.Length && i < arguments.Count; i++)
            doc.Arguments[i] = arguments[i]?.ToString();
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Изменение данных привязки скрипта"))
            return;
        if (await _bindingsService.UpdateScriptBinding(binding, doc.Name, doc.FunctionName, doc.Arguments))
            await AfterUpdated();
    }

    public async void AddMapBinding()
    {
        if (IsTechParamsOnlyMode)
            return;
        var doc = _infr.MakeDocumentByIoC<ISchemeMapBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Add;
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Добавление привязки метки на карте"))
            return;
        if (await _bindingsService.AddMapBinding(Tob, doc.Name, doc.PlacemarkId, NextOrderIx))
            await AfterAdded();
    }

    public async void UpdateMapBinding(TobBinding binding)
    {
        if (IsTechParamsOnlyMode)
            return;
        var doc = _infr.MakeDocumentByIoC<ISchemeMapBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Update;
        doc.Name = binding.Name;
        // The placemark id is kept as the binding's value as it stands, with no splitting.
        doc.PlacemarkId = binding.Value;
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Изменение данных привязки метки на карте"))
            return;
        if (await _bindingsService.UpdateMapBinding(binding, doc.Name, doc.PlacemarkId))
            await AfterUpdated();
    }

    public async void AddVideoBinding()
    {
        if (IsTechParamsOnlyMode)
            return;
        var doc = _infr.MakeDocumentByIoC<ISchemeVideoBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Add;
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Добавление привязки видео"))
            return;
        if (await _bindingsService.AddVideoBinding(Tob, doc.Name, doc.Uri, NextOrderIx))
            await AfterAdded();
    }

    public async void UpdateVideoBinding(TobBinding binding)
    {
        if (IsTechParamsOnlyMode)
            return;
        var doc = _infr.MakeDocumentByIoC<ISchemeVideoBindingEditor>();
        doc.Mode = SchemeSpecialBindingEditorMode.Update;
        doc.Name = binding.Name;
        // The video address is kept as the binding's value as it stands.
        doc.Uri = binding.Value;
        if (!await _owner.PrepareModalService().ShowAsync(doc, "Изменение данных привязки видео"))
            return;
        if (await _bindingsService.UpdateVideoBinding(binding, doc.Name, doc.Uri))
            await AfterUpdated();
    }

    /// <summary>The list's edit button: opens the editor that fits the binding's type.</summary>
    public void UpdateBinding(TobBinding binding)
    {
        // A null binding, or a type with no case here such as a telemetry or parent binding,
        // matches no case and nothing opens.
        switch (binding?.BindingType)
        {
            case TobBindingType.TechInfo:
                UpdateTechBinding(binding);
                break;
            case TobBindingType.Process or TobBindingType.ProcessArguments or TobBindingType.ProcessTemplated:
                UpdateProcessBinding(binding);
                break;
            case TobBindingType.ExternalJScript or TobBindingType.ExternalJScriptMagicBrackets
                or TobBindingType.JScript or TobBindingType.ExternalJScriptCustomHost:
                UpdateScriptBinding(binding);
                break;
            case TobBindingType.MapPlacemark or TobBindingType.MapPlacemarkCircle or TobBindingType.MapPlacemarkVoronoy:
                UpdateMapBinding(binding);
                break;
            case TobBindingType.VideoHls or TobBindingType.VideoRtsp or TobBindingType.VideoVlc:
                UpdateVideoBinding(binding);
                break;
        }
    }

    /// <summary>
    /// Shared ending for successful adds of the special types: reload through the owner, then
    /// confirm.
    /// </summary>
    private async Task AfterAdded()
    {
        await ReloadBindings();
        _owner.ShowToast("Привязка добавлена");
    }

    private async Task AfterUpdated()
    {
        await ReloadBindings();
        _owner.ShowToast("Привязка изменена");
    }

    #endregion

    #region Удаление

    /// <summary>
    /// A technical parameter leaves the element and this list at once; any other binding makes the
    /// scheme reload its bindings.
    /// </summary>
    public async void DeleteBinding(TobBinding binding)
    {
        if (binding == null)
            return;
        // The dialog shows Name, or NameToDisplay when Name is null.
        if (!await _owner.PrepareModalService().ConfirmAsync($"Подтвердите удаление привязки \"{binding.Name ?? binding.NameToDisplay}\"", "Удалить"))
            return;
        // When the delete fails, the function returns with no change and no toast.
        if (!await _bindingsService.DeleteBinding(binding))
            return;

        if (binding.BindingType == TobBindingType.TechInfo)
        {
            // Technical parameters are removed from the owner's element and from the local list
            // without a reload, as with adding them.
            _owner.DeleteTechBinding(Tob, binding);
            _allBindings.Remove(binding);
            ShowBindings();
        }
        else
        {
            await ReloadBindings();
        }
        _owner.ShowToast("Привязка удалена");
    }

    public async void DeleteAllBindings()
    {
        // Both this and the clipboard copy are off in tech-only mode and when nothing is shown.
        if (IsTechParamsOnlyMode || !HasAnyBindings)
            return;
        if (!await _owner.PrepareModalService().ConfirmAsync("Подтвердите удаление всех привязок с элемента", "Удалить все привязки"))
            return;
        // The count shown in the toast is the number the service reports; the reload runs whatever
        // that number is.
        var count = await _bindingsService.DeleteAllElementBindings(Tob);
        await ReloadBindings();
        _owner.ShowToast($"Привязки (всего {count}) удалены");
    }

    #endregion

    #region Буфер обмена

    public void CopyToClipboardAllBindings()
    {
        if (IsTechParamsOnlyMode || !HasAnyBindings)
            return;

        // Each binding lands in at most one group, and the first test that matches wins: a
        // telemetry tag, then a parent element, then the type groups, then a value that parses as
        // a Guid, which counts as a document. A binding that matches none is not copied.
        var clipboard = new BindingsClipboard();
        foreach (var b in _allBindings)
        {
            // Built up front for the name-and-value groups; the telemetry and parent branches do
            // not use it.
            var nameValue = new BindingsClipboardNameValue { T = b.BindingType, N = b.Name, V = b.Value };
            if (b.TmTag != null)
                clipboard.Tm.Add(new BindingsClipboardTm { T = b.BindingType, A = b.TmTag.TmAddr.ToString() });
            else if (b.ParentTob != null)
                clipboard.Parents.Add(new BindingsClipboardParent { Ps = (uint)b.ParentTob.Scheme, Pt = (ushort)b.ParentTob.Type, Po = (uint)b.ParentTob.Object });
            else if (b.BindingType == TobBindingType.TechInfo)
                clipboard.Tech.Add(nameValue);
            else if (b.BindingType is TobBindingType.TmTagList or TobBindingType.ExtraTmTagList)
                clipboard.TmLists.Add(nameValue);
            else if (b.BindingType is TobBindingType.Process or TobBindingType.ProcessArguments or TobBindingType.ProcessTemplated)
                clipboard.Processes.Add(nameValue);
            else if (b.BindingType is TobBindingType.ExternalJScript or TobBindingType.ExternalJScriptMagicBrackets
                     or TobBindingType.JScript or TobBindingType.ExternalJScriptCustomHost)
                clipboard.Scripts.Add(nameValue);
            else if (b.BindingType is TobBindingType.MapPlacemark or TobBindingType.MapPlacemarkCircle or TobBindingType.MapPlacemarkVoronoy)
                clipboard.MapPlacemarks.Add(nameValue);
            else if (b.BindingType is TobBindingType.VideoHls or TobBindingType.VideoRtsp or TobBindingType.VideoVlc)
                clipboard.Videos.Add(nameValue);
            else if (Guid.TryParse(b.Value, out _))
                clipboard.Docs.Add(nameValue);
        }

        // The groups are written to the system clipboard as JSON text, the format that
        // AddAllBindingsFromClipboard reads.
        Clipboard.SetText(JsonSerializer.Serialize(clipboard));
        _owner.ShowToast("Привязки скопированы в буфер обмена");
    }

    /// <summary>
    /// Adds every binding of the clipboard to the element; more telemetry bindings than one
    /// operation allows refuse the whole paste.
    /// </summary>
    public async void AddAllBindingsFromClipboard()
    {
        if (IsTechParamsOnlyMode)
            return;

        BindingsClipboard clipboard;
        try
        {
            // Text that is not valid JSON for this shape throws; the catch turns that into null so
            // the one error toast below covers it. The JSON literal null also yields null.
            clipboard = JsonSerializer.Deserialize<BindingsClipboard>(Clipboard.GetText());
        }
        catch (Exception)
        {
            clipboard = null;
        }
        if (clipboard == null)
        {
            _owner.ShowToastError("Неизвестный формат буфера обмена для вставки привязок");
            return;
        }
        // The limit is checked before anything is saved, so an oversized paste adds nothing at
        // all.
        if (clipboard.Tm.Count > SchemeBindingsService.MaxTmBindingsPerOperation)
        {
            _owner.ShowToastError(SchemeBindingsService.TooManyTmBindingsInClipboardMessage);
            return;
        }

        // Every pasted binding gets the same order index; with a highest index of 4, all of them
        // get 5.
        var orderIx = NextOrderIx;
        var totalAdded = 0;
        foreach (var tm in clipboard.Tm)
        {
            // An address that does not parse is skipped and not counted.
            if (!TmAddr.TryParse(tm.A, out var tmAddr))
                continue;
            // The three main telemetry types go through add-or-update, which can replace the
            // element's main binding; any other type is added as an extra binding with its copied
            // type.
            var added = tm.T is TobBindingType.MainTmStatus or TobBindingType.MainTmAnalog or TobBindingType.MainTmAccum
                ? await _bindingsService.AddOrUpdateMainTmBinding(Tob, tmAddr, orderIx)
                : await _bindingsService.AddExtraTmBinding(Tob, tmAddr, orderIx, tm.T);
            if (added) totalAdded++;
        }
        foreach (var p in clipboard.Parents)
            if (await _bindingsService.AddOrUpdateParentBinding(Tob, new Tob((int)p.Ps, p.Pt, (int)p.Po))) totalAdded++;
        foreach (var nv in clipboard.Tech)
            if (await _bindingsService.AddTechBinding(Tob, nv.N, nv.V, orderIx)) totalAdded++;
        foreach (var nv in clipboard.TmLists)
            if (await _bindingsService.AddTmTagListBinding(Tob, nv.T, nv.N, nv.V, orderIx)) totalAdded++;
        foreach (var nv in clipboard.Docs)
            if (await _bindingsService.AddDocumentBinding(Tob, nv.T, nv.N, nv.V, orderIx)) totalAdded++;
        foreach (var nv in clipboard.Processes)
        {
            // Copied program values hold the file name and arguments together, as stored, and are
            // split the same way as in the editor.
            var (filename, arguments) = ProcessUtil.SplitFilenameArguments(nv.V);
            if (await _bindingsService.AddProcessBinding(Tob, nv.N, filename, arguments, orderIx, nv.T)) totalAdded++;
        }
        foreach (var nv in clipboard.Scripts)
        {
            var (functionName, arguments) = CalcScriptUtil.SplitFunctionArguments(nv.V);
            // Script arguments are passed on as strings, with nulls kept as null.
            if (await _bindingsService.AddScriptBinding(Tob, nv.N, functionName, arguments.Select(a => a?.ToString()).ToArray(), orderIx, nv.T)) totalAdded++;
        }
        foreach (var nv in clipboard.MapPlacemarks)
            if (await _bindingsService.AddMapBinding(Tob, nv.N, nv.V, orderIx, nv.T)) totalAdded++;
        foreach (var nv in clipboard.Videos)
            if (await _bindingsService.AddVideoBinding(Tob, nv.N, nv.V, orderIx, nv.T)) totalAdded++;

        // When nothing was added, no reload runs and only the notice is shown.
        if (totalAdded == 0)
        {
            _owner.ShowToast("Не добавлено ни одной привязки");
            return;
        }
        // One reload after every add picks up all pasted bindings at once.
        await ReloadBindings();
        _owner.ShowToast($"Привязки (всего {totalAdded}) добавлены");
    }

    #endregion
}
