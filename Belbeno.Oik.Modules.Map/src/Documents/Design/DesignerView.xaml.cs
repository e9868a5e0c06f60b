/*
 * Designer surface for a RadMap with one visualization layer. It links shape creation and removal
 * to hover highlighting, and sends clicks, double clicks and context-menu commands on map items to
 * the designer view model. Anchor points use press, move and release: a press on an anchor is
 * recorded, movement past a few pixels asks the view model for a drag context and then streams
 * locations to it, and a quick release without movement counts as a click. A dropped overlay
 * document with the Icon role is attached to the point entity under the cursor or creates a new
 * entity at that spot. Handlers that reach the view model depend on OnModelLoaded having stored
 * it.
 */
namespace Belbeno.Oik.Modules.Map.Documents.Design
{
    using System;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using AppBaseNs.DataPresentation;
    using AppBaseNs.Interfaces;
    using static AppBaseNs.JoFeature;
    using Belbeno.Oik.Modules.Map.Documents.Common;
    using Belbeno.Oik.Modules.Map.Interfaces;
    using Belbeno.Oik.Modules.Map.Misc;
    using Belbeno.Oik.Modules.Map.Model;
    using Belbeno.Oik.Utils;
    using Telerik.Windows;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.Map;

    public partial class DesignerView : UserControl, IMapDesignerView
    {
        /// <summary>
        /// True from an accepted anchor press until release, a double click, a refused drag start,
        /// or a second press while DragMovePatch is enabled.
        /// </summary>
        private bool _isPressTracked;
        /// <summary>
        /// Time of the anchor press; a release under 200 ms later with no drag started counts as a
        /// click.
        /// </summary>
        private DateTime _dragStartTime;
        /// <summary>
        /// Press position in map-control pixels, used for the 3-pixel drag threshold.
        /// </summary>
        private Point _origCursorLocation;
        /// <summary>
        /// Anchor under the press; once dragging starts it is replaced by the anchor the drag
        /// context returns.
        /// </summary>
        private AnchorPoint _anchorBeingDragged;
        /// <summary>
        /// Null until movement passes the threshold; non-null means an anchor drag is in progress.
        /// </summary>
        private AnchorDragContext _anchorDragContext;
        /// <summary>
        /// Modifier keys captured at press time and passed on when the drag starts, so keys changed
        /// during the gesture are not used.
        /// </summary>
        private ModifierKeys _dragModifierKeys;

        /// <summary>
        /// Set by OnDragEnter when the drag carries an overlay document with the Icon role;
        /// OnDragOver and OnDrop act only when it is set.
        /// </summary>
        private bool _dropVictimGot;
        private IOverlayDocument _dropWidget;
        private IMapDesignerInternal _viewModel;
        /// <summary>
        /// Kept so the entity menu can show or hide the sub-element command for each clicked item.
        /// </summary>
        private RadMenuItem _editSubElementMenuItem;

        public DesignerView()
        {
            InitializeComponent();
            // Items are read through MapItemPropertyAccessor instead of the layer's default
            // accessor.
            this.VisualizationLayerElement.PropertyAccessor = new MapItemPropertyAccessor();
            this.VisualizationLayerElement.UseDefaultPropertyAccessor = false;

            this.VisualizationLayerElement.MapShapeVisualizationCreated += VisualizationLayerElement_MapShapeVisualizationCreated;
            this.VisualizationLayerElement.MapShapeVisualizationRemoved += VisualizationLayerElement_MapShapeVisualizationRemoved;
            ((System.Collections.Specialized.INotifyCollectionChanged)this.VisualizationLayerElement.Items).CollectionChanged += Items_CollectionChanged;

            this.Info1Element.Visibility = DebugUtils.IsJohnDebug ? Visibility.Visible : Visibility.Collapsed;
        }

        public RadMap Map => this.MapElement;
        public VisualizationLayer VisualizationLayer => this.VisualizationLayerElement;

