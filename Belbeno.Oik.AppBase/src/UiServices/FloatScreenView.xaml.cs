/*
 * Lets the user drag a dialog grid across a canvas with the left mouse button from its mouse
 * handlers. The press resolves both opposite Canvas offsets per axis and which side anchors the
 * element. Each move past an 8-pixel threshold rewrites the anchored offset, clamping to an edge
 * or switching edges according to the view model's flags. The release ends tracking and frees the
 * mouse capture, and the tracking fields carry state from press to move to release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Utils;
using Serilog.Events;

namespace AppBaseNs.UiServices
{
	/// <summary>
	/// Логика взаимодействия для FloatScreenView.xaml
	/// </summary>
	internal partial class FloatScreenView : UserControl, IFloatScreenView
	{
		private FloatScreen _viewModel;
		/// <summary>
		/// Taken at press time: out-of-view dragging needs both the model flag and Shift held at
		/// that moment.
		/// </summary>
		private bool _allowDragOutOfView;
		private bool _isAutoSide;
		private Point _origCursorLocation;
		private bool _isPressTracked;
		/// <summary>
		/// Set once the cursor moves more than 8 pixels on either axis; until then the press counts
		/// as a click.
		/// </summary>
		private bool _isDragStarted;
		/// <summary>
		/// Per-axis snapshot from the press; UseOffset1 means Left or Top anchors the element, and
		/// the move handler may flip it mid-drag.
		/// </summary>
		private OffsetPair _origHorizOffset;
		private OffsetPair _origVertOffset;

		FrameworkElement IFloatScreenView.DialogElement => DialogElement;

		public FloatScreenView()
		{
			InitializeComponent();
		}

		public void OnModelLoaded(FloatScreen viewModel)
		{
			_viewModel = viewModel;
		}

		private void DialogElement_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// With this feature on, a press arriving while another is still tracked only resets
			// tracking.
			if (JoFeature.DragMovePatch.IsEnabled && _isPressTracked)
			{
				_isPressTracked = false;
				_isDragStarted = false;
				return;
			}

			_isPressTracked = false;
			_isDragStarted = false;

			// игнорировать клики по вложенным контролам (кроме UserControl и ContentControl),
			// чтобы не мешать их собственной обработке кликов
			if(e.OriginalSource is not DependencyObject start) return;
			Grid unit = DialogElement;
			var isInsideDialog = false;
			// Walks at most 15 visual parents; reaching DialogElement accepts the press, while an
			// input control on the way, a failed or null parent lookup, or running out of steps
			// abandons it.
			for (var i = 0; i < 15; i++)
			{
				if (start == unit)
				{
					isInsideDialog = true;
					break;
				}
				
				if(start is ButtonBase or (Control and not UserControl and not ContentControl)) return;

				try
				{
					start = VisualTreeHelper.GetParent(start);
				}
				catch (Exception)
				{
					return;
				}

				if (start == null) return;
			}
			if (!isInsideDialog) return;

			_allowDragOutOfView = _viewModel.AllowDragOutOfView && (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
			_isAutoSide = _viewModel.IsAutoSide;
			_origCursorLocation = e.GetPosition(CanvasElement);
			// Capture keeps move and release events coming to the dialog after the cursor leaves
			// it.
			unit.CaptureMouse();

			var elementSize = unit.RenderSize;
			var horizOffset1 = Canvas.GetLeft(unit);
			var horizOffset2 = Canvas.GetRight(unit);
			var vertOffset1 = Canvas.GetTop(unit);
			var vertOffset2 = Canvas.GetBottom(unit);
			// Left or Top anchors unless only the opposite offset is set; if neither is set, the
			// element anchors at Left or Top 0.
			bool useHorizOffset1 = !Double.IsNaN(horizOffset1) || Double.IsNaN(horizOffset2);
			bool useVertOffset1 = !Double.IsNaN(vertOffset1) || Double.IsNaN(vertOffset2);

			if (useHorizOffset1)
			{
				if (Double.IsNaN(horizOffset1)) horizOffset1 = 0;
				horizOffset2 = CanvasElement.ActualWidth - horizOffset1 - elementSize.Width;
			}
			else
			{
				if (Double.IsNaN(horizOffset2)) horizOffset2 = 0;
				// E.g. canvas width 1000, element width 200 and Right 100 give Left 1000 - 100 -
				// 200 = 700.
				horizOffset1 = CanvasElement.ActualWidth - horizOffset2 - elementSize.Width;
			}

			if (useVertOffset1)
			{
				if (Double.IsNaN(vertOffset1)) vertOffset1 = 0;
				vertOffset2 = CanvasElement.ActualHeight - vertOffset1 - elementSize.Height;
			}
			else
			{
				if (Double.IsNaN(vertOffset2)) vertOffset2 = 0;
				vertOffset1 = CanvasElement.ActualHeight - vertOffset2 - elementSize.Height;
			}

			_origHorizOffset = new OffsetPair {UseOffset1 = useHorizOffset1, Offset1 = horizOffset1, Offset2 = horizOffset2};
			_origVertOffset = new OffsetPair {UseOffset1 = useVertOffset1, Offset1 = vertOffset1, Offset2 = vertOffset2};

			_isPressTracked = true;
			e.Handled = true;
		}

		private void DialogElement_OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (!_isPressTracked) return;
			if (e.LeftButton != MouseButtonState.Pressed) return;

			Grid unit = DialogElement;

			var location = e.GetPosition(CanvasElement);
			var offsetX = location.X - _origCursorLocation.X; // положительное - переместили правее, изменилось положение Left и Right
			var offsetY = location.Y - _origCursorLocation.Y; // положительное - переместили ниже, изменилось положение Top и Bottom

			if (!_isDragStarted)
			{
				// A move of (5, 5) keeps waiting; (9, 0) starts the drag.
				_isDragStarted = Math.Abs(offsetX) > 8 || Math.Abs(offsetY) > 8;
				if (!_isDragStarted) return;
			}

			double newHorizOffset, newVertOffset;

			// Moving right grows a Left offset but shrinks a Right offset, hence the opposite
			// signs.
			if (_origHorizOffset.UseOffset1)
			{
				newHorizOffset = _origHorizOffset.Offset + offsetX;
			}
			else
			{
				newHorizOffset = _origHorizOffset.Offset - offsetX;
			}

			if (_origVertOffset.UseOffset1)
			{
				newVertOffset = _origVertOffset.Offset + offsetY;
			}
			else
			{
				newVertOffset = _origVertOffset.Offset - offsetY;
			}

			var newRect = CalculateDragElementRect(newHorizOffset, newVertOffset);

			var leftOutOfView = newRect.Left < 0;
			var rightOutOfView = newRect.Right > CanvasElement.ActualWidth;
			var topOutOfView = newRect.Top < 0;
			var bottomOutOfView = newRect.Bottom > CanvasElement.ActualHeight;

			if (!_allowDragOutOfView)
			{
				// Auto-side: crossing an edge re-anchors the element to that edge at offset 0,
				// pinning it there.
				if (_isAutoSide)
				{
					if (leftOutOfView)
					{
						_origHorizOffset.UseOffset1 = true;
						newHorizOffset = 0;
					}
					else if (rightOutOfView)
					{
						_origHorizOffset.UseOffset1 = false;
						newHorizOffset = 0;
					}

					if (topOutOfView)
					{
						_origVertOffset.UseOffset1 = true;
						newVertOffset = 0;
					}
					else if (bottomOutOfView)
					{
						_origVertOffset.UseOffset1 = false;
						newVertOffset = 0;
					}
				}
				else
				{
					// Fixed anchor: clamp inside the canvas, e.g. left-anchored on a 1000-wide
					// canvas with a 200-wide element, crossing the right edge gives Left 800.
					if (leftOutOfView)
					{
						newHorizOffset = _origHorizOffset.UseOffset1 ? 0 : CanvasElement.ActualWidth - newRect.Width;
					}
					else if (rightOutOfView)
					{
						newHorizOffset = _origHorizOffset.UseOffset1 ? CanvasElement.ActualWidth - newRect.Width : 0;
					}

					if (topOutOfView)
					{
						newVertOffset = _origVertOffset.UseOffset1 ? 0 : CanvasElement.ActualHeight - newRect.Height;
					}
					else if (bottomOutOfView)
					{
						newVertOffset = _origVertOffset.UseOffset1 ? CanvasElement.ActualHeight - newRect.Height : 0;
					}
				}
			}
			else if (_isAutoSide)
			{
				if (leftOutOfView)
				{
					_origHorizOffset.UseOffset1 = true;
					newHorizOffset = newRect.Left;
				}
				else if (rightOutOfView)
				{
					_origHorizOffset.UseOffset1 = false;
					newHorizOffset = CanvasElement.ActualWidth - newRect.Right;
				}

				if (topOutOfView)
				{
					_origVertOffset.UseOffset1 = true;
					newVertOffset = newRect.Top;
				}
				else if (bottomOutOfView)
				{
					_origVertOffset.UseOffset1 = false;
					newVertOffset = CanvasElement.ActualHeight - newRect.Bottom;
				}
			}

			// The unanchored side is set to NaN so each axis is positioned from one side only.
			var newLeft = _origHorizOffset.UseOffset1 ? newHorizOffset : double.NaN;
			var newRight = _origHorizOffset.UseOffset1 ? double.NaN : newHorizOffset;
			var newTop = _origVertOffset.UseOffset1 ? newVertOffset : double.NaN;
			var newBottom = _origVertOffset.UseOffset1 ? double.NaN : newVertOffset;

			Canvas.SetLeft(unit, newLeft);
			Canvas.SetRight(unit, newRight);
			Canvas.SetTop(unit, newTop);
			Canvas.SetBottom(unit, newBottom);
			e.Handled = true;
		}

		private void DialogElement_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!_isPressTracked) return;
			// A press that never became a drag leaves the release unhandled.
			e.Handled = _isDragStarted;
			DialogElement.ReleaseMouseCapture();
			_isPressTracked = false;
			_isDragStarted = false;
		}

		/// <summary>
		/// Converts the anchored offsets to a canvas rectangle at the current element size, e.g.
		/// Bottom 50 on a 600-high canvas with a 100-high element gives top 450.
		/// </summary>
		private Rect CalculateDragElementRect(double newHorizOffset, double newVertOffset)
		{
			var elementSize = DialogElement.RenderSize;
			double left, top;

			if (_origHorizOffset.UseOffset1)
			{
				left = newHorizOffset;
			}
			else
			{
				left = CanvasElement.ActualWidth - newHorizOffset - elementSize.Width;
			}

			if (_origVertOffset.UseOffset1)
			{
				top = newVertOffset;
			}
			else
			{
				top = CanvasElement.ActualHeight - newVertOffset - elementSize.Height;
			}

			return new Rect(new Point(left, top), elementSize);
		}
	}
}
