/*
 * Keeps the state of a row drag-and-drop on a Telerik RadGridView and attaches the reordering
 * logic to that grid. DragDetails holds the dragged item, the item under the pointer, the drop
 * position and a target index, and its three item and position properties raise change
 * notifications so the values can be bound. GridRowReorderBehavior does no reordering itself: it
 * passes its setup and cleanup calls to a helper that it builds around itself.
 */
using Telerik.Windows.DragDrop;
namespace AppBaseNs.Behaviors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls;

    public class DragDetails : ViewModelBase
    {
        private object _currentDraggedItem;
        private DropPosition _currentDropPosition;
        private object _currentDraggedOverItem;
        /// <summary>
        /// Unlike the other properties, DropIndex raises no change notification, so bindings to it
        /// are not refreshed when it changes.
        /// </summary>
        public int DropIndex { get; set; }
        public object CurrentDraggedItem
        {
            get { return _currentDraggedItem; }
            set
            {
                // With object-typed values, == compares references, so assigning a distinct but
                // equal object still counts as a change and raises the notification.
                if (_currentDraggedItem == value)
                {
                    return;
                }

                _currentDraggedItem = value;
                OnCurrentDraggedItemChanged();
            }
        }

        /// <summary>
        /// A subclass that overrides this without calling the base method stops PropertyChanged for
        /// CurrentDraggedItem.
        /// </summary>
        protected virtual void OnCurrentDraggedItemChanged()
        {
            this.OnPropertyChanged("CurrentDraggedItem");
        }

        public object CurrentDraggedOverItem
        {
            get { return _currentDraggedOverItem; }
            set
            {
                if (_currentDraggedOverItem == value)
                {
                    return;
                }

                _currentDraggedOverItem = value;
                OnCurrentDraggedOverItemChanged();
            }
        }

        protected virtual void OnCurrentDraggedOverItemChanged()
        {
            this.OnPropertyChanged("CurrentDraggedOverItem");
        }

        public DropPosition CurrentDropPosition
        {
            get { return _currentDropPosition; }
            set
            {
                if (_currentDropPosition == value)
                {
                    return;
                }

                _currentDropPosition = value;
                OnPropertyChanged("CurrentDropPosition");
            }
        }
    }

    public class GridRowReorderBehavior : BehaviorBase<RadGridView>, IGridRowReorderBehavior
    {
        private readonly GridRowReorderBehaviorHelper _helper;

        public Type DragDetailsType { get; set; }

        #region Constructors

        public GridRowReorderBehavior()
        {
            // The helper is built in the constructor so it exists before OnSetup or OnCleanup can
            // call into it.
            this._helper = new GridRowReorderBehaviorHelper(this);
        }

        #endregion

        #region BehaviorBase Overrides

        protected override void OnSetup()
        {
            this._helper.OnSetup(true);
        }

        protected override void OnCleanup()
        {
            this._helper.OnCleanup();
        }

        #endregion

        #region IGridRowReorderBehavior Members

        /// <summary>
        /// The explicit implementation gives the helper the attached grid through the interface
        /// without adding a public member to the behavior.
        /// </summary>
        RadGridView IGridRowReorderBehavior.TargetObject => this.TargetObject;

        #endregion
    }
}
