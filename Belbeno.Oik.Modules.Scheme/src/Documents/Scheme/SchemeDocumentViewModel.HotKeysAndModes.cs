/*
 * Extends the scheme document view model with helpers that write deprecated bindings through the
 * DB service, keyboard shortcuts backed by relay commands, a navigator minimap with
 * click-to-center and drag panning, keyboard nudging of one placard, retro mode that shows values
 * for a chosen past time instead of live ones, and startup of a document calc script. Placard
 * panning and retro mode both pause the update services when they begin; when they end, they force
 * a telemetry refresh before restarting those services. Most paint and script calls do nothing
 * when the scene is null. RegisterHotKeysCommands has to run before CreateHotKeys, because
 * CreateHotKeys reads the command properties as they are at that moment.
 */
using SchemeModel = Belbeno.Oik.Modules.Scheme.SchemeModel;
using Model = Belbeno.Oik.Modules.Scheme.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Utils;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    public sealed partial class SchemeDocumentViewModel : AppBaseNs.ShellServices.Document, Interfaces.ISchemeDocument, Interfaces.ISchemeSvgCimDocument
    {
        /// <summary>
        /// Passes the pair straight to the DB service with no checks of its own.
        /// </summary>
        private async System.Threading.Tasks.Task AddDeprecatedModusParentBinding(Tob tob, Tob parentTob)
        {
            await _infr.DbService.AddParentBinding(tob, parentTob);
        }

        /// <summary>
        /// The same link string is passed as both text arguments of AddHyperlinkBinding.
        /// </summary>
        private async System.Threading.Tasks.Task AddDeprecatedModusHyperlinkBinding(Tob tob, string link)
        {
            await _infr.DbService.AddHyperlinkBinding(tob, link, link);
        }

        /// <summary>
        /// Only the document name from the parsed binding is used for the lookup. The whole
        /// activeZone string is stored as the binding value, and the found document id is stored as
        /// text. Returns false and writes nothing when no document has that name.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> AddDeprecatedModusActiveZoneBinding(Tob tob, string activeZone)
        {
            var (documentName, _, _) = Utils.BindingUtil.ParseDocumentBinding(activeZone);
            var viewDocumentId = await _infr.DbService.FindDocumentIdByName(documentName);
            // Guid.Empty from the lookup is the not-found signal, so the binding is never stored
            // with an empty document id.
            if (viewDocumentId == Guid.Empty)
                return false; // техдокумента нет в базе

            await _infr.DbService.AddNameValueBinding(tob, TobBindingType.ActiveZone, activeZone, viewDocumentId.ToString(), orderIx: 0);
            return true;
        }

        #region hot keys

        /// <summary>
        /// Each command property raises PropertyChanged only when object.Equals reports a different
        /// value. The properties are private and are filled in by RegisterHotKeysCommands.
        /// </summary>
        private System.Windows.Input.ICommand OpenSearchContainerCommand
        {
            get { return _openSearchContainerCommand; }
            set
            {
                if (object.Equals(_openSearchContainerCommand, value)) return;
                _openSearchContainerCommand = value;
                OnPropertyChanged(nameof(OpenSearchContainerCommand));
            }
        }

        private System.Windows.Input.ICommand SearchNextCommand
        {
            get { return _searchNextCommand; }
            set
            {
                if (object.Equals(_searchNextCommand, value)) return;
                _searchNextCommand = value;
                OnPropertyChanged(nameof(SearchNextCommand));
            }
        }

        private System.Windows.Input.ICommand ToggleIsSearchCaseSensitiveCommand
        {
            get { return _toggleIsSearchCaseSensitiveCommand; }
            set
            {
                if (object.Equals(_toggleIsSearchCaseSensitiveCommand, value)) return;
                _toggleIsSearchCaseSensitiveCommand = value;
                OnPropertyChanged(nameof(ToggleIsSearchCaseSensitiveCommand));
            }
        }

        private System.Windows.Input.ICommand ToggleIsSearchWholeWordCommand
        {
            get { return _toggleIsSearchWholeWordCommand; }
            set
            {
                if (object.Equals(_toggleIsSearchWholeWordCommand, value)) return;
                _toggleIsSearchWholeWordCommand = value;
                OnPropertyChanged(nameof(ToggleIsSearchWholeWordCommand));
            }
        }

        private System.Windows.Input.ICommand ZoomInCommand
        {
            get { return _zoomInCommand; }
            set
            {
                if (object.Equals(_zoomInCommand, value)) return;
                _zoomInCommand = value;
                OnPropertyChanged(nameof(ZoomInCommand));
            }
        }

        private System.Windows.Input.ICommand ZoomOutCommand
        {
            get { return _zoomOutCommand; }
            set
            {
                if (object.Equals(_zoomOutCommand, value)) return;
                _zoomOutCommand = value;
                OnPropertyChanged(nameof(ZoomOutCommand));
            }
        }

        private System.Windows.Input.ICommand Zoom1Command
        {
            get { return _zoom1Command; }
            set
            {
                if (object.Equals(_zoom1Command, value)) return;
                _zoom1Command = value;
                OnPropertyChanged(nameof(Zoom1Command));
            }
        }

        private System.Windows.Input.ICommand MoveLeftCommand
        {
            get { return _moveLeftCommand; }
            set
            {
                if (object.Equals(_moveLeftCommand, value)) return;
                _moveLeftCommand = value;
                OnPropertyChanged(nameof(MoveLeftCommand));
            }
        }

        private System.Windows.Input.ICommand MoveUpCommand
        {
            get { return _moveUpCommand; }
            set
            {
                if (object.Equals(_moveUpCommand, value)) return;
                _moveUpCommand = value;
                OnPropertyChanged(nameof(MoveUpCommand));
            }
        }

        private System.Windows.Input.ICommand MoveRightCommand
        {
            get { return _moveRightCommand; }
            set
            {
                if (object.Equals(_moveRightCommand, value)) return;
                _moveRightCommand = value;
                OnPropertyChanged(nameof(MoveRightCommand));
            }
        }

        private System.Windows.Input.ICommand MoveDownCommand
        {
            get { return _moveDownCommand; }
            set
            {
                if (object.Equals(_moveDownCommand, value)) return;
                _moveDownCommand = value;
                OnPropertyChanged(nameof(MoveDownCommand));
            }
        }

        /// <summary>
        /// The seven Ctrl shortcuts for zoom and move are always present. The four search shortcuts
        /// (Ctrl+F, F3, Alt+C, Alt+W) are added only while the script editor side screen is closed.
        /// That gives eleven entries normally and seven while the editor is open. The trailing
        /// numbers run from 101 to 111 in list order.
        /// </summary>
        protected override IList<AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation> CreateHotKeys()
        {
            var result = new List<AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation>
            {
                AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithCtrl(System.Windows.Input.Key.Add, ZoomInCommand, "Увеличить масштаб", 101),
                AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithCtrl(System.Windows.Input.Key.Subtract, ZoomOutCommand, "Уменьшить масштаб", 102),
                AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithCtrl(System.Windows.Input.Key.NumPad0, Zoom1Command, "Установить масштаб 1:1", 103),
                AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithCtrl(System.Windows.Input.Key.Left, MoveLeftCommand, "Переместить схему налево", 104),
                AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithCtrl(System.Windows.Input.Key.Up, MoveUpCommand, "Переместить схему наверх",  105),
                AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithCtrl(System.Windows.Input.Key.Right, MoveRightCommand, "Переместить схему направо", 106),
                AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithCtrl(System.Windows.Input.Key.Down, MoveDownCommand, "Переместить схему вниз", 107),
            };
            // The check runs each time the list is built, so the result depends on whether the
            // editor screen is open at that moment.
            if (!SideScreen.IsItemOpened(_scriptEditorScreen))
            {
                result.AddRange(new[]
                {
                    AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithCtrl(System.Windows.Input.Key.F, OpenSearchContainerCommand, "Найти текст на схеме", 108),
                    AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.Create(System.Windows.Input.Key.F3, SearchNextCommand, "Найти текст далее", 109),
                    AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithAlt(System.Windows.Input.Key.C, ToggleIsSearchCaseSensitiveCommand, "Искать с учетом регистра", 110),
                    AppBaseNs.UiBlocks.HotKeys.HotKeyPresentation.CreateWithAlt(System.Windows.Input.Key.W, ToggleIsSearchWholeWordCommand, "Искать только слово целиком", 111),
                });
            }
            return result;
        }

        /// <summary>
        /// Each RelayCommand ignores its command parameter and calls the matching action. Negative
        /// offsets move left or up and positive offsets move right or down.
        /// </summary>
        private void RegisterHotKeysCommands()
        {
            OpenSearchContainerCommand = new Tin.Core.Commands.RelayCommand(_ => OpenSearchContainer());
            SearchNextCommand = new Tin.Core.Commands.RelayCommand(_ => SearchNext());
            ToggleIsSearchCaseSensitiveCommand = new Tin.Core.Commands.RelayCommand(_ => ToggleIsSearchCaseSensitive());
            ToggleIsSearchWholeWordCommand = new Tin.Core.Commands.RelayCommand(_ => ToggleIsSearchWholeWord());

            ZoomInCommand = new Tin.Core.Commands.RelayCommand(_ => ZoomIn());
            ZoomOutCommand = new Tin.Core.Commands.RelayCommand(_ => ZoomOut());
            Zoom1Command = new Tin.Core.Commands.RelayCommand(_ => Zoom1());

            // With MoveStep equal to S, Ctrl+Left calls Move(-S, 0) and Ctrl+Down calls Move(0,
            // S).
            MoveLeftCommand = new Tin.Core.Commands.RelayCommand(_ => Move(-MoveStep, 0));
            MoveUpCommand = new Tin.Core.Commands.RelayCommand(_ => Move(0, -MoveStep));
            MoveRightCommand = new Tin.Core.Commands.RelayCommand(_ => Move(MoveStep, 0));
            MoveDownCommand = new Tin.Core.Commands.RelayCommand(_ => Move(0, MoveStep));
        }

        #endregion

        #region navigator

        /// <summary>
        /// The public setter lets the view bind to this value. UpdateNavigatorSettings and
        /// ToggleNavigator also write it.
        /// </summary>
        public bool IsNavigatorVisible
        {
            get { return _isNavigatorVisible; }
            set
            {
                if (_isNavigatorVisible == value) return;
                _isNavigatorVisible = value;
                OnPropertyChanged(nameof(IsNavigatorVisible));
            }
        }

        /// <summary>
        /// Width and height are derived only in UpdateNavigatorSizeBasedOnScene, as scene size
        /// times NavigatorScale.
        /// </summary>
        public float NavigatorWidth
        {
            get { return _navigatorWidth; }
            private set
            {
                if (_navigatorWidth == value) return;
                _navigatorWidth = value;
                OnPropertyChanged(nameof(NavigatorWidth));
            }
        }

        public float NavigatorHeight
        {
            get { return _navigatorHeight; }
            private set
            {
                if (_navigatorHeight == value) return;
                _navigatorHeight = value;
                OnPropertyChanged(nameof(NavigatorHeight));
            }
        }

        public System.Windows.HorizontalAlignment NavigatorHorizontalAlignment
        {
            get { return _navigatorHorizontalAlignment; }
            private set
            {
                if (_navigatorHorizontalAlignment == value) return;
                _navigatorHorizontalAlignment = value;
                OnPropertyChanged(nameof(NavigatorHorizontalAlignment));
            }
        }

        public System.Windows.VerticalAlignment NavigatorVerticalAlignment
        {
            get { return _navigatorVerticalAlignment; }
            private set
            {
                if (_navigatorVerticalAlignment == value) return;
                _navigatorVerticalAlignment = value;
                OnPropertyChanged(nameof(NavigatorVerticalAlignment));
            }
        }

        /// <summary>
        /// Ratio from scene units to navigator pixels. The click and drag conversions in
        /// CorrectedNavigatorCoord also use it.
        /// </summary>
        public float NavigatorScale
        {
            get { return _navigatorScale; }
            private set
            {
                if (_navigatorScale == value) return;
                _navigatorScale = value;
                OnPropertyChanged(nameof(NavigatorScale));
            }
        }

        /// <summary>
        /// Stores the maximum navigator size for later sizing and resets visibility to the user's
        /// default. A visibility change made with ToggleNavigator is overwritten on each call. It
        /// then maps the corner setting to a pair of WPF alignments.
        /// </summary>
        private void UpdateNavigatorSettings(AppBaseNs.DataServices.UserSettingsDto userSettings)
        {
            // Only stored here; the size the view sees changes only when
            // UpdateNavigatorSizeBasedOnScene runs next.
            _navigatorMaxWidth = userSettings.SchemeNavigatorMaxWidth;
            _navigatorMaxHeight = userSettings.SchemeNavigatorMaxHeight;

            IsNavigatorVisible = userSettings.IsSchemeNavigatorVisibleByDefault;

            switch (userSettings.SchemeNavigatorLocation)
            {
                case AppBaseNs.DataPresentation.SettingsCornerLocation.LeftTop:
                    NavigatorHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    NavigatorVerticalAlignment = System.Windows.VerticalAlignment.Top;
                    break;
                case AppBaseNs.DataPresentation.SettingsCornerLocation.RightTop:
                    NavigatorHorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    NavigatorVerticalAlignment = System.Windows.VerticalAlignment.Top;
                    break;
                case AppBaseNs.DataPresentation.SettingsCornerLocation.LeftBottom:
                    NavigatorHorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    NavigatorVerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    break;
                // Covers the right-bottom corner and any other enum value not listed above.
                default:
                    NavigatorHorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    NavigatorVerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    break;
            }
        }

        /// <summary>
        /// In overview mode the navigator is hidden and its size is left as it was. Otherwise the
        /// scale is chosen from the maximum size and the scene size. Example: a scene of 2000×1000
        /// with a scale of 0.1 gives a navigator of 200×100.
        /// </summary>
        private void UpdateNavigatorSizeBasedOnScene(SchemeModel.Scene scene)
        {
            if (IsOverview)
            {
                IsNavigatorVisible = false;
                return;
            }

            NavigatorScale = Model.SchemeViewport.GetNavigatorScale(_navigatorMaxWidth, _navigatorMaxHeight, scene.SizeX, scene.SizeY);
            NavigatorWidth = scene.SizeX * NavigatorScale;
            NavigatorHeight = scene.SizeY * NavigatorScale;
        }

        /// <summary>
        /// While IsOverview is true this flag has no effect on drawing, because
        /// CanvasNavigatorPaintSurface checks IsOverview first.
        /// </summary>
        public void ToggleNavigator()
        {
            IsNavigatorVisible = !IsNavigatorVisible;
        }

        /// <summary>
        /// While false and in overview mode, CanvasMainPaintSurface draws nothing.
        /// </summary>
        private bool _isDialogWindowReady;

        public void CanvasMainPaintSurface(SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs e)
        {
            // The overview is not painted until its dialog size has been applied, so no frame is
            // drawn at the wrong fit.
            if (IsOverview && !_isDialogWindowReady)
                return;
            // Draws with the current viewport offset and scale into the surface's pixel size. Does
            // nothing while no scene is loaded.
            _scene?.Paint(e.Surface.Canvas, X, Y, Scale, e.Info.Width, e.Info.Height);
        }

        public void CanvasControlPaintSurface(SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs e)
        {
            // Uses the same offset, scale and size as the main canvas so this layer lines up with
            // the main drawing.
            _scene?.PaintUnacked(e.Surface.Canvas, X, Y, Scale, e.Info.Width, e.Info.Height);
        }

        public void CanvasNavigatorPaintSurface(SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs e)
        {
            // PaintNavigator receives the navigator scale together with the main view's offset,
            // scale and canvas size taken from _view.
            if (!IsOverview && IsNavigatorVisible)
            {
                _scene?.PaintNavigator(e.Surface.Canvas, NavigatorScale, X, Y, Scale, (int)_view.GetCanvasWidth(), (int)_view.GetCanvasHeight());
            }
        }

        public void CanvasNavigatorMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stores a drag anchor only when the left button really is down. The anchor stays at
            // -1 until a press like this sets it.
            if (System.Windows.Input.Mouse.LeftButton != System.Windows.Input.MouseButtonState.Pressed) return;

            (_navigatorViewDragX, _navigatorViewDragY) = Model.Util.GetCursorPosition(e, sender);
        }

        /// <summary>
        /// If a drag took place, the press is treated as a drag: the drag state is reset and no
        /// recentering happens. Otherwise the drag state is still reset and the clicked point is
        /// moved to the centre of the main canvas.
        /// </summary>
        public void CanvasNavigatorMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (TryStopNavigatorDragging()) return;
            // Click-to-center is ignored in overview mode or while the navigator is hidden.
            if (IsOverview || !IsNavigatorVisible) return;

            var (x, y) = Model.Util.GetCursorPosition(e, sender);
            var halfWidth = _view.GetCanvasWidth() / 2;
            var halfHeight = _view.GetCanvasHeight() / 2;

            // The scene point under the click moves to the canvas centre. Example: canvas width
            // 800 and a corrected x of 1000 give X = -1000 + 400 = -600.
            X = -CorrectedNavigatorCoord(x) + halfWidth;
            Y = -CorrectedNavigatorCoord(y) + halfHeight;
        }

        public void CanvasNavigatorMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // An anchor of -1 means no press was recorded. The check uses >= 0, so a press at
            // coordinate 0 still starts a drag.
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed && _navigatorViewDragX >= 0)
            {
                var (x, y) = Model.Util.GetCursorPosition(e, sender);

                // Moves the main view by the corrected cursor delta with its sign flipped.
                // Example: a 5-pixel move to the right passes -CorrectedNavigatorCoord(5) as the x
                // step.
                Move(-CorrectedNavigatorCoord(x - _navigatorViewDragX), -CorrectedNavigatorCoord(y - _navigatorViewDragY));

                // The anchor moves to the current position so each event applies only the new
                // delta, not the total since the press.
                _navigatorViewDragX = x;
                _navigatorViewDragY = y;
                // This flag makes the following button-up end the drag instead of acting as a
                // click.
                _isNavigatorViewDragged = true;
            }
        }

        /// <summary>
        /// Always clears the drag state. Returns true only if at least one drag move happened since
        /// the press.
        /// </summary>
        private bool TryStopNavigatorDragging()
        {
            if (!_isNavigatorViewDragged)
            {
                StopNavigatorDragging();
                return false;
            }

            StopNavigatorDragging();
            return true;
        }

        private void StopNavigatorDragging()
        {
            // -1 is the "no anchor" value tested in CanvasNavigatorMouseMove.
            _navigatorViewDragX = -1f;
            _navigatorViewDragY = -1f;
            _isNavigatorViewDragged = false;
        }

        public void CanvasNavigatorMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Any positive wheel delta zooms in one step. Zero or a negative delta zooms out.
            if (e.Delta > 0)
                ZoomUpView();
            else
                ZoomDownView();
        }

        private float CorrectedNavigatorCoord(float coord)
        {
            // Converts a navigator pixel position or delta to a main-view value, using both the
            // navigator scale and the main Scale.
            return Model.SchemeViewport.GetCorrectedNavigatorCoord(coord, NavigatorScale, Scale);
        }

        #endregion

        #region placard pan

        public bool IsPlacardPanMode
        {
            get { return _isPlacardPanMode; }
            private set
            {
                if (_isPlacardPanMode == value) return;
                _isPlacardPanMode = value;
                OnPropertyChanged(nameof(IsPlacardPanMode));
            }
        }

        /// <summary>
        /// Requires a non-null placard and a loaded scene. Saves the original offsets for
        /// ResetMovedPlacard, highlights the owning element and pauses the update services until
        /// StopMovingPlacard restarts them.
        /// </summary>
        public void StartMovingPlacard(SchemeModel.ElementPlacard placard)
        {
            _pannedPlacard = placard;
            _previousOffsetX = _pannedPlacard.Placard.OffsetX;
            _previousOffsetY = _pannedPlacard.Placard.OffsetY;
            _scene.SetElementWithPlacardToHighlight(_pannedPlacard.Element);
            IsPlacardPanMode = true;
            StopUpdateServices();
        }

        /// <summary>
        /// Writes the current offsets through the placards service and only then leaves pan mode.
        /// It must be called while a placard is being panned, since _pannedPlacard is used
        /// directly.
        /// </summary>
        public async void SaveMovedPlacard()
        {
            await _schemePlacardsService.UpdatePlacardOffset(_pannedPlacard.Placard, _pannedPlacard.Placard.OffsetX, _pannedPlacard.Placard.OffsetY);
            await StopMovingPlacard();
        }

        /// <summary>
        /// Puts back the offsets saved by StartMovingPlacard, redraws, and leaves pan mode without
        /// saving anything.
        /// </summary>
        public async void ResetMovedPlacard()
        {
            _pannedPlacard.Placard.OffsetX = _previousOffsetX;
            _pannedPlacard.Placard.OffsetY = _previousOffsetY;
            RefreshPannedPlacard();
            await StopMovingPlacard();
        }

        /// <summary>
        /// Order matters here: clear the panned placard and its highlight, leave pan mode, fetch
        /// fresh telemetry, and only then restart the update services.
        /// </summary>
        private async System.Threading.Tasks.Task StopMovingPlacard()
        {
            _pannedPlacard = null;
            _scene.ClearElementWithPlacardToHighlight();
            IsPlacardPanMode = false;
            await ForceUpdateTelemetry();
            StartUpdateServices();
        }

        /// <summary>
        /// Each nudge is 8 units; left and up reduce the offset. Example: OffsetX 10 becomes 2.
        /// </summary>
        public void MovePlacardLeft()
        {
            _pannedPlacard.Placard.OffsetX -= 8;
            RefreshPannedPlacard();
        }

        public void MovePlacardRight()
        {
            _pannedPlacard.Placard.OffsetX += 8;
            RefreshPannedPlacard();
        }

        public void MovePlacardUp()
        {
            _pannedPlacard.Placard.OffsetY -= 8;
            RefreshPannedPlacard();
        }

        public void MovePlacardDown()
        {
            _pannedPlacard.Placard.OffsetY += 8;
            RefreshPannedPlacard();
        }

        /// <summary>
        /// Recomputes the placard's bounds after the offset change, then invalidates the canvas so
        /// the next paint shows the new position.
        /// </summary>
        private void RefreshPannedPlacard()
        {
            _pannedPlacard.PrepareBound();
            InvalidateCanvas();
        }

        #endregion

        #region retro mode

        /// <summary>
        /// AreMouseActionsDisabled is notified first. OnIsRetroModeChanged is async void, so any
        /// work after its first await may finish after the IsRetroMode notification.
        /// </summary>
        public bool IsRetroMode
        {
            get { return _isRetroMode; }
            set
            {
                if (_isRetroMode == value) return;
                _isRetroMode = value;

                OnPropertyChanged(nameof(AreMouseActionsDisabled));
                OnIsRetroModeChanged();

                OnPropertyChanged(nameof(IsRetroMode));
            }
        }

        /// <summary>
        /// A new time reloads retro values through OnRetroModeTimeChanged whether or not
        /// IsRetroMode is on at that moment.
        /// </summary>
        public DateTime RetroModeTime
        {
            get { return _retroModeTime; }
            set
            {
                if (DateTime.Equals(_retroModeTime, value)) return;
                _retroModeTime = value;

                OnRetroModeTimeChanged();

                OnPropertyChanged(nameof(RetroModeTime));
            }
        }

        /// <summary>
        /// Sets the size of each step for MoveRetroTimeLeft and MoveRetroTimeRight.
        /// </summary>
        public Model.SchemeRetroTimeStepOption SelectedRetroTimeStep
        {
            get { return _selectedRetroTimeStep; }
            set
            {
                if (object.Equals(_selectedRetroTimeStep, value)) return;
                _selectedRetroTimeStep = value;
                OnPropertyChanged(nameof(SelectedRetroTimeStep));
            }
        }

        /// <summary>
        /// The time is seeded only the first time, while RetroModeTime still holds its default
        /// value. The step is set to the one-minute option, or to null if RetroTimeSteps has no
        /// such option. Later toggles keep the last time and step.
        /// </summary>
        public void ToggleRetroMode()
        {
            if (RetroModeTime == default(DateTime))
            {
                // Setting the time here already triggers a retro value load before IsRetroMode is
                // switched on below.
                RetroModeTime = System.DateTime.Now.StripSeconds().StripMilliSeconds();
                SelectedRetroTimeStep = RetroTimeSteps.FirstOrDefault(x => x.Step == Model.SchemeRetroTimeStep.Minutes1);
            }

            IsRetroMode = !IsRetroMode;
        }

        /// <summary>
        /// Entering retro mode pauses the update services, clears placards, permitted grounds and
        /// topology, then loads values for RetroModeTime. Leaving it forces a fresh telemetry
        /// update before restarting the services.
        /// </summary>
        public async void OnIsRetroModeChanged()
        {
            if (IsRetroMode)
            {
                StopUpdateServices();
                // With no scene, the services stay stopped and nothing is cleared or loaded.
                if (_scene == null) return;

                _scene.ClearPlacards();
                _scene.ClearPermittedGrounds();
                _scene.ClearAllElementsTopology();

                await UpdateRetroModeTelemetry();
            }
            else
            {
                await ForceUpdateTelemetry();
                StartUpdateServices();
            }
        }

        public async void OnRetroModeTimeChanged()
        {
            await UpdateRetroModeTelemetry();
        }

        /// <summary>
        /// Copies the values of the indexed status, analog and accumulator collections into lists.
        /// All three retro requests for RetroModeTime run at once. The canvas is invalidated once,
        /// after all of them finish. Nothing happens without a scene.
        /// </summary>
        private async System.Threading.Tasks.Task UpdateRetroModeTelemetry()
        {
            if (_scene == null) return;

            await System.Threading.Tasks.Task.WhenAll(
                _api.UpdateStatusesFromRetro(_scene.IndexedTmStatuses.Values.ToList(), RetroModeTime),
                _api.UpdateAnalogsFromRetro(_scene.IndexedTmAnalogs.Values.ToList(), RetroModeTime),
                _api.UpdateAccumsFromRetro(_scene.IndexedTmAccums.Values.ToList(), RetroModeTime)
                );

            InvalidateCanvas();
        }

        public void MoveRetroTimeLeft()
        {
            // Steps back by the selected step, or by 1 second when no step is selected. Example:
            // StepInSeconds of 60 at 10:00 gives 09:59.
            RetroModeTime = RetroModeTime.AddSeconds(-(SelectedRetroTimeStep?.StepInSeconds ?? 1));
        }

        public void MoveRetroTimeRight()
        {
            RetroModeTime = RetroModeTime.AddSeconds(SelectedRetroTimeStep?.StepInSeconds ?? 1);
        }

        #endregion

        #region script

        /// <summary>
        /// Set to true only in edit mode, by InitializeScript.
        /// </summary>
        public bool IsScriptEditorAvailable
        {
            get => _isScriptEditorAvailable;
            private set
            {
                if (_isScriptEditorAvailable == value) return;

                _isScriptEditorAvailable = value;
                OnPropertyChanged(nameof(IsScriptEditorAvailable));
            }
        }

        public bool IsScriptLogViewerAvailable
        {
            get => _isScriptLogViewerAvailable;
            private set
            {
                if (_isScriptLogViewerAvailable == value) return;

                _isScriptLogViewerAvailable = value;
                OnPropertyChanged(nameof(IsScriptLogViewerAvailable));
            }
        }

        /// <summary>
        /// AddScriptMessageToLog keeps messages only while this flag and IsScriptLogViewerAvailable
        /// are both true.
        /// </summary>
        public bool IsScriptLogActive
        {
            get => _isScriptLogActive;
            set
            {
                if (_isScriptLogActive == value) return;

                _isScriptLogActive = value;
                OnPropertyChanged(nameof(IsScriptLogActive));
            }
        }

        /// <summary>
        /// Loads the calc script for DocumentId; a missing DTO gives a null script. In edit mode
        /// the editor receives the script even if it is null or disabled, and no engine starts.
        /// Otherwise the engine starts only for an enabled script with non-empty text.
        /// </summary>
        private async System.Threading.Tasks.Task InitializeScript(SchemeModel.Scene scene)
        {
            var scriptDto = await _infr.DbService.GetDocumentCalcScript(DocumentId);
            var script = scriptDto?.MapToEntity();

            if (IsEditMode)
            {
                IsScriptEditorAvailable = true;
                _scriptEditorDocument.SetInput(script);
            }
            else if (script != null && script.IsEnabled && !string.IsNullOrEmpty(script.Script))
            {
                // Whether the log viewer is offered depends on _isScriptLogAllowed, not on the
                // script itself.
                IsScriptLogViewerAvailable = _isScriptLogAllowed;

                ClearScriptLog();
                // The handlers are attached before InitScriptEngine, so any message the scene
                // raises from then on can reach the log.
                scene.ScriptMessageLogged.AddHandler(AddScriptMessageToLog);
                scene.ScriptPropertyChanged.AddHandler(ScriptPropertyChanged);
                scene.InitScriptEngine(_infr, DocumentId, script.Script);
            }
        }

        /// <summary>
        /// In edit mode the script engine is never started, so update and tick calls are skipped
        /// there and when no scene is loaded.
        /// </summary>
        private void InvokeScriptUpdate()
        {
            if (IsEditMode) return;
            _scene?.InvokeScriptUpdate();
        }

        private void InvokeScriptTick()
        {
            if (IsEditMode) return;
            _scene?.InvokeScriptTick();
        }

        /// <summary>
        /// When the script reports the function as disabled, a toast is shown and nothing runs.
        /// With no scene, the check passes but the call below does nothing.
        /// </summary>
        public void InvokeScriptFunction(string functionInfo)
        {
            if (!IsScriptFunctionEnabled(functionInfo))
            {
                ShowToast("Команда недоступна: не выполнены условия в скрипте дорасчета");
                return;
            }

            _scene?.InvokeScriptFunction(functionInfo);
        }

        public bool IsScriptFunctionEnabled(string functionInfo)
        {
            // Without a scene, every function counts as enabled.
            return _scene?.IsScriptFunctionEnabled(functionInfo) ?? true;
        }

        /// <summary>
        /// The message shows the tuple as "'Item1' &lt;- 'Item2'" for the element id. It also sets
        /// _scriptPropertyChanged.
        /// </summary>
        private void ScriptPropertyChanged( SchemeModel.Element element, (string, string) property )
        {
            AddScriptMessageToLog($"'{property.Item1}' <- '{property.Item2}' для ID {element.Id} успешно установлено" );
            _scriptPropertyChanged = true;
        }

        /// <summary>
        /// Messages that are turned away by the availability check are not written to the debug
        /// logger either.
        /// </summary>
        private void AddScriptMessageToLog(string message)
        {
            if (!IsScriptLogViewerAvailable || !IsScriptLogActive) return;

            // Locking on ScriptLog makes concurrent adds and ClearScriptLog run one at a time.
            lock (ScriptLog)
            {
                // The oldest entry is dropped only once Count is above ToolTipTimeout, so the log
                // holds at most ToolTipTimeout + 1 items. Example: with a limit of 100 and 101
                // items, the first is removed and the new one brings the count back to 101.
                if (ScriptLog.Count > ToolTipTimeout)
                    ScriptLog.RemoveAt(0);

                ScriptLog.Add(new AppBaseNs.DataPresentation.CalcScriptLogItem(message));
            }

            Logger.Debug("Script message: {msg}", message);
        }

        /// <summary>
        /// Takes the same lock as AddScriptMessageToLog, so clearing never overlaps an add.
        /// </summary>
        public void ClearScriptLog()
        {
            lock (ScriptLog)
            {
                ScriptLog.Clear();
            }
        }

        #endregion
    }
}
