/*
 * A WPF Canvas that, while IsDesignMode is on, lets the user press and drag its CanvasItem
 * children to new positions and reports clicks on the canvas and its widgets. The left-button
 * press records the item, the cursor point and the item's horizontal and vertical anchor offsets.
 * Each move recomputes those offsets from the cursor delta, snaps them to a 4-unit grid, keeps the
 * item inside the panel unless AllowDragOutOfView is set, and writes them back as Canvas attached
 * properties. The mouse-up ends the drag and either lets the item's widget proxy update after a
 * real drag or raises a design click when the cursor barely moved. The drag state lives in
 * instance fields shared by these handlers, so a move does nothing until a press has filled them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Belbeno.Oik.Utils;
using Math = System.Math;

namespace AppBaseNs.ShellServices {
    public class CanvasPanel : Canvas {
        public static readonly DependencyProperty CanBeDraggedProperty;
        public static readonly DependencyProperty IsDesignModeProperty;
        public static readonly DependencyProperty AllowDragOutOfViewProperty;

        /// <summary>
        /// Serves as both the drag threshold (movement beyond 4 units on either axis counts as a
        /// drag) and the snapping step for every offset written during a drag.
        /// </summary>
        private const int GridCell = 4;

        private CanvasItem _elementBeingDragged;
        private bool _isTopLeftOnly;
        private Point _origCursorLocation;
        /// <summary>
        /// Anchor snapshots taken at press time; the move handler flips their UseOffset1 flags when
        /// IsAutoSide moves the anchor to another edge mid-drag.
        /// </summary>
        private OffsetPair _origHorizOffset;
        private OffsetPair _origVertOffset;

        /// <summary>
        /// Set only after a draggable item and its offsets were recorded, so moves that follow a
        /// press on empty canvas or a non-draggable child are ignored.
        /// </summary>
        private bool _isPressTracked;
        /// <summary>
        /// Latched once the cursor leaves the threshold; mouse-up uses it to tell a drag from a
        /// click.
        /// </summary>
        private bool _isDragStarted;

        /// <summary>
        /// A null element reads as not draggable instead of throwing.
        /// </summary>
        public static bool GetCanBeDragged(UIElement uiElement) {
            if (uiElement == null) {
                return false;
            }

            return (bool)uiElement.GetValue(CanBeDraggedProperty);
        }
        public static void SetCanBeDragged(UIElement uiElement, bool value) {
            uiElement?.SetValue(CanBeDraggedProperty, value);
        }

        static CanvasPanel() {
            IsDesignModeProperty = DependencyProperty.Register("IsDesignMode", typeof(bool), typeof(CanvasPanel), new PropertyMetadata(BooleanBoxes.FalseBox /*false*/));

            AllowDragOutOfViewProperty = DependencyProperty.Register("AllowDragOutOfView", typeof(bool), typeof(CanvasPanel), new UIPropertyMetadata(BooleanBoxes.FalseBox /*false*/));

            // The attached property defaults to true, so every child is draggable unless it
            // explicitly sets CanBeDragged to false.
            CanBeDraggedProperty = DependencyProperty.RegisterAttached("CanBeDragged", typeof(bool), typeof(CanvasPanel), new UIPropertyMetadata(BooleanBoxes.TrueBox /*true*/));
        }

        /// <summary>
        /// By default items switch their anchor side at the panel edges and the press is captured
        /// and marked handled.
        /// </summary>
        public CanvasPanel() {
            IsAutoSide = true;
            IsConservativeDesignMode = true;
        }

        public bool IsAutoSide {
            get; set;
        }

        /// <summary>
        /// When true, the press captures the mouse to the item and marks the event handled, so the
        /// item keeps receiving moves and children do not see the press.
        /// </summary>
        public bool IsConservativeDesignMode {
            get; set;
        }

        public bool IsDesignMode {
            get { return (bool)GetValue(IsDesignModeProperty); }
            set { SetValue(IsDesignModeProperty, value); }
        }

        public bool AllowDragOutOfView {
            get { return (bool)GetValue(AllowDragOutOfViewProperty); }
            set { SetValue(AllowDragOutOfViewProperty, value); }
        }

        public void BringToFront(UIElement element) {
            UpdateZOrder(element, true);
        }

        public void SendToBack(UIElement element) {
            UpdateZOrder(element, false);
        }

        /// <summary>
        /// Walks up from the hit element until reaching a direct child of this canvas; returns null
        /// when the chain ends without one.
        /// </summary>
        public UIElement FindCanvasChild(DependencyObject depObj) {
            while (depObj != null) {
                if (depObj is UIElement element && Children.Contains(element)) {
                    break;
                }

                // Visual and Visual3D nodes use the visual parent; other nodes such as text
                // content elements have only a logical parent.
                depObj = depObj is Visual || depObj is Visual3D ? VisualTreeHelper.GetParent(depObj) : LogicalTreeHelper.GetParent(depObj);
            }

            return depObj as UIElement;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            // State is cleared before the design-mode check so a previous, unfinished press can
            // never leak into this one.
            _elementBeingDragged = null;
            _isPressTracked = false;
            _isDragStarted = false;

            base.OnPreviewMouseLeftButtonDown(e);
            if (!IsDesignMode) {
                return;
            }

            _origCursorLocation = e.GetPosition(this);

            UIElement source = FindCanvasChild(e.OriginalSource as DependencyObject);
            if (source == null) {
                return;
            }

            CanvasItem item = source as CanvasItem;
            if (item == null) {
                return;
            }

            if (!GetCanBeDragged(source)) {
                return;
            }

            _elementBeingDragged = item;

            // Items linked to a document point are first rewritten to Left/Top so the drag only
            // has to handle one corner.
            _isTopLeftOnly = _elementBeingDragged.LinkType == WidgetLinkType.ToDocumentPoint;

            if (IsConservativeDesignMode) {
                _elementBeingDragged.CaptureMouse();
            }

            // For a TopLeft-only item an unset Left or Top is treated as 0.
            if (_isTopLeftOnly) {
                CoerceCanvasOffsetAsTopLeft(_elementBeingDragged);

                double left = GetLeft(_elementBeingDragged);
                double top = GetTop(_elementBeingDragged);
                if (double.IsNaN(left)) {
                    left = 0d;
                }
                if (double.IsNaN(top)) {
                    top = 0d;
                }

                _origHorizOffset = new OffsetPair { UseOffset1 = true, Offset1 = left };
                _origVertOffset = new OffsetPair { UseOffset1 = true, Offset1 = top };

            } else {
                Size renderSize = _elementBeingDragged.RenderSize;

                double left = GetLeft(_elementBeingDragged);
                double right = GetRight(_elementBeingDragged);
                double top = GetTop(_elementBeingDragged);
                double bottom = GetBottom(_elementBeingDragged);

                // Left is used when it is set or when neither Left nor Right is set; Right is used
                // only when it alone is set. The same rule holds for Top and Bottom.
                bool useLeft = !double.IsNaN(left) || double.IsNaN(right);
                bool useTop = !double.IsNaN(top) || double.IsNaN(bottom);

                if (useLeft) {
                    if (double.IsNaN(left)) {
                        left = 0d;
                    }
                    // The opposite offset is derived from panel and item size, so the move handler
                    // can switch sides without re-measuring; e.g. a panel 800 wide, Left 100 and
                    // width 200 gives Right 500.
                    right = ActualWidth - left - renderSize.Width;
                } else {
                    if (double.IsNaN(right)) {
                        right = 0d;
                    }
                    left = ActualWidth - right - renderSize.Width;
                }

                if (useTop) {
                    if (double.IsNaN(top)) {
                        top = 0d;
                    }
                    bottom = ActualHeight - top - renderSize.Height;
                } else {
                    if (double.IsNaN(bottom)) {
                        bottom = 0d;
                    }
                    top = ActualHeight - bottom - renderSize.Height;
                }

                _origHorizOffset = new OffsetPair { UseOffset1 = useLeft, Offset1 = left, Offset2 = right };
                _origVertOffset = new OffsetPair { UseOffset1 = useTop, Offset1 = top, Offset2 = bottom };
            }

            // Tracking starts only after both offset snapshots exist, which the move handler
            // relies on.
            _isPressTracked = true;

            if (IsConservativeDesignMode) {
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e) {
            base.OnPreviewMouseMove(e);

            OnPreviewMouseMoveImpl(e);
        }

        /// <summary>
        /// Runs on every preview move; it returns unless a press is being tracked and the left
        /// button is still held, so a release outside the panel stops updates.
        /// </summary>
        private void OnPreviewMouseMoveImpl(MouseEventArgs e) {
            if (_elementBeingDragged == null || !_isPressTracked) {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed) {
                return;
            }

            Point cursorLocation = e.GetPosition(this);

            double horizOffset;
            double vertOffset;

            double x = cursorLocation.X - _origCursorLocation.X;
            double y = cursorLocation.Y - _origCursorLocation.Y;

            // Once set, the flag stays true even if the cursor returns near the start point; the
            // item is still repositioned before the threshold is crossed.
            if (!_isDragStarted) {
                _isDragStarted = Math.Abs(x) > GridCell || Math.Abs(y) > GridCell;
            }

            // Determine the horizontal offset.
            if (_origHorizOffset.UseOffset1) {
                horizOffset = _origHorizOffset.Offset + x;
            } else {
                // When anchored to the right or bottom, moving the cursor right or down shrinks
                // the distance to that edge, so the delta is subtracted.
                horizOffset = _origHorizOffset.Offset - x;
            }
            // Math.Round rounds halves to even, so 10 becomes 8 (2.5 rounds to 2) while 14 becomes
            // 16 (3.5 rounds to 4).
            horizOffset = RoundToGrid(horizOffset);

            // Determine the vertical offset.
            if (_origVertOffset.UseOffset1) {
                vertOffset = _origVertOffset.Offset + y;
            } else {
                vertOffset = _origVertOffset.Offset - y;
            }
            vertOffset = RoundToGrid(vertOffset);

            if (!AllowDragOutOfView) {
                // Determine if the element has been dragged out of the panel's bounds, and
                // make sure it stays within the bounds.

                Rect elemRect = CalculateDragElementRect(horizOffset, vertOffset);
                bool outOfLeft = elemRect.Left < 0;
                bool outOfRight = elemRect.Right > ActualWidth;
                bool outOfTop = elemRect.Top < 0;
                bool outOfBottom = elemRect.Bottom > ActualHeight;

                // With IsAutoSide the item is pinned to the edge it crossed and that edge becomes
                // its new anchor, so later moves measure from it.
                if (IsAutoSide && !_isTopLeftOnly) {
                    if (outOfLeft) {
                        _origHorizOffset.UseOffset1 = true;
                        horizOffset = 0d;
                    } else if (outOfRight) {
                        _origHorizOffset.UseOffset1 = false;
                        horizOffset = 0d;
                    }
                    if (outOfTop) {
                        _origVertOffset.UseOffset1 = true;
                        vertOffset = 0d;
                    } else if (outOfBottom) {
                        _origVertOffset.UseOffset1 = false;
                        vertOffset = 0d;
                    }
                } else {
                    if (outOfLeft) {
                        // A right-anchored item is clamped by distance from the right edge; e.g.
                        // panel width 500 and item width 100 gives Right 400, which puts its left
                        // edge at 0.
                        horizOffset = _origHorizOffset.UseOffset1 ? 0d : ActualWidth - elemRect.Width;
                    } else if (outOfRight) {
                        horizOffset = _origHorizOffset.UseOffset1 ? ActualWidth - elemRect.Width : 0d;
                    }
                    if (outOfTop) {
                        vertOffset = _origVertOffset.UseOffset1 ? 0d : ActualHeight - elemRect.Height;
                    } else if (outOfBottom) {
                        vertOffset = _origVertOffset.UseOffset1 ? ActualHeight - elemRect.Height : 0d;
                    }
                }
            }

            // The unused side of each axis is set to NaN so Canvas places the item by the anchor
            // side only.
            SetLeft(_elementBeingDragged, _origHorizOffset.UseOffset1 ? horizOffset : double.NaN);
            SetRight(_elementBeingDragged, _origHorizOffset.UseOffset1 ? double.NaN : horizOffset);
            SetTop(_elementBeingDragged, _origVertOffset.UseOffset1 ? vertOffset : double.NaN);
            SetBottom(_elementBeingDragged, _origVertOffset.UseOffset1 ? double.NaN : vertOffset);

            // Marks the item as changed and refreshes its visuals on every move, even before the
            // drag threshold is passed.
            _elementBeingDragged.IsModified = true;
            _elementBeingDragged.UpdateAppearance();
        }

        private double RoundToGrid(double value) {
            return Math.Round(value / GridCell) * GridCell;
        }

        /// <summary>
        /// Handles any button; releasing right or middle also ends a tracked drag but never counts
        /// as a click.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e) {
            base.OnPreviewMouseUp(e);
            if (!IsDesignMode) {
                return;
            }

            // No item was pressed, so a left release is reported as a click on the empty design
            // canvas.
            if (_elementBeingDragged == null) {
                if (e.ChangedButton == MouseButton.Left) {
                    Infrastructure.RaiseDesignCanvasClick(this);
                }
                return;
            }

            e.Handled = true;

            // The field is cleared before capture is released so the move handler already sees no
            // drag in progress while the capture change is processed.
            CanvasItem element = _elementBeingDragged;
            _elementBeingDragged = null;
            element.ReleaseMouseCapture();

            // After a real drag only a widget proxy is told the new panel size; a widget without a
            // proxy gets no update here.
            if (_isDragStarted) {
                ParseElement(element, out _, out _, out IWidgetProxy widgetProxy);
                widgetProxy?.UpdateAfterDesign(ActualWidth, ActualHeight);
            } else if (e.ChangedButton == MouseButton.Left) {
                OnDesignClick(element);
            }

            _isPressTracked = false;
            _isDragStarted = false;
        }

        /// <summary>
        /// Does nothing unless the item's DataContext yields a widget; otherwise the item is marked
        /// selected and the click is reported for the canvas workspace.
        /// </summary>
        protected virtual void OnDesignClick(UIElement element) {
            ParseElement(element, out CanvasItem item, out IWidget widget, out IWidgetProxy _);
            if (widget == null) {
                return;
            }

            item.IsSelected = true;
            Infrastructure.RaiseDesignWidgetClick(element, widget, WidgetPlace.CanvasWorkspace);
        }

        /// <summary>
        /// For a non-CanvasItem all outputs are null. A DataContext that is an IWidget is taken
        /// directly and leaves the proxy null; a proxy supplies both itself and its Document.
        /// </summary>
        private static void ParseElement(UIElement element, out CanvasItem item, out IWidget widget, out IWidgetProxy widgetProxy) {
            item = element as CanvasItem;
            widget = null;
            widgetProxy = null;
            if (item == null) {
                return;
            }

            object context = item.DataContext;
            if (context is IWidget w) {
                widget = w;
            } else if (context is IWidgetProxy proxy) {
                widgetProxy = proxy;
                widget = proxy.Document;
            }
        }

        /// <summary>
        /// Converts the offsets for either anchor side back to a left/top rectangle of the item's
        /// rendered size, so the bounds test compares the same edges regardless of anchor.
        /// </summary>
        private Rect CalculateDragElementRect(double newHorizOffset, double newVertOffset) {
            if (_elementBeingDragged == null) {
                throw new InvalidOperationException("ElementBeingDragged is null.");
            }

            Size deflectedSize = _elementBeingDragged.RenderSize;

            double x;
            if (_origHorizOffset.UseOffset1) {
                x = newHorizOffset;
            } else {
                // For a right anchor, left = panel width - right offset - item width; e.g. 800 -
                // 50 - 100 = 650.
                x = ActualWidth - newHorizOffset - deflectedSize.Width;
            }

            double y;
            if (_origVertOffset.UseOffset1) {
                y = newVertOffset;
            } else {
                y = ActualHeight - newVertOffset - deflectedSize.Height;
            }

            return new Rect(new Point(x, y), deflectedSize);
        }

        /// <summary>
        /// Throws for a null element or one that is not a direct child.
        /// </summary>
        private void UpdateZOrder(UIElement element, bool bringToFront) {
            if (element == null) {
                throw new ArgumentNullException("element");
            }
            if (!Children.Contains(element)) {
                throw new ArgumentException("Must be a child element of the Canvas.", "element");
            }

            // For bring-to-front the target index is the count of non-collapsed children minus
            // one; e.g. five children with one collapsed gives 3. Send-to-back always uses 0.
            int orderIdx = -1;

            if (bringToFront) {
                foreach (UIElement elem in Children) {
                    if (elem.Visibility != Visibility.Collapsed) {
                        orderIdx++;
                    }
                }
            } else {
                orderIdx = 0;
            }

            // Front moves shift the items above the element down by one and back moves shift the
            // items below it up by one; with only one visible child the target is 0, so the
            // adjustment is +1.
            int adjust = orderIdx == 0 ? 1 : -1;
            int curZIndex = GetZIndex(element);

            foreach (UIElement elem in Children) {
                if (elem == element) {
                    SetZIndex(element, orderIdx);
                } else {
                    int elemZIndex = GetZIndex(elem);
                    // Only children strictly above (front) or below (back) the element's old
                    // ZIndex move; e.g. sending the item at 2 to back in 0,1,2 yields 1,2,0.
                    if (bringToFront && curZIndex < elemZIndex || !bringToFront && elemZIndex < curZIndex) {
                        SetZIndex(elem, elemZIndex + adjust);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites a right or bottom anchored item as Left/Top using its ActualWidth/ActualHeight,
        /// leaving the other axis unchanged; the offset values come from WpfHelper.GetCanvasOffset.
        /// </summary>
        private void CoerceCanvasOffsetAsTopLeft(FrameworkElement targetElement) {
            WpfHelper.GetCanvasOffset(targetElement, out Corner corner, out double offset1, out double offset2);
            if (corner == Corner.TopLeft) {
                return;
            }

            double targetElemWidth = targetElement.ActualWidth;
            double targetElemHeight = targetElement.ActualHeight;

            switch (corner) {
                case Corner.TopRight:
                    SetLeft(targetElement, ActualWidth - offset1 - targetElemWidth);
                    SetRight(targetElement, double.NaN);
                    break;
                case Corner.BottomLeft:
                    SetTop(targetElement, ActualHeight - offset2 - targetElemHeight);
                    SetBottom(targetElement, double.NaN);
                    break;
                case Corner.BottomRight:
                    SetLeft(targetElement, ActualWidth - offset1 - targetElemWidth);
                    SetRight(targetElement, double.NaN);
                    SetTop(targetElement, ActualHeight - offset2 - targetElemHeight);
                    SetBottom(targetElement, double.NaN);
                    break;
            }
        }
    }
}
