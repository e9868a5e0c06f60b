/*
 * Handles navigation and edit-mode actions for a scheme document. Navigation requests open pages,
 * other documents, map placemarks, hyperlink targets or external processes through the shell
 * service, reporting bad ids or failures as error toasts. Topology traces are requested from the
 * message-queue service and passed to the shell for display. In edit mode, event-aggregator
 * messages put the view model into quick-binding mode with one address, an address list or a
 * parent Tob. A left click on the selected element then adds or removes bindings through the
 * bindings service, followed by ReloadBindings to refresh the scene. Legacy Modus bindings can be
 * converted by reading the stored scheme JSON and writing bindings element by element.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Services;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
  public sealed partial class SchemeDocumentViewModel : Document, ISchemeDocument, ISchemeSvgCimDocument
  {
    /// <summary>
    /// Switches page by reopening this same document in the current tab with a new SchemeContext
    /// rather than changing the page in place, carrying IsEditMode over so the mode survives the
    /// reopen; asking for the page already shown does nothing.
    /// </summary>
    public void OpenSchemePage(int pageId)
    {
      if (PageId == pageId)
        return;

      _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), DocumentId, DocumentType.Scheme, documentContext: new SchemeContext { PageId = pageId, IsEditMode = IsEditMode });
    }

    /// <summary>
    /// Opens a linked document in the current tab. The incoming pageId is reduced by one before it
    /// goes into SchemeContext, so a link page of 3 becomes PageId 2, and an element name without a
    /// page gives PageId 0. A string that is not a GUID stops with an error toast before the shell
    /// is called.
    /// </summary>
    private async Task OpenDocumentInThisTab(string documentId, int? pageId, string elementName)
    {
      if (!Guid.TryParse(documentId, out var documentGuid))
      {
        ShowToastError("Некорректный идентификатор документа");
        return;
      }

      // A context is built only when there is a page or element to target; otherwise the shell
      // overload without a context is used.
      if (!string.IsNullOrEmpty(elementName) || pageId != null)
      {
        var success = await _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), documentGuid, DocumentType.Undefined, new SchemeContext
        {
          PageId = pageId.HasValue ? pageId.Value - 1 : 0,
          ElementNameToHighlight = elementName
        });
        // A false result from the shell is reported to the user as a document that was not found
        // in the database.
        if (!success)
          ShowToastError("Ошибка: документ не найден в базе");
        return;
      }

      {
        var success = await _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), documentGuid, DocumentType.Undefined);
        if (!success)
          ShowToastError("Ошибка: документ не найден в базе");
      }
    }

    /// <summary>
    /// Same flow and page conversion as OpenDocumentInThisTab, but the shell opens a new tab, so no
    /// workspace holder is passed.
    /// </summary>
    private async Task OpenDocumentInNewTab(string documentId, int? pageId, string elementName)
    {
      if (!Guid.TryParse(documentId, out var documentGuid))
      {
        ShowToastError("Некорректный идентификатор документа");
        return;
      }

      if (!string.IsNullOrEmpty(elementName) || pageId != null)
      {
        var success = await _shell.OpenDocumentInNewTab(documentGuid, DocumentType.Undefined, new SchemeContext
        {
          PageId = pageId.HasValue ? pageId.Value - 1 : 0,
          ElementNameToHighlight = elementName
        });
        if (!success)
          ShowToastError("Ошибка: документ не найден в базе");
        return;
      }

      {
        var success = await _shell.OpenDocumentInNewTab(documentGuid, DocumentType.Undefined);
        if (!success)
          ShowToastError("Ошибка: документ не найден в базе");
      }
    }

    /// <summary>
    /// Same flow again, shown in the overview through PrepareModalService, which closes any open
    /// workspace dialogs before the overview is shown.
    /// </summary>
    private async Task OpenDocumentInOverview(string documentId, int? pageId, string elementName)
    {
      if (!Guid.TryParse(documentId, out var documentGuid))
      {
        ShowToastError("Некорректный идентификатор документа");
        return;
      }

      if (!string.IsNullOrEmpty(elementName) || pageId != null)
      {
        var success = await _shell.OpenDocumentInOverview(PrepareModalService(), documentGuid, DocumentType.Undefined, new SchemeContext
        {
          PageId = pageId.HasValue ? pageId.Value - 1 : 0,
          ElementNameToHighlight = elementName
        });
        if (!success)
          ShowToastError("Ошибка: документ не найден в базе");
        return;
      }

      {
        var success = await _shell.OpenDocumentInOverview(PrepareModalService(), documentGuid, DocumentType.Undefined);
        if (!success)
          ShowToastError("Ошибка: документ не найден в базе");
      }
    }

    /// <summary>
    /// Unlike the other openers, this one always passes a SchemeContext, so with no page it still
    /// sends PageId 0 and the element name as given, even when that name is null.
    /// </summary>
    private async Task OpenDocumentWithGlobalDocId(string documentId, int? pageId, string elementName)
    {
      if (!Guid.TryParse(documentId, out var documentGuid))
      {
        ShowToastError("Некорректный идентификатор документа");
        return;
      }

      var success = await _shell.OpenDocumentWithGlobalDocId(documentGuid, DocumentType.Undefined, documentContext: new SchemeContext
      {
        PageId = pageId.HasValue ? pageId.Value - 1 : 0,
        ElementNameToHighlight = elementName
      });
      if (!success)
        ShowToastError("Ошибка: документ не найден в базе");
    }

    /// <summary>
    /// The id is validated as a GUID here, and the shell decides whether to reuse an open map tab
    /// or create a new one.
    /// </summary>
    public void OpenMapPlacemark(string mapPlacemarkId)
    {
      if (!Guid.TryParse(mapPlacemarkId, out var mapPlacemarkGuid))
      {
        ShowToastError("Некорректный идентификатор метки на карте");
        return;
      }

      _shell.OpenMapInNewOrExistingTab(mapPlacemarkGuid);
    }

    /// <summary>
    /// Resolves a hyperlink to an element of the current scene and focuses it; links with no
    /// matching element only produce an error toast.
    /// </summary>
    private void FollowHyperlink(string link)
    {
      var element = _scene.FindElementByHyperlink(link);
      if (element == null)
      {
        ShowToastError("Элемент для перехода не найден");
        return;
      }

      TryFocusOnElement(element);
    }

    /// <summary>
    /// The process string is split into a file name and an argument string, and the arguments are
    /// passed through ProcessServiceArguments before the process is started.
    /// </summary>
    public void StartProcess(string processInfo)
    {
      var (process, arguments) = ProcessUtil.SplitFilenameArguments(processInfo);
      ProcessUtil.Start(process, _infr.ProcessServiceArguments(arguments));
    }

    /// <summary>
    /// Elements without a Tob, or with a Tob that is not initialised, are ignored silently. Each
    /// trace type maps to one request keyed by the Tob's CimGuid. An unknown type throws inside the
    /// try block, so it ends in the same error toast as a failed or null server response.
    /// </summary>
    private async Task RequestTopologyTrace(SchemeModel.Element element, TmTopologyTraceType type)
    {
      if (element?.Tob == null || !element.Tob.IsInit)
        return;

      try
      {
        var traceElements = type switch
        {
          TmTopologyTraceType.VoltageSource
            => await _mqService.RequestTopologyVoltageSourceTrace(element.Tob.CimGuid),
          TmTopologyTraceType.GroundSource
            => await _mqService.RequestTopologyGroundSourceTrace(element.Tob.CimGuid),
          TmTopologyTraceType.AdjacentSection
            => await _mqService.RequestTopologyAdjacentSectionTrace(element.Tob.CimGuid),
          _ => throw new Exception("Неизвестный тип трассировки")
        };

        // A null result is turned into an exception so the shell is never asked to show a trace
        // without data.
        if (traceElements == null)
          throw new Exception("Ошибочный ответ сервера топологии");

        await _shell.OpenModelTopologyTrace(type, traceElements);
      }
      catch (Exception ex)
      {
        ShowToastError($"Ошибка: {ex.Message}");
      }
    }

    /// <summary>
    /// Closes open workspace dialogs before handing out the service, so the next dialog or overview
    /// is not shown on top of them; other modal service kinds are returned unchanged.
    /// </summary>
    public IModalService PrepareModalService()
    {
      var service = GetRelevantModalService();
      if (service is IWorkspaceModalService workspaceModalService)
        workspaceModalService.CloseDialogs();
      return service;
    }

    /// <summary>
    /// Keeps the created tools in _tools as well as returning them, so the view model can reach the
    /// same instance later.
    /// </summary>
    protected override ICustomTools CreateToolsForExportToWorkspaceBar()
    {
      _tools = new SchemeTools(this);
      return _tools;
    }

#region Быстрая привязка
    /// <summary>
    /// Setting the address also raises change notices for both derived quick-binding flags, because
    /// their getters read it.
    /// </summary>
    public TmAddr QuickBindingTmAddr
    {
      get { return _quickBindingTmAddr; }
      private set
      {
        if (_quickBindingTmAddr == value)
          return;

        _quickBindingTmAddr = value;
        OnPropertyChanged(nameof(IsQuickBindingWithExtraActive));
        OnPropertyChanged(nameof(IsQuickBindingWithoutExtraActive));
        OnPropertyChanged(nameof(QuickBindingTmAddr));
      }
    }
    /// <summary>
    /// Uses the static Equals, so assigning null over null or over a value does not throw.
    /// </summary>
    public Tob QuickBindingParentTob
    {
      get { return _quickBindingParentTob; }
      private set
      {
        if (Equals(_quickBindingParentTob, value))
          return;

        _quickBindingParentTob = value;
        OnPropertyChanged(nameof(QuickBindingParentTob));
      }
    }
    public string QuickBindingName
    {
      get { return _quickBindingName; }
      private set
      {
        if (string.Equals(_quickBindingName, value, StringComparison.Ordinal))
          return;

        _quickBindingName = value;
        OnPropertyChanged(nameof(QuickBindingName));
      }
    }

    /// <summary>Активен ли режим применения быстрой привязки</summary>
    public bool IsQuickBindingActive
    {
      // Like the address setter, it notifies both derived flags before its own name so bound views
      // re-read them.
      get { return _isQuickBindingActive; }
      private set
      {
        if (_isQuickBindingActive == value)
          return;

        _isQuickBindingActive = value;
        OnPropertyChanged(nameof(IsQuickBindingWithExtraActive));
        OnPropertyChanged(nameof(IsQuickBindingWithoutExtraActive));
        OnPropertyChanged(nameof(IsQuickBindingActive));
      }
    }

    /// <summary>
    /// True only in active mode with a Status or Measurement address, the types for which an extra
    /// binding can be chosen. For example, an Accumulator address or a parent-Tob target gives
    /// false here.
    /// </summary>
    public bool IsQuickBindingWithExtraActive
    {
      get
      {
        return
          IsQuickBindingActive &&
          QuickBindingTmAddr != null &&
          (QuickBindingTmAddr.Type == TmType.Status || QuickBindingTmAddr.Type == TmType.Measurement);
      }
    }
    /// <summary>
    /// While quick binding is active, exactly one of this flag and IsQuickBindingWithExtraActive is
    /// true; when it is inactive, both are false.
    /// </summary>
    public bool IsQuickBindingWithoutExtraActive
    {
      get
      {
        return
          IsQuickBindingActive &&
          !IsQuickBindingWithExtraActive;
      }
    }

    public bool IsUseParentForQuickBindingActive
    {
      get { return _isUseParentForQuickBindingActive; }
      private set
      {
        if (_isUseParentForQuickBindingActive == value)
          return;

        _isUseParentForQuickBindingActive = value;
        OnPropertyChanged(nameof(IsUseParentForQuickBindingActive));
      }
    }

    /// <summary>
    /// Asks the document helper whether edit/delete of this scheme validates, and succeeds only for
    /// a Valid result.
    /// </summary>
    private async Task<bool> CanEditScheme()
    {
      return await DocumentHelper
        .Create(DocumentType.Scheme)
        .Validate(DocumentId, DocumentValidationAction.EditDeleteScheme) == DocumentValidationResult.Valid;
    }

    /// <summary>
    /// Checks CanUserEditScheme, then enters edit mode by reopening the document in this tab on the
    /// current page with IsEditMode set, the same reopen pattern used for page changes.
    /// </summary>
    public async void EnterEditMode()
    {
      if (!CanUserEditScheme)
      {
        ShowToastError("Недостаточно прав");
        return;
      }
      _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), DocumentId, DocumentType.Scheme, documentContext: new SchemeContext { PageId = PageId, IsEditMode = true });
    }

    /// <summary>
    /// Leaves edit mode by reopening the document on the same page with IsEditMode false.
    /// </summary>
    public void ExitEditMode()
    {
      _shell.OpenDocumentInThisTab(TryGetWorkspaceHolder(), DocumentId, DocumentType.Scheme, documentContext: new SchemeContext { PageId = PageId, IsEditMode = false });
    }

    /// <summary>
    /// The view model subscribes to the event aggregator only while polling is active in edit mode,
    /// so the HandleAsync handlers below receive messages only then, on the UI thread.
    /// </summary>
    private void HandleOnPollingActivatedInEditMode(bool isFirst)
    {
      _eventAggregator.SubscribeOnUIThread(this);
    }
    private void HandleOnPollingDeactivatedInEditMode(bool isLast)
    {
      _eventAggregator.Unsubscribe(this);
    }

    /// <summary>
    /// Only one action runs per click, chosen in order: a quick binding takes precedence over
    /// picking a parent Tob, then a multi-select toggle, and only then the bindings editor menu.
    /// Clicks with no selected element do nothing.
    /// </summary>
    private async Task HandleCanvasMouseLeftButtonUpInEditMode(float x, float y)
    {
      x = CorrectedX(x);
      y = CorrectedY(y);

      if (IsQuickBindingActive && LastSelectedElement != null)
      {
        // The element's pseudo Tob and its current bindings are passed so the quick-binding step
        // can decide between adding and removing.
        await AddOrRemoveQuickBinding(LastSelectedElement.CreatePseudoTob(), LastSelectedElement.Bindings);
        return;
      }

      if (IsUseParentForQuickBindingActive && LastSelectedElement != null)
      {
        await UseTobForBinding(LastSelectedElement.TobOrPseudo);
        return;
      }

      if (LastSelectedElement != null && TryToggleMultiSelectedElement(LastSelectedElement))
        return;

      if (LastSelectedElement == null)
        return;
      OpenBindingsEditorContextMenu(null);
    }

    private void HandleCanvasMouseRightButtonDownInEditMode()
    {
      if (LastSelectedElement != null)
        OpenCanvasContextMenu();
    }

    private void HandleCanvasMouseMoveInEditMode()
    {
    }

    /// <summary>
    /// Shows a busy state while bindings reload, then looks the Tob up again in the refreshed
    /// scene. If the element is gone, the side screen is hidden with an error; otherwise the
    /// bindings editor receives the freshly loaded bindings.
    /// </summary>
    public async Task UpdateBindingsAndRefreshEditor(Tob tob)
    {
      IsBusy = true;
      BusyContent = "Обновляется информация о привязках";

      await ReloadBindings();
      IsBusy = false;

      var element = _scene.FindElementByTob(tob);
      if (element == null)
      {
        ShowToastError("Ошибка при обновлении информации");
        HideSideScreen();
      }
      else
      {
        _bindingsEditorDocument.SetInput(tob, element.Bindings);
      }
    }

    /// <summary>
    /// Changes only the in-memory bindings of the matching scene element; when no element matches
    /// the Tob, nothing happens.
    /// </summary>
    public void AddTechBinding(Tob tob, TobBinding binding)
    {
      _scene.FindElementByTob(tob)?.Bindings.Add(binding);
    }
    public void DeleteTechBinding(Tob tob, TobBinding binding)
    {
      _scene.FindElementByTob(tob)?.Bindings.Remove(binding);
    }

    /// <summary>
    /// Existing bindings are cleared before loading so stale ones do not remain. The canvas is
    /// redrawn, and then a deferred telemetry update is started for the newly loaded bindings.
    /// </summary>
    private async Task ReloadBindings()
    {
      _scene.ClearBindings();
      await LoadBindings(_scene);
      InvalidateCanvas();

      StartDeferredTelemetryInfoUpdate(_scene);
    }

    /// <summary>
    /// Aggregator handlers only switch the quick-binding mode and complete at once; a message
    /// carrying a null address ends the mode.
    /// </summary>
    public Task HandleAsync(EventAggregatorTmAddr ea, CancellationToken cancellationToken)
    {
      EnterQuickBindingModeTmAddr(ea.TmAddr, ea.Name);
      return Task.CompletedTask;
    }

    public Task HandleAsync(EventAggregatorTmAddrList ea, CancellationToken cancellationToken)
    {
      EnterQuickBindingModeTmAddrList(ea.TmAddrList);
      return Task.CompletedTask;
    }

    public Task HandleAsync(EventAggregatorTob ea, CancellationToken cancellationToken)
    {
      EnterQuickBindingModeParent(ea.Tob);
      return Task.CompletedTask;
    }

    /// <summary>
    /// Ignored outside edit mode. Cleanup runs first so only one kind of quick-binding target is
    /// ever set at a time; a null address leaves the mode switched off, which is how exit works.
    /// </summary>
    private void EnterQuickBindingModeTmAddr(TmAddr tmAddr, string name)
    {
      if (!IsEditMode)
        return;

      CleanupQuickBinding();
      if (tmAddr == null)
        return;

      QuickBindingTmAddr = tmAddr;
      QuickBindingName = name;
      _scene.SetTmAddrForQuickBinding(tmAddr);
      IsQuickBindingActive = true;
      InvalidateCanvas();
    }
    /// <summary>
    /// Fills the shared address list that the list branch of AddOrRemoveQuickBinding reads; the
    /// name is a fixed label because there is no single address to show.
    /// </summary>
    private void EnterQuickBindingModeTmAddrList(List<TmAddr> tmAddrList)
    {
      if (!IsEditMode)
        return;

      CleanupQuickBinding();

      QuickBindingTmAddrList.AddRange(tmAddrList);
      QuickBindingName = "Список параметров";
      _scene.SetTmAddrListForQuickBinding(tmAddrList);
      IsQuickBindingActive = true;
      InvalidateCanvas();
    }
    /// <summary>
    /// Ignored unless the scene uses parent bindings, so parent quick binding is never entered for
    /// other schemes.
    /// </summary>
    private void EnterQuickBindingModeParent(Tob parentTob)
    {
      if (!IsEditMode)
        return;

      if (!_scene.UsesParentBindings)
        return;

      CleanupQuickBinding();
      QuickBindingParentTob = parentTob;
      QuickBindingName = parentTob.NameOrDefault;
      _scene.SetTobForQuickBinding(parentTob);
      IsQuickBindingActive = true;
      InvalidateCanvas();
    }

    /// <summary>
    /// Resets the scene marks and every quick-binding target: address, parent Tob and address list.
    /// </summary>
    private void CleanupQuickBinding()
    {
      _scene.ClearQuickBinding();
      IsQuickBindingActive = false;
      QuickBindingTmAddr = null;
      QuickBindingParentTob = null;
      QuickBindingTmAddrList.Clear();
      InvalidateCanvas();
    }

    /// <summary>
    /// Exits by publishing a null-address message rather than cleaning up directly, so any
    /// subscriber to that message, including this view model through EnterQuickBindingModeTmAddr,
    /// leaves the mode.
    /// </summary>
    public void ExitQuickBindingMode()
    {
      _eventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTmAddr { TmAddr = null, Name = string.Empty });
    }

    /// <summary>
    /// Acts as a toggle. With a parent target, an existing binding to the same parent address is
    /// deleted, otherwise one is added or updated. With an address target, a binding is matched on
    /// channel, RTU, point and type. A match is deleted; otherwise the alternative modifier key
    /// chooses an extra binding over a main one.
    /// </summary>
    private async Task AddOrRemoveQuickBinding(Tob tob, IReadOnlyCollection<TobBinding> currentBindings)
    {
      if (QuickBindingParentTob != null)
      {
        var (scheme, type, obj) = QuickBindingParentTob.GetTupleInt();
        var b = currentBindings.FirstOrDefault(b => b.ParentTob?.IsAddrEqual(scheme, type, obj) == true);
        if (b != null)
        {
          await DeleteBinding(b);
          return;
        }

        await AddOrUpdateParentBinding(tob, QuickBindingParentTob);
        return;
      }

      if (QuickBindingTmAddr != null)
      {
        var (ch, rtu, point) = QuickBindingTmAddr.GetTupleShort();
        var b = currentBindings.FirstOrDefault(b => b.TmTag != null && b.TmTag.TmAddr.Equals(ch, rtu, point) && b.TmTag.Type == QuickBindingTmAddr.Type);
        if (b != null)
        {
          await DeleteBinding(b);
          return;
        }

        if (_shell.IsAlternativeModifierOn())
          await AddExtraTmBinding(tob, QuickBindingTmAddr);
        else
          await AddOrUpdateMainTmBinding(tob, QuickBindingTmAddr);
      }

      // The list branch is checked after the address branch rather than as an alternative to it,
      // and runs whenever the list is not empty.
      if (QuickBindingTmAddrList.Count > 0)
      {
        // НЕ АТОМАРНАЯ ОПЕРАЦИЯ!

        if (QuickBindingTmAddrList.Count > 25)
        {
          ShowToastError(SchemeBindingsService.TooManyTmBindingsMessage);
          return;
        }

        // Key 0 offers automatic typing; each allowed status type is added under its integer enum
        // value with its description as the label.
        var allowedTypes = new Dictionary<int, string>
        {
          { 0, "Автоматически" }
        };
        SchemeBindingsService.AllowedTmStatusTypes.ForEach((t, _) => allowedTypes.Add((int)t, t.GetDescription()));

        var selectedTypeIdx = 0;
        // Cancelling the type dialog leaves all bindings unchanged.
        if (!await PrepareModalService().TrySelectAsync(
          result => selectedTypeIdx = result, new SelectDialogOptions
          {
            Title = "Выбор типа",
            Content = "Выберите тип привязок",
            OkButtonContent = "Выбрать тип привязок",
            Values = allowedTypes
          }))
        {
          return;
        }

        // A chosen key that is not an allowed status type, such as 0 for automatic, becomes
        // Undefined.
        var selectedType = (TobBindingType)selectedTypeIdx;
        if (!SchemeBindingsService.AllowedTmStatusTypes.Contains(selectedType))
          selectedType = TobBindingType.Undefined;

        // Each address is added separately; failures are counted out rather than rolled back, and
        // the scene reloads once after the loop rather than once per address.
        int addedCount = 0;
        foreach (var tmAddr in QuickBindingTmAddrList)
        {
          var success = await _schemeBindingsService.AddExtraTmBinding(tob, tmAddr, 0, selectedType);
          if (success)
            addedCount++;
        }

        await ReloadBindings();
        ShowToast($"Всего добавлено привязок: {addedCount}");
      }
    }

    /// <summary>
    /// Reloads and toasts only on success; a failure returns false without a toast here.
    /// </summary>
    private async Task<bool> AddOrUpdateMainTmBinding(Tob tob, TmAddr tmAddr)
    {
      var success = await _schemeBindingsService.AddOrUpdateMainTmBinding(tob, tmAddr, 0);
      if (!success)
        return false;

      await ReloadBindings();
      ShowToast("Привязка добавлена");
      return true;
    }

    private async Task<bool> AddExtraTmBinding(Tob tob, TmAddr tmAddr)
    {
      var success = await _schemeBindingsService.AddExtraTmBinding(tob, tmAddr, 0, TobBindingType.Undefined);
      if (!success)
        return false;

      await ReloadBindings();
      ShowToast("Привязка добавлена");
      return true;
    }

    /// <summary>
    /// Same success-only reload and toast as the TmAddr helpers, but for a parent Tob binding.
    /// </summary>
    private async Task AddOrUpdateParentBinding(Tob tob, Tob parentTob)
    {
      var success = await _schemeBindingsService.AddOrUpdateParentBinding(tob, parentTob);
      if (!success)
        return;

      await ReloadBindings();
      ShowToast("Привязка добавлена");  
    }

    /// <summary>
    /// Deletes through the bindings service and reloads the scene only if the deletion succeeded.
    /// </summary>
    private async Task DeleteBinding(TobBinding binding)
    {
      var success = await _schemeBindingsService.DeleteBinding(binding);
      if (!success)
        return;

      await ReloadBindings();
      ShowToast("Привязка удалена");
    }

    /// <summary>
    /// Publishes the element's Tob on the aggregator; while subscribed, this view model receives it
    /// too and enters parent quick-binding mode if the scene uses parent bindings.
    /// </summary>
    private async Task UseTobForBinding(Tob tob)
    {
      await _eventAggregator.PublishOnBackgroundThreadAsync(new EventAggregatorTob { Tob = tob });
      ShowToast("Адрес будет использован для привязки на схеме");
    }

    /// <summary>
    /// Only stores the flag; the click handler reads it to decide whether a click picks a parent
    /// Tob.
    /// </summary>
    private void ToggleQuickParentBindingMode(bool isActive)
    {
      IsUseParentForQuickBindingActive = isActive;
    }

    /// <summary>
    /// Each highlight toggle stores its flag in the scene and redraws, because drawing reads these
    /// flags.
    /// </summary>
    private void ToggleHighlightExtraBinding(bool isActive)
    {
      _scene.SetIsHighlightExtraBindingActive(isActive);
      InvalidateCanvas();
    }

    private void ToggleHighlightMainStatusBinding(bool isActive)
    {
      _scene.SetIsHighlightMainStatusBindingActive(isActive);
      InvalidateCanvas();
    }

    private void ToggleHighlightMainAnalogBinding(bool isActive)
    {
      _scene.SetIsHighlightMainAnalogBindingActive(isActive);
      InvalidateCanvas();
    }

    private void ToggleHighlightParentBinding(bool isActive)
    {
      _scene.SetIsHighlightParentBindingActive(isActive);
      InvalidateCanvas();
    }

    private void ToggleHighlightPermittedGrounds(bool isActive)
    {
      _scene.SetIsHighlightPermittedGroundActive(isActive);
      InvalidateCanvas();
    }
    #endregion

    #region Конвертация модусных привязок
    /// <summary>
    /// Asks for confirmation, deletes the scheme's main, parent and link bindings, and announces
    /// the removal only if any were deleted. It then walks pages, types and elements of the stored
    /// scheme JSON and writes new bindings. It returns false only when the user declines, and true
    /// after a completed run.
    /// </summary>
    private async Task<bool> ConvertDeprecatedModusBindings()
    {
      var confirmation = await AppBaseNs.Interfaces.DialogExtensions.ConfirmAsync(GetRelevantModalService(), "Подтвердите конвертацию привязок Модус. Имеющиеся основные привязки сигналов, измерений, элементов модели и переходов будут удалены!", "Выполнить конвертацию");
      if (!confirmation)
        return false;

      IsBusy = true;
      BusyContent = "Выполняется конвертация привязок...";

      var count = await _infr.DbService.DeleteSchemeMainParentLinksBindings(SchemeId);
      if (count > 0)
        await _mqService.PublishBindingRemovedBeforeAddedFromModus(SchemeId, DocumentName);

      var backup = await _infr.DbService.GetSchemeIdAndJson(DocumentId);
      var schemeJson = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonScheme>(backup.Item2);
      var foundBindings = false;
      foreach (var page in schemeJson.Pages)
      {
        // A page with no flags is treated as 0, so its elements never get parent bindings.
        var flags = (SchemeFlags)page.Flags.GetValueOrDefault();
        foreach (var type in page.Types)
        {
          var typeId = type.Id;
          foreach (var jsonElement in type.I)
          {
            // Elements without an integer Id are skipped. Each element's Tob is built from the
            // scheme id, its type id and that Id.
            if (jsonElement.Id is int objId)
            {
              // Status, measurement, accumulator and parent bindings exclude one another by this
              // order: if the Ts text parses, Ti, Tii and Tob are not considered for that element.
              if (TmAddr.TryParse(jsonElement.Ts, out var tsAddr, TmType.Status))
              {
                var tob = new Tob(SchemeId, typeId, objId);
                await AddDeprecatedModusMainTmBinding(tob, tsAddr, TobBindingType.SchemeModusStatus);
                foundBindings = true;
              }
              else if (TmAddr.TryParse(jsonElement.Ti, out var tiAddr, TmType.Measurement))
              {
                var tob = new Tob(SchemeId, typeId, objId);
                await AddDeprecatedModusMainTmBinding(tob, tiAddr, TobBindingType.SchemeModusMeasurement);
                foundBindings = true;
              }
              else if (TmAddr.TryParse(jsonElement.Tii, out var tiiAddr, TmType.Accumulator))
              {
                var tob = new Tob(SchemeId, typeId, objId);
                await AddDeprecatedModusMainTmBinding(tob, tiiAddr, TobBindingType.SchemeModusAccumulatorMeasurement);
                foundBindings = true;
              }
              else if (flags.HasFlag(SchemeFlags.IsNewStyleSchemeMdi) && Tob.TryParse(jsonElement.Tob, out var parentTob))
              {
                var tob = new Tob(SchemeId, typeId, objId);
                await AddDeprecatedModusParentBinding(tob, parentTob);
                foundBindings = true;
              }

              // A hyperlink and an active zone are converted independently of the binding chosen
              // above, so one element can yield several bindings.
              if (!string.IsNullOrEmpty(jsonElement.Link))
              {
                var tob = new Tob(SchemeId, typeId, objId);
                await AddDeprecatedModusHyperlinkBinding(tob, jsonElement.Link);
                foundBindings = true;
              }

              // An active zone counts toward foundBindings only when its helper reports success.
              if (!string.IsNullOrEmpty(jsonElement.AZone))
              {
                var tob = new Tob(SchemeId, typeId, objId);
                var result = await AddDeprecatedModusActiveZoneBinding(tob, jsonElement.AZone);
                if (result)
                  foundBindings = true;
              }
            }
          }
        }
      }

      // The added-bindings notice goes out only when at least one binding was written.
      if (foundBindings)
        await _infr.MqService.PublishBindingAddedFromModus(SchemeId, DocumentName);

      IsBusy = false;
      await ReloadBindings();
      ShowToast("Конвертация привязок выполнена");
      return true;
    }

    /// <summary>
    /// Writes the binding straight through the database service rather than the bindings service;
    /// the caller reloads the scene once after the whole conversion.
    /// </summary>
    private async Task AddDeprecatedModusMainTmBinding(Tob tob, TmAddr tmAddr, TobBindingType bindingType)
    {
      await _infr.DbService.AddTmBinding(tob, tmAddr, bindingType, 0);
    }
    #endregion
  }
}
