/*
 * Turns a press-and-drag on a grid row into a WPF drag-and-drop that moves the row's item within
 * the grid's list. A left press records the grid-relative point and the item of the row under it.
 * A mouse move past the system drag distance builds the drag state and runs the blocking
 * DoDragDrop. While that runs, DragOver on the grid tracks the row under the pointer and the drop
 * side, and Drop performs the move. The drag state is set only during this helper's own
 * DoDragDrop, so drags started anywhere else are refused. OnSetup must run once the behaviour has
 * its target, and OnCleanup before it loses it.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;

namespace AppBaseNs.Behaviors
{
    /// <summary>
    /// Reorders the rows of a grid by dragging them: the dragged row's item is moved in the grid's
    /// items source to the row it is dropped before or after. The drag state is a DragDetails of the
    /// behaviour's DragDetailsType.
    /// </summary>
    internal class GridRowReorderBehaviorHelper
    {
        /// <summary>
        /// Supplies the target grid and the type of drag state to create.
        /// </summary>
        private readonly IGridRowReorderBehavior _behavior;
        /// <summary>
        /// Grid-relative point of the last left press, measured against in OnPreviewMouseMove.
        /// </summary>
        private Point _dragStart;
        /// <summary>
        /// Cleared as soon as a drag starts, so one press begins at most one drag.
        /// </summary>
        private object _pressedItem;
        /// <summary>
        /// Non-null only while DoDragDrop runs; DragOver and Drop rely on that to accept only this
        /// helper's drags.
        /// </summary>
        private DragDetails _details;

        public GridRowReorderBehaviorHelper(IGridRowReorderBehavior behavior)
        {
            _behavior = behavior ?? throw new ArgumentNullException(nameof(behavior));
        }

        /// <summary>
        /// Read on each use, so the handlers act on whatever grid the behaviour targets at the
        /// time.
        /// </summary>
        private RadGridView Grid => _behavior.TargetObject;

        public void OnSetup(bool allowDrop)
        {
            // With no target nothing is subscribed, and OnCleanup likewise does nothing.
            if (Grid == null) return;
            Grid.AllowDrop = allowDrop;
            Grid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            Grid.PreviewMouseMove += OnPreviewMouseMove;
            Grid.DragOver += OnDragOver;
            Grid.Drop += OnDrop;
        }

        public void OnCleanup()
        {
            if (Grid == null) return;
            Grid.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            Grid.PreviewMouseMove -= OnPreviewMouseMove;
            Grid.DragOver -= OnDragOver;
            Grid.Drop -= OnDrop;
            // Dropping a pending press keeps a later attach from starting a drag from it.
            _details = null;
            _pressedItem = null;
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(Grid);
            // A press outside any row leaves null, which stops mouse moves from starting a drag.
            _pressedItem = FindRow(e.OriginalSource as DependencyObject)?.Item;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _pressedItem == null) return;
            var delta = e.GetPosition(Grid) - _dragStart;
            // A drag starts once the move reaches the system minimum on either axis; smaller
            // jitter after a click is ignored.
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance) return;

            // Without a type from the behaviour the base DragDetails is used; any given type needs
            // a public parameterless constructor and must derive from DragDetails, or the cast
            // throws.
            _details = (DragDetails)Activator.CreateInstance(_behavior.DragDetailsType ?? typeof(DragDetails));
            _details.CurrentDraggedItem = _pressedItem;
            _pressedItem = null;
            try
            {
                // DoDragDrop blocks until drop or cancel, so DragOver and Drop run while _details
                // is still set; the finally clears it on every outcome, exceptions included.
                System.Windows.DragDrop.DoDragDrop(Grid, new DataObject(typeof(DragDetails), _details), DragDropEffects.Move);
            }
            finally
            {
                _details = null;
            }
        }

        private void OnDragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (_details == null || !e.Data.GetDataPresent(typeof(DragDetails)))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            // The element under the pointer is usually a cell's content, so the row is found by
            // walking up from it.
            var row = FindRow(e.OriginalSource as DependencyObject);
            _details.CurrentDraggedOverItem = row?.Item;
            if (row != null)
                _details.CurrentDropPosition = e.GetPosition(row).Y < row.ActualHeight / 2 ? DropPosition.Before : DropPosition.After;
            // A drop over no row, or over the dragged item itself, is refused.
            e.Effects = row == null || row.Item == _details.CurrentDraggedItem ? DragDropEffects.None : DragDropEffects.Move;
            e.Handled = true;
        }

        private void OnDrop(object sender, System.Windows.DragEventArgs e)
        {
            // Only an IList source can be reordered; any other source leaves the drop unhandled.
            if (_details == null || Grid.ItemsSource is not IList items) return;
            var dragged = _details.CurrentDraggedItem;
            var target = _details.CurrentDraggedOverItem;
            if (dragged == null || target == null || dragged == target) return;

            // Removing first makes the target's index the post-removal one; e.g. A,B,C,D with A
            // dropped after C: removal gives B,C,D, C is at 1, After makes 2, and inserting gives
            // B,C,A,D.
            items.Remove(dragged);
            var index = items.IndexOf(target);
            if (_details.CurrentDropPosition == DropPosition.After) index++;
            items.Insert(index, dragged);
            // DropIndex is the dragged item's index in the list after the move.
            _details.DropIndex = index;
            Grid.SelectedItem = dragged;
            e.Handled = true;
        }

        /// <summary>
        /// Walks visual parents, switching to logical parents for non-visual elements such as text
        /// runs, until a DataGridRow is found; past the root it returns null.
        /// </summary>
        private static DataGridRow FindRow(DependencyObject element)
        {
            while (element != null && element is not DataGridRow)
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as DataGridRow;
        }
    }
}
