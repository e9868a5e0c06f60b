/*
 * Handles the scheme document's canvas: mouse, touch and wheel input, panning and zooming,
 * focusing on elements, hover tooltips, PNG export and the toolbar commands. Input handlers turn
 * cursor positions into scene hits with FindSelectedElement and keep the hit in
 * LastSelectedElement, which the click, context-menu and tooltip paths then act on. Panning and
 * zooming change X, Y and Scale through the SchemeViewport helpers and the scene's visibility
 * test. Drag state (_viewDragX, _viewDragY, _isViewDragged) and the pinch flag are shared between
 * the button, move and pinch handlers, so a finished drag or pinch is not also treated as a click.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Serilog;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
  public sealed partial class SchemeDocumentViewModel : Document, ISchemeDocument
  {
    #region Commands

    private async void DeleteSchemeDefaultCoords()
    {
      // Resetting the saved default view only applies while editing; the database row is deleted
      // only after the user confirms.
      if (!IsEditMode)
        return;
      
      SchemeExtraInfo = null;
      if (!await GetRelevantModalService().ConfirmAsync("Подтвердите сброс координат и масштаба схемы по умолчанию", "Удалить"))
        return;

      await _infr.DbService.DeleteSchemeExtraInfo(DocumentId);
      ShowToast("Координаты и масштаб схемы по умолчанию сброшены");
    }

    public void OpenEventsArchive()
    {
      // Gathers the addresses of every indexed status and analog on the scene, so the archive tab
      // shows events for all signals drawn on it.
      var tmAddrs = _scene.IndexedTmStatuses.Values.Select(a => a.TmAddr)
        .Concat(_scene.IndexedTmAnalogs.Values.Select(a => a.TmAddr))
        .ToList();

      if (tmAddrs.Count == 0)
      {
        ShowToast("На схеме отсутствуют сигналы и измерения");
        return;
      }

      _shell.OpenEventsArchiveInNewTab(tmAddrs);
    }

    private void ToggleHighlightAbnormalStatuses(bool isActive)
    {
      // Each toggle only flips a scene flag; the canvas must be invalidated afterwards or the new
      // highlighting appears only on the next redraw.
      _scene.SetIsHighlightAbnormalStatusesActive(isActive);
      InvalidateCanvas();
    }

    private void ToggleHighlightNormalOffForNonGroundingStatuses(bool isActive)
    {
      _scene.SetIsHighlightNormalOffForNonGroundingStatusesActive(isActive);
      InvalidateCanvas();
    }

    private void ToggleOutputDebugInformation(bool isActive)
    {
      _scene.SetIsOutputDebugInformation(isActive);
      InvalidateCanvas();
    }

    private void HighlightTopologyTrace()
    {
      var traces = _infr.Shell.ModelTopologyTraces;
      // The element ids of all traces are flattened into one list; with no traces the old
      // highlight is cleared rather than left on screen.
      if (!traces.IsNullOrEmpty())
        _scene?.SetTopologyTraceElementsToHighlight(traces.SelectMany(trace => trace.Equipment).Select(eq => eq.Id).ToList());
      else
        _scene?.ClearTopologyTraceElementsToHighlight();
      InvalidateCanvas();
    }

    private void OpenScenePngFileCustomCommand()
    {
      // Only works in view mode and only when a custom command text is configured.
      if (IsEditMode)
        return;
      if (string.IsNullOrEmpty(_openPngCustomCommandText))
        return;
      
      // The PNG goes into the documents folder, named after the document with spaces turned into
      // underscores, e.g. "Main scheme" becomes "Main_scheme.png", and is painted at offset 0,0
      // and scale 1.
      var filename = Path.Combine(_infr.EnsureDocumentsPath(), DocumentName.Replace(" ", "_") + ".png");
      using (var stream = File.OpenWrite(filename))
        _scene.PaintToStream(stream, 0, 0, 1);
      
      try
      {
        // The external command gets the path of the fresh PNG as its argument; a failure to start
        // it is shown as an error toast instead of being thrown.
        ProcessUtil.Start(_openPngCustomCommandText, filename);
        ShowToast("Команда выполнена");
      }
      catch (Exception e)
      {
        ShowToastError("Ошибка команды: " + e.Message);
      }
    }

    private async void SaveSceneToFile()
    {
      if (IsEditMode)
        return;

      if (!_infr.TryGetSaveFileName("png", "Png|*.png", DocumentName, out var filename))
        return;

      // A scene under 10000 in both dimensions is written as one image; if either side reaches
      // 10000 it is split into tiles.
      if (_scene.SizeX < 10000 && _scene.SizeY < 10000)
      {
        SaveSmallSceneToFile(filename);
        return;
      }

      await SaveBigSceneToFile(filename);
    }

    private void SaveSmallSceneToFile(string filename)
    {
      using (var stream = File.OpenWrite(filename))
        _scene.PaintToStream(stream, 0, 0, 1);
      ShowToast("Схема сохранена в файл " + filename);
    }

    private async Task SaveBigSceneToFile(string filename)
    {
      // The user picks the tile size; a zero in either dimension means no choice was made and
      // nothing is saved.
      var (sizeLimitX, sizeLimitY) = await _infr.TryGetLetterDimensions(PrepareModalService());
      if (sizeLimitX == 0 || sizeLimitY == 0)
        return;

      // Tile counts round up so the last partial tile is kept, e.g. SizeX 25000 with a limit of
      // 10000 gives 3 columns, and with 2 rows count is 6.
      var countX = (int)Math.Ceiling(_scene.SizeX / (double)sizeLimitX);
      var countY = (int)Math.Ceiling(_scene.SizeY / (double)sizeLimitY);
      var count = countX * countY;

      BusyContent = "Сохранение схемы в файлы...";
      IsBusy = true;
      try
      {
        // a workaround to do not kill the app in case of huge scheme
        for (var yIndex = 0; yIndex < countY; yIndex++)
          for (var xIndex = 0; xIndex < countX; xIndex++)
          {
            // The progress number counts tiles row by row, e.g. with 3 columns the tile at yIndex
            // 1, xIndex 2 is number 6.
            BusyContent = $"Сохранение схемы в файлы, {yIndex * countX + xIndex + 1} из {count}...";
            await Task.Delay(500);
            // Each tile file appends its 1-based row and column to the chosen name, e.g.
            // "scheme.png" gives "scheme-2-3.png"; the scene is shifted by minus the tile origin
            // so that tile's region lands at the image corner.
            using (var stream = File.OpenWrite($"{Path.ChangeExtension(filename, null)}-{yIndex + 1}-{xIndex + 1}.png"))
              _scene.PaintToStream(stream, -xIndex * sizeLimitX, -yIndex * sizeLimitY, 1, sizeLimitX, sizeLimitY);
          }
        ShowToast($"Схемы сохранена в {count} {PluralUtil.GetDeclension(count, "файл", "файла", "файлов")} {filename}");
      }
      catch (Exception)
      {
        ShowToastError("Ошибка при сохранении схемы в файл");
      }
      finally
      {
        // The busy state is cleared in finally so a failed export does not leave the document
        // blocked.
        IsBusy = false;
      }
    }

    private void SaveSceneVisibleFragmentToFile()
    {
      if (IsEditMode)
        return;

      if (!_infr.TryGetSaveFileName("png", "Png|*.png", DocumentName, out var filename))
        return;

      // The fragment is painted with the current X, Y and Scale and sized to the canvas, so the
      // file matches what is on screen.
      using (var stream = File.OpenWrite(filename))
        _scene.PaintToStream(stream, X, Y, Scale, (int)_view.GetCanvasWidth(), (int)_view.GetCanvasHeight());
      ShowToast("Фрагмент схемы сохранен в файл " + filename);
    }

    private void FitTo(FitToDimension dimension)
    {
      if (_scene == null)
        return;
      
      // A scene with no positive size has nothing to fit and would break the fit-scale
      // calculation.
      if (_scene.SizeX <= 0 || _scene.SizeY <= 0)
        return;

      var scale = SchemeViewport.GetFitToScale(dimension, _scene.SizeX, _scene.SizeY, _view.GetCanvasWidth(), _view.GetCanvasHeight());
      // The fit scale is clamped to the configured minimum and maximum before centering, so a very
      // large or tiny scene may not fill the canvas exactly.
      Scale = GetNormalizedScale(scale);
      MoveToCenter();
    }

    private void MoveToCenter()
    {
      var (x, y) = SchemeViewport.GetCenteredOffsets(_scene.SizeX, _scene.SizeY, _view.GetCanvasWidth(), _view.GetCanvasHeight(), Scale);
      X = x;
      Y = y;
    }

    private void Move(float x, float y, bool ignoreScreenLimit = false)
    {
      var newX = X + x;
      var newY = Y + y;

      // A move is rejected when nothing of the scene would stay visible on the canvas, so the user
      // cannot drag the scheme off screen; zooming passes ignoreScreenLimit to skip this test.
      if (ignoreScreenLimit || _scene.IsAnythingVisibleOnCanvasScreen(newX, newY, Scale, (int)_view.GetCanvasWidth(), (int)_view.GetCanvasHeight()))
      {
        X = newX;
        Y = newY;
      }
    }

    private void CenterViewAtPoint(float x, float y)
    {
      var (newX, newY) = SchemeViewport.GetCenteredAtPointOffsets(x, y, _view.GetCanvasWidth(), _view.GetCanvasHeight(), Scale);
      X = newX;
      Y = newY;
    }

    private void MoveZooming(float scale, float centerX, float centerY)
    {
      // The shift is computed from the current X and Y before Scale changes, so the point under
      // the zoom center stays under it after scaling.
      var dX = SchemeViewport.GetZoomMoveDelta(X, centerX, scale);
      var dY = SchemeViewport.GetZoomMoveDelta(Y, centerY, scale);
      Move(dX, dY, true);
    }

    private void ZoomView(float scale, float zoomCenterX = -1, float zoomCenterY = -1)
    {
      // A negative center means none was given, so the canvas middle is used.
      if (zoomCenterX < 0)
        zoomCenterX = _view.GetCanvasWidth() / 2;
      if (zoomCenterY < 0)
        zoomCenterY = _view.GetCanvasHeight() / 2;

      // The requested factor is reduced against the current Scale and the min and max settings, so
      // Scale multiplied by the result stays in range.
      var currentScale = SchemeViewport.NormalizeZoomDelta(Scale, scale, SchemeSettings.SchemeMinScale, SchemeSettings.SchemeMaxScale);

      MoveZooming(currentScale, zoomCenterX, zoomCenterY);
      // Scale is multiplied only after the offsets moved, using the same reduced factor in both
      // steps.
      Scale *= currentScale;
    }

    private void ZoomUpView(float zoomCenterX = -1, float zoomCenterY = -1) => ZoomView(ScaleStep, zoomCenterX, zoomCenterY);

    /// <summary>
    /// Zooming out uses the reciprocal step, so one step in and one step out return to the same
    /// Scale.
    /// </summary>
    private void ZoomDownView(float zoomCenterX = -1, float zoomCenterY = -1) => ZoomView(1 / ScaleStep, zoomCenterX, zoomCenterY);

    private void ResetViewCoordsAtStartup()
    {
      // FitToWindow and ActualSize ignore any stored defaults; other settings restore the saved
      // position and scale, falling back to 0, 0 and 1 when none is stored.
      switch (SchemeSettings.SchemeStartupLocation)
      {
        case SettingsSchemeStartupLocation.ActualSize:
          Scale = GetNormalizedScale(1);
          MoveToCenter();
          break;
        case SettingsSchemeStartupLocation.FitToWindow:
          FitToWindow();
          break;
        default:
          X = SchemeExtraInfo?.DefaultX ?? 0;
          Y = SchemeExtraInfo?.DefaultY ?? 0;
          Scale = GetNormalizedScale(SchemeExtraInfo?.DefaultScale ?? 1);
          break;
      }
    }

    private float GetNormalizedScale(float scale) => SchemeViewport.GetNormalizedScale(scale, SchemeSettings.SchemeMinScale, SchemeSettings.SchemeMaxScale);

    #endregion Commands

    #region Import from other services
    // This part contains all methods which deals with document logic independent from ShellViewModel.
    
    public override void ApplyCustomSettings(object settings)
    {
      // All three targets are tried in order; a later one that is found re-centers the view and
      // replaces LastSelectedElement, and a missing element id is looked up as 0.
      if (settings is SchemeContext context)
      {
        TryFocusOnTmAddr(context.TmAddrToHighlight);
        TryFocusOnElement(context.ElementToHighlight ?? 0);
        TryFocusOnElement(context.ElementNameToHighlight);
      }
    }
    
    public bool TryFocusOnTmAddr(TmAddr addr)
    {
      if (_scene == null)
        return false;

      return TryFocusOnElement(_scene.FindElementWithTmAddr(addr));
    }
    
    public bool TryFocusOnElement(int id)
    {
      if (_scene == null)
        return false;

      return TryFocusOnElement(_scene.FindElementById(id));
    }

    public bool TryFocusOnElement(string name)
    {
      if (string.IsNullOrEmpty(name))
        return false;
      if (_scene == null)
        return false;

      return TryFocusOnElement(_scene.FindElementByName(name));
    }
    
    public bool TryFocusOnElement(Guid equipmentId)
    {
      if (_scene == null)
        return false;

      // Several elements can share one equipment id; only the first found is focused, through its
      // element id.
      var elements = _scene.FindElementsByCimGuid(equipmentId);
      if (elements.Count == 0)
        return false;

      return TryFocusOnElement(elements[0].Id);
    }

    public bool TryFocusOnElement(Element element)
    {
      if (element == null)
        return false;

      // Point elements are centered on their own coordinates; others on the middle of their
      // bounds, e.g. X1 100 and X2 300 give 200.
      if (element is IXyElement)
        CenterViewAtPoint(element.X, element.Y);
      else
        CenterViewAtPoint((element.X1 + element.X2) / 2, (element.Y1 + element.Y2) / 2);
      
      // Focusing also selects the element, so later commands act on it.
      LastSelectedElement = element;
      return true;
    }

    #endregion Methods

    #region View Events

    public void CanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Remembers where the press happened as the drag anchor; CanvasMouseMove only pans while
      // this anchor is not negative.
      if (Mouse.LeftButton == MouseButtonState.Pressed)
      {
        var (x, y) = Util.GetCursorPosition(e, sender);
        _viewDragX = x;
        _viewDragY = y;
      }
    }

    public async void CanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // If the mouse was dragged, release only ends the drag and is not treated as a click;
      // otherwise the anchor is still reset.
      if (TryStopDragging())
        return;
      if (AreMouseActionsDisabled)
        return;
      if (_isViewPinched)  // We rely only on zoom and ignore left-click.
        return;

      var (x, y) = Util.GetCursorPosition(e, sender);
      // The element under the cursor becomes the selection before the mode-specific handler runs,
      // and both handlers read it.
      LastSelectedElement = FindSelectedElement(x, y);

      if (IsEditMode)
        await HandleCanvasMouseLeftButtonUpInEditMode(x, y);
      else
        await HandleCanvasMouseLeftButtonUp();
    }
    
    private async Task HandleCanvasMouseLeftButtonUp()
    {
      if (LastSelectedElement == null)
        return;
    
      CloseCanvasToolTip();

      Logger.Information("Click on {Element}", LastSelectedElement);
      // Ctrl-click requests an upward topology trace from the element instead of any other click
      // action.
      if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
      {
        await RequestTopologyTrace(LastSelectedElement, TmTopologyTraceType.Up);
        InvalidateCanvas();
        return;
      }

      // In portable ground mode a click opens placards if the element has any, otherwise adds a
      // ground where one is permitted, and goes no further.
      if (SelectedBindingsMode == SchemeBindingsMode.PortableGround)
      {
        if (LastSelectedElement.HasPlacards)
          await OpenPlacards();
        else if (LastSelectedElement.IsGroundPermitted)
          await AddPermittedGround();
        return;
      }

      // Bindings are checked in list order and the first one of a handled type wins and returns;
      // bindings of other types are skipped and the main signal or placards are opened instead.
      foreach (var binding in LastSelectedElement.Bindings)
        switch (binding.BindingType)
        {
          case TobBindingType.NeboDocument:
            var (_, pageId, elementName) = BindingUtil.ParseDocumentBinding(binding.Name);
            // The alternative modifier flips where the document opens: this tab becomes a new tab
            // and, for the new-tab binding, the reverse.
            if (_shell.IsAlternativeModifierOn())
              await OpenDocumentInNewTab(binding.Value, pageId, elementName);
            else
              await OpenDocumentInThisTab(binding.Value, pageId, elementName);
            LastSelectedElement = null;
            return;
          case TobBindingType.NeboDocumentInNewTab:
            var (_, newTabPageId, newTabElementName) = BindingUtil.ParseDocumentBinding(binding.Name);
            if (_shell.IsAlternativeModifierOn())
              await OpenDocumentInThisTab(binding.Value, newTabPageId, newTabElementName);
            else
              await OpenDocumentInNewTab(binding.Value, newTabPageId, newTabElementName);
            LastSelectedElement = null;
            return;
          case TobBindingType.NeboDocumentWithGlobalDocId:
            var (_, globalPageId, globalElementName) = BindingUtil.ParseDocumentBinding(binding.Name);
            await OpenDocumentWithGlobalDocId(binding.Value, globalPageId, globalElementName);
            LastSelectedElement = null;
            return;
          case TobBindingType.OpenDocumentInOverviewBrowser:
            var (_, overviewPageId, overviewElementName) = BindingUtil.ParseDocumentBinding(binding.Name);
            await OpenDocumentInOverview(binding.Value, overviewPageId, overviewElementName);
            LastSelectedElement = null;
            return;
          case TobBindingType.OpenProcess:
            StartProcess(binding.Value);
            LastSelectedElement = null;
            return;
          case TobBindingType.InvokeScriptFunction:
            InvokeScriptFunction(binding.Value);
            LastSelectedElement = null;
            return;
          case TobBindingType.OpenMapPlacemark:
            OpenMapPlacemark(binding.Value);
            LastSelectedElement = null;
            return;
          case TobBindingType.OpenVideo:
            await OpenVideo(binding.Name, binding.Value);
            LastSelectedElement = null;
            return;
          case TobBindingType.OpenHyperlink:
            // Here the selection is cleared before the link is followed, unlike the other
            // bindings.
            LastSelectedElement = null;
            FollowHyperlink(binding.Value);
            return;
        }

      // With no handled binding, the first present of main status, analog, accumulator and
      // placards is opened, in that order.
      if (LastSelectedElement.HasMainTmStatus)
        await OpenTmStatus();
      else if (LastSelectedElement.HasMainTmAnalog)
        await OpenTmAnalog();
      else if (LastSelectedElement.HasMainTmAccum)
        await OpenTmAccum();
      else if (LastSelectedElement.HasPlacards)
        await OpenPlacards();
    }

    private void CanvasTapAndHold(object sender, Telerik.Windows.Input.Touch.TouchEventArgs e)
    {
      // Tap-and-hold acts like a right click: it ends any drag, closes the previous menu and opens
      // the one for the element under the finger.
      TryStopDragging();
      CloseCanvasContextMenu();
      if (AreMouseActionsDisabled)
        return;

      var (x, y) = Util.GetCursorPosition(e, sender);
      LastSelectedElement = FindSelectedElement(x, y);

      if (IsEditMode)
        HandleCanvasMouseRightButtonDownInEditMode();
      else
        HandleCanvasMouseRightButtonDown();
    }

    public void CanvasMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      CloseCanvasContextMenu();
      if (AreMouseActionsDisabled)
        return;

      var (x, y) = Util.GetCursorPosition(e, sender);
      LastSelectedElement = FindSelectedElement(x, y);

      if (IsEditMode)
        HandleCanvasMouseRightButtonDownInEditMode();
      else
        HandleCanvasMouseRightButtonDown();
    }
    
    private void HandleCanvasMouseRightButtonDown()
    {
      if (LastSelectedElement != null)
        OpenCanvasContextMenu();
    }

    public void CanvasMouseLeave() => CloseCanvasToolTip();

    /// <summary>
    /// Cursor positions here are in view coordinates; conversion for hit tests happens in
    /// FindSelectedElement.
    /// </summary>
    public async void CanvasMouseMove(object sender, MouseEventArgs e)
    {
      if (_scene == null)
        return;

      var (x, y) = Util.GetCursorPosition(e, sender);

      // Panning moves by the difference from the last anchor, then moves the anchor, e.g. anchor
      // 100 and cursor 130 move the view by 30 and set the anchor to 130.
      if (Mouse.LeftButton == MouseButtonState.Pressed && _viewDragX >= 0 && !_isViewPinched)
      {
        Move(x - _viewDragX, y - _viewDragY);
        _viewDragX = x;
        _viewDragY = y;
        _isViewDragged = true;
        return;
      }
      // The last hover position is kept for the tooltip timer, which hit-tests it later.
      _viewMouseX = x;
      _viewMouseY = y;

      if (IsEditMode)
      {
        HandleCanvasMouseMoveInEditMode();
        return;
      }

      await HandleCanvasMouseMove();
    }
    
    private async Task HandleCanvasMouseMove()
    {
      if (_elementToolTip != null)
      {
        // While a tooltip is open and the cursor is still on the same element, the timer is not
        // restarted, so the open tooltip stays.
        if (!await TryCloseCanvasToolTip(FindSelectedElement(_viewMouseX, _viewMouseY)))
          return;
      }

      // Restarting the timer on every move means a tooltip opens only after the cursor has rested
      // for ToolTipTimeout.
      _elementToolTipTimer.StopTimer();
      _elementToolTipTimer.StartTimer(ToolTipTimeout);
    }

    private void CanvasPinchStarted(object sender, Telerik.Windows.Input.Touch.PinchEventArgs e) => _isViewPinched = true;

    private async void CanvasPinchFinished(object sender, Telerik.Windows.Input.Touch.PinchEventArgs e)
    {
      var uiElement = (System.Windows.UIElement)sender;
      var factor = e.Factor;
      var firstTouchPoint = e.GetTouchPoint1(uiElement).Position;
      var secondTouchPoint = e.GetTouchPoint2(uiElement).Position;
      // The zoom is centered on the midpoint between the two touch points.
      ZoomView((float)factor, (float)(firstTouchPoint.X + secondTouchPoint.X) / 2, (float)(firstTouchPoint.Y + secondTouchPoint.Y) / 2);
      await Task.Delay(100); // disabling left click down which will be invoked right after finishing pinch
      _isViewPinched = false;
    }

    #endregion View Events

    #region Dragging

    private bool TryStopDragging()
    {
      if (_isViewDragged)
      {
        StopDragging();
        return true;
      }
      
      // make zoom center irrelevant
      StopDragging();
      return false;
    }

    private void StopDragging()
    {
      // -1 marks that no drag is in progress; CanvasMouseMove checks it before panning.
      _viewDragX = -1;
      _viewDragY = -1;
      _isViewDragged = false;
    }

    #endregion Dragging

    #region Tooltip

    /// <summary>
    /// The timer callback is marshalled to the UI thread because it opens view content and reads
    /// the scene.
    /// </summary>
    private void ElementToolTipTick(object state) => Execute.OnUIThread(() => OpenCanvasToolTip(FindSelectedElement(_viewMouseX, _viewMouseY)));

    private async Task<bool> TryCloseCanvasToolTip(Element element)
    {
      if (IsEditMode)
        return false;

      // Returns false when the tooltip already belongs to this element, so callers leave it open.
      if (_elementToolTip == element)
        return false;

      _view.CloseToolTip();
      // The tooltip state and items are cleared only after a short delay following the view close.
      await Task.Delay(100);
      _elementToolTip = null;
      ElementToolTipItems.Clear();
      return true;
    }

    private async void CloseCanvasToolTip()
    {
      if (IsEditMode)
        return;

      _view.CloseToolTip();
      _elementToolTipTimer.StopTimer(); // still need to stop it (on tapholding on element)
      await Task.Delay(100);
      _elementToolTip = null;
      ElementToolTipItems.Clear();
    }

    private void OpenCanvasToolTip(Element element)
    {
      if (IsEditMode)
        return;

      PopulateToolTipItems(element);
      // An element with nothing to show gets no tooltip, and an open one is closed.
      if (ElementToolTipItems.Count == 0)
      {
        _view.CloseToolTip();
        _elementToolTip = null;
        return;
      }
      _elementToolTip = element;
      _view.OpenToolTip(IsToolTipClickable(element));
    }

    private void PopulateToolTipItems(Element element)
    {
      // Items are rebuilt from scratch each time; a null element leaves the list empty, which
      // closes the tooltip.
      ElementToolTipItems.Clear();
      if (element == null)
        return;
      if (element.HasTob && !string.IsNullOrEmpty(element.Tob.Name))
        AddToolTipItem(
          new SchemeToolTipItemTob {Name = element.Tob.Name});
      if (element.HasMainTmTag) 
        AddToolTipItem(
          new SchemeToolTipItemTmTag {TmTag = element.MainTmTag});
      if (element.HasDocumentForClickBinding) 
        AddToolTipItem(
          new SchemeToolTipItemDocumentForClick {Name = element.DocumentForClickBinding.Name}); 
      if (element.ProcessForClickBinding != null) 
        AddToolTipItem(
          new SchemeToolTipItemProcessForClick {Name = element.ProcessForClickBinding.Name}); 
      if (element.ScriptForClickBinding != null) 
        AddToolTipItem(
          new SchemeToolTipItemScriptForClick {Name = element.ScriptForClickBinding.Name}); 
      if (element.HyperlinkBinding != null) 
        AddToolTipItem(
          new SchemeToolTipItemHyperlink {Name = element.HyperlinkBinding.Name});
      foreach (var binding in element.TechParamBindings)
        AddToolTipItem(
          new SchemeToolTipItemTechParam {Name = binding.Name, Value = binding.Value});
      foreach (var placard in element.Placards)
        AddToolTipItem(
          new SchemeToolTipItemPlacard {Placard = placard.Placard});
    }
    
    private void AddToolTipItem(SchemeToolTipItem item)
    {
      // Separators go only between items, e.g. three items become item, separator, item,
      // separator, item.
      if (ElementToolTipItems.Count > 0)
        ElementToolTipItems.Add(new SchemeToolTipItemSeparator());
      ElementToolTipItems.Add(item);
    }

    /// <summary>
    /// The tooltip accepts clicks only for elements that have a main signal tag, a document binding
    /// or a hyperlink.
    /// </summary>
    private static bool IsToolTipClickable(Element element) => element.HasMainTmTag || element.HasDocumentForClickBinding || element.HasHyperlinkBinding;

    #endregion Tooltip

    #region Zoom & Position

    public void CanvasMouseWheel(object sender, MouseWheelEventArgs e)
    {
      var (x, y) = Util.GetCursorPosition(e, sender);
      // A positive wheel delta zooms in, anything else zooms out, both centered on the cursor.
      if (e.Delta > 0)
        ZoomUpView(x, y);
      else
        ZoomDownView(x, y);
    }

    #endregion Zoom & Position

    #region Scene & Elements

    /// <summary>
    /// The cursor is converted with CorrectedX and CorrectedY and hit-tested at the current Scale;
    /// with no scene the result is null.
    /// </summary>
    private Element FindSelectedElement(float x, float y) => _scene?.FindElementUnderCursor(CorrectedX(x), CorrectedY(y), Scale);

    public Task HandleAsync(EventAggregatorCimEquipment ea, CancellationToken cancellationToken)
    {
      TryFocusOnElement(ea.EquipmentId);
      return Task.CompletedTask;
    }

    public async Task AckAll()
    {
      // Acknowledgement requires the user's ack right; without it only an error toast is shown.
      if (!_userService.CanAck())
      {
        ShowToastError("Недостаточно прав для квитирования");
        return;
      }
      
      // Only initialized, unacknowledged statuses and analogs are acknowledged, one awaited
      // request at a time, statuses first.
      foreach (var status in _scene.IndexedTmStatuses.Values.Where(s => s.IsInit && s.IsUnacked))
        await _api.AckStatus(status, PreferApi.Soap);
      foreach (var analog in _scene.IndexedTmAnalogs.Values.Where(a => a.IsInit && a.IsUnacked))
        await _api.AckAnalog(analog, PreferApi.Soap);
      ShowToast("Команда квитирования на схеме подана");
    }
    #endregion Scene & Elements
    
    public List<string> GetAllVoltageLevelsNames()
    {
      return _scene.GetAllVoltageLevelsNames();
    }
  }
}
