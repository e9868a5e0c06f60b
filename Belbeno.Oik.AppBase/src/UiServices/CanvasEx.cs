/*
 * A Canvas that, in design mode, lets the user drag its direct children with the left mouse button
 * and can also move a child to the front or back of the z-order. A press finds the child to drag,
 * captures the mouse, and records the cursor position and the child's distance from both edges on
 * each axis. Each move adds the cursor delta to the edge the child is anchored to and snaps the
 * result to a 4-unit grid. Unless AllowDragOutOfView is set, the child is kept inside the canvas.
 * The release frees the mouse capture and clears the drag fields, so a move only acts between a
 * tracked press and its release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Belbeno.Oik.Utils;

namespace AppBaseNs.UiServices
{
	public class CanvasEx : Canvas
	{
		/// <summary>
		/// The drag fields below are set on a press, read on every move and cleared on release.
		/// </summary>
		private UIElement _elementBeingDragged;
		private Point _origCursorLocation;
		/// <summary>
		/// Holds the child's left and right distances, both computed at press time, plus which of
		/// the two the child is anchored to.
		/// </summary>
		private OffsetPair _origHorizOffset;
		private OffsetPair _origVertOffset;
		private bool _isPressTracked;
		private bool _isDragStarted;

		/// <summary>
		/// CanBeDragged is an attached property that defaults to true. IsDesignMode and
		/// AllowDragOutOfView default to false.
		/// </summary>
		public static readonly DependencyProperty CanBeDraggedProperty;
		public static readonly DependencyProperty IsDesignModeProperty;
		public static readonly DependencyProperty AllowDragOutOfViewProperty;

		/// <summary>
		/// A drag counts as started once the cursor moves more than this many units on either axis.
		/// </summary>
		private const int GridCell = 4;


		static CanvasEx()
		{
			IsDesignModeProperty = DependencyProperty.Register("IsDesignMode", typeof(bool), typeof(CanvasEx),
				new PropertyMetadata(BooleanBoxes.FalseBox));
			AllowDragOutOfViewProperty = DependencyProperty.Register("AllowDragOutOfView", typeof(bool), typeof(CanvasEx),
				new UIPropertyMetadata(BooleanBoxes.FalseBox));
			CanBeDraggedProperty = DependencyProperty.RegisterAttached("CanBeDragged", typeof(bool), typeof(CanvasEx),
				new UIPropertyMetadata(BooleanBoxes.TrueBox));
		}

		public CanvasEx()
		{
			IsAutoSide = true;
		}


		public bool IsAutoSide { get; set; }

		public static bool GetCanBeDragged(UIElement uiElement)
		{
			if (uiElement == null)
			{
				return false;
			}
			return (bool)uiElement.GetValue(CanBeDraggedProperty);
		}

		public static void SetCanBeDragged(UIElement uiElement, bool value)
		{
			uiElement?.SetValue(CanBeDraggedProperty, value);
		}

		public bool IsDesignMode
		{
			get { return (bool)GetValue(IsDesignModeProperty); }
			set { SetValue(IsDesignModeProperty, value); }
		}

		public bool AllowDragOutOfView
		{
			get { return (bool)GetValue(AllowDragOutOfViewProperty); }
			set { SetValue(AllowDragOutOfViewProperty, value); }
		}

		public void BringToFront(UIElement element)
		{
			UpdateZOrder(element, true);
		}

		public void SendToBack(UIElement element)
		{
			UpdateZOrder(element, false);
		}

		/// <summary>
		/// Walks up from the element under the cursor to the canvas child that contains it. If any
		/// UIElement on the way has CanBeDragged set to false, the method returns null, and it also
		/// returns null when the walk reaches the root without meeting a child. Visual and Visual3D
		/// nodes are climbed through the visual tree; other nodes, such as content elements, are
		/// climbed through the logical tree.
		/// </summary>
		public UIElement FindCanvasChildForDrag(DependencyObject depObj)
		{
			while (depObj != null)
			{
				if (depObj is UIElement element)
				{
					if (!GetCanBeDragged(element))
					{
						return null;
					}
					if (Children.Contains(element))
						break;
				}
				if (depObj is Visual || depObj is Visual3D)
				{
					depObj = VisualTreeHelper.GetParent(depObj);
				}
				else
				{
					depObj = LogicalTreeHelper.GetParent(depObj);
				}
			}
			return depObj as UIElement;
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// The state is reset on every press, even outside design mode, so a stale drag cannot
			// continue.
			_elementBeingDragged = null;
			_isPressTracked = false;
			_isDragStarted = false;

			base.OnPreviewMouseLeftButtonDown(e);

			if (!IsDesignMode)
				return;

			_origCursorLocation = e.GetPosition(this);
			var uiElement = FindCanvasChildForDrag(e.OriginalSource as DependencyObject);
			if (uiElement == null)
				return;

			_elementBeingDragged = uiElement;
			// With the mouse captured, moves and the release still arrive while the cursor is
			// outside the child.
			_elementBeingDragged.CaptureMouse();

			var size = _elementBeingDragged.RenderSize;
			double origHorizLeft = GetLeft(_elementBeingDragged);
			double origHorizRight = GetRight(_elementBeingDragged);
			double origVertTop = GetTop(_elementBeingDragged);
			double origVertBottom = GetBottom(_elementBeingDragged);

			// The child is anchored to the left unless only Right is set; when both are NaN it is
			// anchored left at 0. The vertical axis follows the same rule with Top and Bottom.
			var useOffsets1x = !double.IsNaN(origHorizLeft) || double.IsNaN(origHorizRight);
			var useOffsets1y = !double.IsNaN(origVertTop) || double.IsNaN(origVertBottom);

			if (useOffsets1x)
			{
				if (double.IsNaN(origHorizLeft))
				{
					origHorizLeft = 0;
				}
				// The opposite offset is derived from the child's size. For example, on a canvas
				// 200 wide, a child 50 wide at Left 30 gets Right = 200 - 30 - 50 = 120.
				origHorizRight = (ActualWidth - origHorizLeft) - size.Width;
			}
			else
			{
				if (double.IsNaN(origHorizRight))
				{
					origHorizRight = 0;
				}
				origHorizLeft = (ActualWidth - origHorizRight) - size.Width;
			}
			
			if (useOffsets1y)
			{
				if (double.IsNaN(origVertTop))
				{
					origVertTop = 0;
				}
				origVertBottom = (ActualHeight - origVertTop) - size.Height;
			}
			else
			{
				if (double.IsNaN(origVertBottom))
				{
					origVertBottom = 0;
				}
				origVertTop = (ActualHeight - origVertBottom) - size.Height;
			}

			_origHorizOffset = new OffsetPair()
			{
				UseOffset1 = useOffsets1x,
				Offset1 = origHorizLeft,
				Offset2 = origHorizRight
			};

			_origVertOffset = new OffsetPair()
			{
				UseOffset1 = useOffsets1y,
				Offset1 = origVertTop,
				Offset2 = origVertBottom
			};

			_isPressTracked = true;
			// Marking the press handled keeps the child from acting on the click while it is being
			// dragged.
			e.Handled = true;
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);
			OnPreviewMouseMoveImpl(e);
		}

		private void OnPreviewMouseMoveImpl(MouseEventArgs e)
		{
			// Moves only act after a press that found a child and while the left button is still
			// down.
			if (_elementBeingDragged == null || !_isPressTracked)
				return;

			if (e.LeftButton != MouseButtonState.Pressed)
				return;

			var cursorLocation = e.GetPosition(this);
			var deltaX = cursorLocation.X - _origCursorLocation.X;
			var deltaY = cursorLocation.Y - _origCursorLocation.Y;

			if (!_isDragStarted)
				_isDragStarted = Math.Abs(deltaX) > GridCell || Math.Abs(deltaY) > GridCell;

			double newOffsX;
			if (_origHorizOffset.UseOffset1)
			{
				newOffsX = _origHorizOffset.Offset + deltaX;
			}
			else
			{
				// When the child is anchored to the right, moving the cursor right shrinks the
				// Right offset, so the delta is subtracted.
				newOffsX = _origHorizOffset.Offset - deltaX;
			}
			newOffsX = RoundToGrid(newOffsX);

			double newOffsY;
			if (_origVertOffset.UseOffset1)
			{
				newOffsY = _origVertOffset.Offset + deltaY;
			}
			else
			{
				newOffsY = _origVertOffset.Offset - deltaY;
			}
			newOffsY = RoundToGrid(newOffsY);

			if (!AllowDragOutOfView)
			{
				// The bounds are checked on the rectangle the child would occupy, expressed in
				// canvas coordinates.
				var newRect = CalculateDragElementRect(newOffsX, newOffsY);
				var outOfBoundsOnLeft = newRect.Left < 0;
				var outOfBoundsOnRight = newRect.Right > ActualWidth;
				var outOfBoundsOnTop = newRect.Top < 0;
				var outOfBoundsOnBottom = newRect.Bottom > ActualHeight;

				// In auto-side mode, hitting an edge re-anchors the child to that edge at offset
				// 0. Later moves then use the other offset stored at press time, which stays
				// consistent because both offsets were derived together.
				if (IsAutoSide)
				{
                    if (outOfBoundsOnLeft)
	                {
		                _origHorizOffset.UseOffset1 = true;
		                newOffsX = 0;
	                }
	                else if(outOfBoundsOnRight)
	                {
		                _origHorizOffset.UseOffset1 = false;
		                newOffsX = 0;
	                }
					
	                if (outOfBoundsOnTop)
	                {
		                _origVertOffset.UseOffset1 = true;
		                newOffsY = 0;
	                }
	                else if(outOfBoundsOnBottom)
	                {
		                _origVertOffset.UseOffset1 = false;
		                newOffsY = 0;
	                }
				}
				else
				{
					if (outOfBoundsOnLeft)
					{
						// Clamping without changing the anchor: when the child is anchored right
						// and leaves on the left, Right becomes ActualWidth minus the child's
						// width, which puts its left edge at 0.
						newOffsX = _origHorizOffset.UseOffset1 ? 0 : (ActualWidth - newRect.Width);
					}
					else if(outOfBoundsOnRight)
					{
						newOffsX = _origHorizOffset.UseOffset1 ? (ActualWidth - newRect.Width) : 0; 
					}

					if (outOfBoundsOnTop)
					{
						newOffsY = _origVertOffset.UseOffset1 ? 0 : (ActualHeight - newRect.Height);
					}
					else if(outOfBoundsOnBottom)
					{
						newOffsY = _origVertOffset.UseOffset1 ? (ActualHeight - newRect.Height) : 0;
					}
				}
			}

			// The side that is not used is set to NaN so that Canvas positions the child by a
			// single edge on each axis.
			SetLeft(_elementBeingDragged, _origHorizOffset.UseOffset1 ? newOffsX : double.NaN);
			SetRight(_elementBeingDragged, _origHorizOffset.UseOffset1 ? double.NaN : newOffsX);
			SetTop(_elementBeingDragged, _origVertOffset.UseOffset1 ? newOffsY : double.NaN);
			SetBottom(_elementBeingDragged, _origVertOffset.UseOffset1 ? double.NaN : newOffsY);
		}

		/// <summary>
		/// Math.Round rounds halves to even. For example, 10 / 4 = 2.5 rounds to 2, giving 8, while
		/// 11 / 4 = 2.75 rounds to 3, giving 12.
		/// </summary>
		private static double RoundToGrid(double value)
		{
			return Math.Round(value / 4.0) * 4.0;
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseUp(e);
			
			if (!IsDesignMode)
				return;

			if (_elementBeingDragged == null)
				return;

			// Releasing any mouse button ends the drag; the handler is skipped outside design mode
			// or when nothing is being dragged.
			e.Handled = true;

			var element = _elementBeingDragged;
			_elementBeingDragged = null;
			element.ReleaseMouseCapture();
			_isPressTracked = false;
			_isDragStarted = false;
		}

		/// <summary>
		/// Converts an anchored offset back to a top-left point. For example, with Right = 10 on a
		/// canvas 200 wide and a child 50 wide, x = 200 - 10 - 50 = 140.
		/// </summary>
		private Rect CalculateDragElementRect(double newHorizOffset, double newVertOffset)
		{
			if (_elementBeingDragged == null)
				throw new InvalidOperationException("ElementBeingDragged is null.");

			var size = _elementBeingDragged.RenderSize;

			double newX;
			if (_origHorizOffset.UseOffset1)
			{
				newX = newHorizOffset;
			}
			else
			{
				newX = (ActualWidth - newHorizOffset) - size.Width;
			}

			double newY;
			if (_origVertOffset.UseOffset1)
			{
				newY = newVertOffset;
			}
			else
			{
				newY = (ActualHeight - newVertOffset) - size.Height;
			}

			return new Rect(new Point(newX, newY), size);
		}

		/// <summary>
		/// Bringing a child to the front gives it an index equal to the number of non-collapsed
		/// children minus 1 and lowers by one every child that sat above it. Sending it to the back
		/// gives it 0 and raises every child that sat below it. For example, with A=0, B=1 and C=2,
		/// bringing A to the front gives A=2, B=0, C=1. Collapsed children are left out of the
		/// count but are still shifted.
		/// </summary>
		private void UpdateZOrder(UIElement element, bool bringToFront)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			if (!Children.Contains(element))
				throw new ArgumentException("Must be a child element of the Canvas.", "element");

			int zIndexBase;
			if (bringToFront)
			{
				zIndexBase = -1;
				foreach (UIElement child in Children)
				{
					if (child.Visibility != Visibility.Collapsed)
					{
						zIndexBase++;
					}
				}
			}
			else
			{
				zIndexBase = 0;
			}

			int inc = (zIndexBase == 0) ? 1 : -1;
			int elementCurrZIndex = GetZIndex(element);

			foreach (UIElement child in Children)
			{
				if (child == element)
				{
					SetZIndex(element, zIndexBase);
				}
				else
				{
					int currZIndex = GetZIndex(child);
					if ((bringToFront && elementCurrZIndex < currZIndex) ||
						(!bringToFront && currZIndex < elementCurrZIndex))
					{
						SetZIndex(child, currZIndex + inc);
					}
				}
			}
		}

		/// <summary>
		/// Because this is a struct held in fields, assigning UseOffset1 on those fields changes
		/// the stored value in place.
		/// </summary>
		private struct OffsetPair
		{
			public bool UseOffset1;
			public double Offset1;
			public double Offset2;

			public double Offset => UseOffset1 ? Offset1 : Offset2;
		}
	}
}