        /// <summary>
        /// Both context menus come from resources, and a menu that is not found simply gets no
        /// commands. Items are appended, so a second call adds a second set. The ItemClick handlers
        /// switch on each item's Tag, so the tags here must match theirs.
        /// </summary>
        void IMapDesignerView.OnModelLoaded(IMapDesignerInternal viewModel)
        {
            _viewModel = viewModel;

            RadContextMenu entityContextMenu =
                TryFindResource("MapItemContextMenu") as RadContextMenu;

            if (entityContextMenu != null)
            {
                entityContextMenu.Items.Add(new RadMenuItem()
                                                {Header = "Редактировать элемент", Tag = "edit1"});

                // Stored so EntityContextMenu_OnOpening can toggle its visibility.
                entityContextMenu.Items.Add(
                     _editSubElementMenuItem = new RadMenuItem()
                                         {Header = "Редактировать подэлемент", Tag = "edit2"});

                entityContextMenu.Items.Add(new RadMenuItem()
                                                { Header = "Удалить элемент", Tag = "del" });
                entityContextMenu.Opening += EntityContextMenu_OnOpening;
                entityContextMenu.ItemClick += EntityContextMenu_OnItemClick;
            }

            RadContextMenu anchorContextMenu =
                TryFindResource("AnchorPointContextMenu") as RadContextMenu;

            if (anchorContextMenu != null)
            {
                anchorContextMenu.Items.Add(
                    new RadMenuItem()
                        {Header = "Удалить узел", Tag = "del"});

                anchorContextMenu.Opening += AnchorContextMenu_OnOpening;
                anchorContextMenu.ItemClick += AnchorContextMenu_OnItemClick;
            }
        }

        public void SetMapProvider(MapProviderBase provider)
        {
            this.MapElement.Provider = provider;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Fires for each new shape.
        /// </summary>
        private void VisualizationLayerElement_MapShapeVisualizationCreated(object sender, MapShapeOperationEventArgs e)
        {
            // A shape whose wrapper's DataContext is a MapShapeEntity receives its shape data and
            // the view model's infrastructure, which needs _viewModel to be set already.
            MapShapeData shapeData = e.Data;
            if (shapeData.Wrapper?.DataContext is MapShapeEntity shapeEntity)
            {
                shapeEntity.AssignShapeData(shapeData, _viewModel.Infrastructure);
            }

            // These subscriptions are removed in the Removed handler, so a visualization that
            // leaves the layer does not keep handlers attached.
            if (e.Visualization != null)
            {
                e.Visualization.MouseEnter += this.Visualization_MouseEnter;
                e.Visualization.MouseLeave += this.Visualization_MouseLeave;
            }
        }

        /// <summary>
        /// Fires for each shape which became invisible.
        /// </summary>
        private void VisualizationLayerElement_MapShapeVisualizationRemoved(object sender, MapShapeOperationEventArgs e)
        {
            if (e.Visualization != null)
            {
                e.Visualization.MouseEnter -= this.Visualization_MouseEnter;
                e.Visualization.MouseLeave -= this.Visualization_MouseLeave;
            }
        }

        private void Visualization_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!(sender is FrameworkElement fe))
            {
                return;
            }

            if (!(fe.DataContext is MapShapeData shapeData))
            {
                return;
            }

            // Hovering highlights the shape and MouseLeave restores the regular fill; only
            // visualizations whose DataContext is a MapShapeData are affected.
            shapeData.UseHighlightFill();
        }

