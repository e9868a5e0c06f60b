/*
 * A Grid that hosts bar items and, only in design mode, turns a left click on one of its direct
 * children into a design selection. The preview mouse-down walks up from the original source to
 * find which child was pressed. The mouse-up then marks the event handled and passes that child's
 * bar item to the shell's SetBarsDesignItem.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Belbeno.Oik.Utils;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace AppBaseNs.UiBlocks.GridBarNs {
    public class GridBarControlPanel : Grid {
        public static readonly DependencyProperty IsDesignModeProperty =
            DependencyProperty.Register(
                nameof(IsDesignMode),
                typeof(bool), typeof(GridBarControlPanel),
                new PropertyMetadata(BooleanBoxes.FalseBox));

        static GridBarControlPanel() {
        }

        public GridBarControlPanel() {
        }

        public bool IsDesignMode {
            get { return (bool)GetValue(IsDesignModeProperty); }
            set { SetValue(IsDesignModeProperty, value);
            }
        }

        /// <summary>
        /// Climbs from depObj until it reaches an element held in Children. Visual and Visual3D
        /// nodes use the visual parent, and other nodes use the logical parent. Returns null for
        /// null input or when the walk leaves the tree without a match.
        /// </summary>
        public UIElement FindChild(DependencyObject depObj) {
            while (depObj != null) {
                var ctrl = depObj as UIElement;
                if (ctrl != null && Children.Contains(ctrl)) {
                    break;
                }
                if ((depObj is Visual) || (depObj is Visual3D)) {
                    depObj = VisualTreeHelper.GetParent(depObj);
                } else {
                    depObj = global::System.Windows.LogicalTreeHelper.GetParent(depObj);
                }
            }
            return depObj as UIElement;
        }

        private UIElement? _elementBeingClicked;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            // Cleared on every press so an element from an earlier press can never be used.
            _elementBeingClicked = null;

            base.OnPreviewMouseLeftButtonDown(e);

            if (!IsDesignMode) {
                return;
            }
            
            var element = FindChild(e.OriginalSource as DependencyObject);
            if (element == null) {
                return;
            }
            _elementBeingClicked = element;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e) {
            base.OnMouseUp(e);
            if (!IsDesignMode) {
                return;
            }
            if (_elementBeingClicked == null) {
                return;
            }
            // Marking the event handled stops it from bubbling further once a design click is
            // taken.
            e.Handled = true;

            var element = _elementBeingClicked;
            _elementBeingClicked = null;
            OnDesignClick(element);
        }

        /// <summary>
        /// Returns without effect unless the element is a GridBarControlItem bound to an
        /// IGridBarItem that has a Document.
        /// </summary>
        private void OnDesignClick(UIElement element) {
            if(element is not GridBarControlItem dcrCtrl) { return; }

            if(dcrCtrl.DataContext is not IGridBarItem item) { return; }

            if ( item.Document == null) { return; }

            var shell = Infrastructure.Instance.Shell;
            shell.SetBarsDesignItem(item);
        }
    }
}