        private void Visualization_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!(sender is FrameworkElement fe))
            {
                return;
            }

            if (!(fe.DataContext is MapShapeData shapeData))
            {
                return;
            }

            shapeData.UseRegularFill();
        }

        public void DisposeMap()
        {
            // Disposal runs from the layer to the provider and then to the map itself.
            this.VisualizationLayerElement.Dispose();
            this.MapElement.Provider?.Dispose();
            this.MapElement.Dispose();
        }

        /// <summary>
        /// A left press on an item that resolves to an entity marks that entity as the click
        /// candidate; presses on anything else are ignored here.
        /// </summary>
        private void VisualizationLayerElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is FrameworkElement fe))
            {
                return;
            }

            MapEntity mapEntity;
            if (!MapUtil.TryMapItemToEntity(fe.DataContext, out mapEntity))
            {
                return;
            }

            _viewModel.SetClickCandidate(mapEntity);
        }

        private void MapElement_OnMapMouseClick(object sender, MapMouseRoutedEventArgs eventArgs)
        {
            // The clicked geographic location is shown in the info text element and passed on to
            // the view model.
            Info1Element.Text = eventArgs.Location.ToString();
            _viewModel.OnMapClick(eventArgs.Location);
        }

        private void VisualizationLayerElement_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Clears any pending anchor press so later mouse moves do not drag it.
            this._isPressTracked = false;
            if (!(e.OriginalSource is FrameworkElement fe))
            {
                return;
            }

            MapEntity mapEntity;
            if (!MapUtil.TryMapItemToEntity(fe.DataContext, out mapEntity))
            {
                return;
            }

            _viewModel.OnEntityDoubleClick(mapEntity);
        }

        private void VisualizationLayerElement_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With DragMovePatch enabled, a press that arrives while an earlier press is still
            // tracked only clears tracking and is not handled, which leaves the earlier anchor
            // fields in place.
            if (DragMovePatch.IsEnabled && this._isPressTracked)
            {
                this._isPressTracked = false;
                return;
            }

            // Every other press starts from a clean drag state.
            this._anchorBeingDragged = null;
            this._anchorDragContext = null;
            this._isPressTracked = false;
            Point pt = e.GetPosition(this.MapElement);
            AnchorPoint anchorPoint = null;
            {
                // The view model hit-tests anchors using the cursor point in map-control pixels.
                anchorPoint = _viewModel.GetAnchor(pt);
            }

            // no anchor - do nothing
            if (anchorPoint == null)
            {
                return;
            }

            this._anchorBeingDragged = anchorPoint;

            this._dragModifierKeys = Keyboard.Modifiers;
            this._origCursorLocation = pt;

            this._isPressTracked = true;
            this._dragStartTime = DateTime.Now;

            // Marked handled only when an anchor was hit, so presses elsewhere still reach the
            // layer and map handlers.
            e.Handled = true;
        }

        private void MapElement_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves count only between an accepted anchor press and its release, and only while
            // the left button is still down.
            if (this._anchorBeingDragged == null || !this._isPressTracked)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            e.Handled = true;

            Point pt = e.GetPosition(this.MapElement);
            // loc starts empty and is computed at most once per move, either when the drag starts
            // or just before DragAnchor.
            Location loc = Location.Empty;
            if (_anchorDragContext == null)
            {
                double deltaX = pt.X - this._origCursorLocation.X;
                double deltaY = pt.Y - this._origCursorLocation.Y;
                // The drag starts only after the cursor moves more than 3 pixels on either axis;
                // for example a move of (2, 2) is still a possible click, while (4, 0) starts a
                // drag.
                if (Math.Abs(deltaX) > 3 || Math.Abs(deltaY) > 3)
                {
                    if (loc.IsEmpty)
                    {
                        loc = Location.GetCoordinates(this.MapElement, pt);
                    }

                    // The view model can refuse the drag by returning null or by returning a
                    // context with no anchor; either case ends the gesture.
                    _anchorDragContext = _viewModel.CreateAnchorDragContext(_anchorBeingDragged, _dragModifierKeys, loc);
                    if (_anchorDragContext == null)
                    {
                        _anchorBeingDragged = null;
                        _isPressTracked = false;
                        return;
                    }

                    // The drag goes on with the context's anchor, which may differ from the one
                    // pressed.
                    _anchorBeingDragged = _anchorDragContext.Anchor;
                    if (_anchorBeingDragged == null)
                    {
                        _isPressTracked = false;
                        _anchorDragContext = null;
                        return;
                    }
                }
            }

            // Below the threshold nothing is sent to the view model.
            if (_anchorDragContext == null)
            {
                return;
            }

            if (loc.IsEmpty)
            {
                loc = Location.GetCoordinates(this.MapElement, pt);
            }

            // Each later move sends the cursor's geographic coordinates for the same context.
            _viewModel.DragAnchor(_anchorDragContext, loc);
        }

        private void MapElement_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only releases that end an anchor press are handled here; all other releases pass
            // through to the map.
            if (this._anchorBeingDragged == null)
            {
                return;
            }

            e.Handled = true;

            // State is reset before the branch, so the gesture ends whether it was a drag or a
            // click.
            bool wasDragging = _anchorDragContext != null;
            AnchorPoint anchorPoint = _anchorBeingDragged;
            this._anchorBeingDragged = null;
            _isPressTracked = false;
            _anchorDragContext = null;
            if (wasDragging)
            {
                return;
            }

            if (e.ChangedButton == MouseButton.Left)
            {
                var dt = DateTime.Now.Subtract(_dragStartTime);
                // A release within 200 ms of the press with no drag started is a click; for
                // example 150 ms raises it and 250 ms does nothing.
                if (dt.TotalMilliseconds < 200)
                {
                    // Click detected
                    this.RaiseAnchorClick(anchorPoint);
                }
            }
        }

        private void RaiseAnchorClick(AnchorPoint anchor)
        {
            // An anchor click goes to the same view-model call as a double click on the anchor's
            // owning entity.
            this._viewModel.OnEntityDoubleClick(anchor.Owner.Entity);
        }

        private void AnchorContextMenu_OnOpening(object sender, RadRoutedEventArgs e)
        {
            if (!(sender is RadContextMenu contextMenu))
            {
                e.Handled = true;
                return;
            }

            if (!(contextMenu.DataContext is AnchorPoint anchorPoint))
            {
                e.Handled = true;
                return;
            }

            int n = 0;
            foreach (object item in contextMenu.Items)
            {
                n++;
                if (!(item is RadMenuItem mi))
                {
                    continue;
                }

                // The delete item is shown only when the view model allows deleting this anchor.
                if (mi.Tag?.ToString() == "del")
                {
                    var deleteIsEnabled = _viewModel.CanDeleteAnchor(anchorPoint);
                    mi.Visibility = deleteIsEnabled
                        ? Visibility.Visible
                        : Visibility.Collapsed;

                    if (!deleteIsEnabled)
                    {
                        n--;
                    }
                }
            }
        }

        private void AnchorContextMenu_OnItemClick(object sender, RadRoutedEventArgs e)
        {
            if (!(sender is RadContextMenu contextMenu))
            {
                return;
            }

            if (!(contextMenu.DataContext is AnchorPoint anchorPoint))
            {
                return;
            }

            if (!(e.Source is RadMenuItem mi))
            {
                return;
            }

            // Only the del tag acts, and the anchor is taken from the menu's DataContext.
            if (mi.Tag?.ToString() == "del")
            {
                this._viewModel.DeleteAnchor(anchorPoint);
            }
        }

        private void EntityContextMenu_OnOpening(object sender, RadRoutedEventArgs e)
        {
            if (!(sender is RadContextMenu contextMenu))
            {
                return;
            }

            // The clicked element may map straight to an atom; if not, an entity with exactly one
            // atom stands for it. An entity with zero or several atoms hides the sub-element item,
            // and if no entity is found either, the visibility left from the previous opening
            // stays.
            FrameworkElement visualElement = contextMenu.GetClickedElement<FrameworkElement>();

            MapAtom atom = MapUtil.ElementToAtom(visualElement);
            if (atom == null)
            {
                MapEntity enb = MapUtil.ElementToEntity(visualElement);
                if (enb == null)
                {
                    return;
                }

                if (enb.Atoms.Count == 1)
                {
                    atom = enb.Atoms[0];
                }
            }

            this._editSubElementMenuItem.Visibility = atom != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void EntityContextMenu_OnItemClick(object sender, RadRoutedEventArgs e)
        {
            if (!(sender is RadContextMenu contextMenu))
            {
                return;
            }

            if (!(e.Source is RadMenuItem mi))
            {
                return;
            }

            FrameworkElement cel = contextMenu.GetClickedElement<FrameworkElement>();

            MapEntity entity = MapUtil.ElementToEntity(cel);
            if (entity == null)
            {
                return;
            }

            MapAtom atom = MapUtil.ElementToAtom(cel);
            // Same resolution as in the Opening handler, which hides edit2 whenever this yields no
            // atom.
            if (atom == null && entity.Atoms.Count == 1)
            {
                atom = entity.Atoms[0];
            }

            // Dispatch uses the tags set in OnModelLoaded; any other tag does nothing.
            switch (mi.Tag?.ToString())
            {
                case "edit1":
                    _viewModel.EditEntity(entity);
                    break;
                case "edit2":
                    _viewModel.EditAtom(atom);
                    break;
                case "del":
                    _viewModel.DeleteEntity(entity);
                    break;
            }
        }


        /// <summary>
        /// A drag is accepted only when it carries an overlay document whose potential roles
        /// include Icon. That document may sit inside a bar item or come directly as a widget, and
        /// the bar item format is checked first. The result is cached for OnDragOver and OnDrop.
        /// </summary>
        void IMapDesignerView.OnDragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
            e.Effects = DragDropEffects.None;

            // Reset on each entry so the result of an earlier drag never carries over.
            _dropVictimGot = false;
            _dropWidget = null;

            if (e.Data.GetDataPresent(AppDataFormats.BarItem))
            {
                IGridBarItem barItem = (IGridBarItem)e.Data.GetData(AppDataFormats.BarItem);
                if (barItem == null)
                {
                    return;
                }

                _dropWidget = barItem.Document as IOverlayDocument;
            }
            else if (e.Data.GetDataPresent(AppDataFormats.Widget))
            {
                _dropWidget = e.Data.GetData(AppDataFormats.Widget) as IOverlayDocument;
            }

            if (_dropWidget == null)
            {
                return;
            }

            if (!_dropWidget.PotentialDocumentRoles.HasFlag(DocumentRoles.Icon))
            {
                return;
            }

            _dropVictimGot = true;
            e.Effects = DragDropEffects.Copy;
            RedrawDropPresentation(e);
        }

        void IMapDesignerView.OnDragLeave(object sender, DragEventArgs e)
        {
            // Clearing the widget makes OnDrop ignore a drop that was not preceded by a fresh
            // OnDragEnter.
            _dropWidget = null;
        }

        void IMapDesignerView.OnDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            // Effects fall back to None on every move and become Copy only while the entered drag
            // is accepted.
            e.Effects = DragDropEffects.None;

            if (!_dropVictimGot)
            {
                return;
            }

            e.Effects = DragDropEffects.Copy;
            RedrawDropPresentation(e);
        }

        private void RedrawDropPresentation(DragEventArgs e)
        {
        }

        void IMapDesignerView.OnDrop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            e.Effects = DragDropEffects.None;

            if (!_dropVictimGot)
            {
                return;
            }

            if (_dropWidget == null)
            {
                return;
            }

            // The widget is taken and then cleared so the same drag is not applied twice.
            IOverlayDocument wi = _dropWidget;
            _dropWidget = null;

            // A drop on a point entity adds the serialized widget to that entity. A drop anywhere
            // else turns the drop position into geographic coordinates and creates a new entity
            // carrying the widget. The async calls are not awaited here.
            string widgetString = MapWidgetAtom.SerializeWidgetToXmlString(wi);
            if (MapUtil.ElementToEntity(e.OriginalSource as FrameworkElement) is MapPointEntity pointEntity)
            {
                _viewModel.AddWidgetToEntityAsync(pointEntity, widgetString);
            }
            else
            {
                Point pt = e.GetPosition(this.MapElement);
                Location loc = Location.GetCoordinates(this.MapElement, pt);
                _viewModel.AddEntityWithWidgetAsync(loc, widgetString);
            }

            wi.IsSelected = true;
            e.Effects = DragDropEffects.Copy;
        }
    }
}
