/*
 * Code-behind for the record editor. OnModelLoaded keeps the view model and subscribes to its
 * FocusParameterRequested event, and Unloaded removes that subscription. Each request is handled
 * later through the dispatcher: the code finds the container for the parameter in the parameters
 * list and focuses the first Control inside it. SetTheme picks a pair of brushes for dark or light
 * themes and stores them in the view's resources. The template-text methods do nothing and return
 * an empty string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj {
    /// <summary>
    /// Логика взаимодействия для OperjRecordEditorView.xaml
    /// </summary>
    public partial class OperjRecordEditorView : UserControl, IOperjRecordEditorView {
        private OperjRecordEditorViewModel _viewModel;

        private readonly ItemsControl _parametersItemsControl;

        public OperjRecordEditorView() {
            InitializeComponent();

            _parametersItemsControl = ParametersItemsControl;

            // Unloaded removes the handler, so the view model no longer holds a reference to this
            // view through its event.
            Unloaded += OnUnloaded;
        }

        public void OnModelLoaded(OperjRecordEditorViewModel viewModel) {
            _viewModel = viewModel;
            _viewModel.FocusParameterRequested += OnFocusParameterRequested;
        }

        public void SetTemplateText(string text) {

        }

        public string GetTemplateText() => string.Empty;

        public void SetTheme(SettingsTheme themeId) {
            SolidColorBrush previewParameterBrush;
            SolidColorBrush optionalBlockBrush;

            // A theme in the dark subset gets one pair of brushes and any other theme gets the
            // other pair. Both keys are always written.
            if (themeId.IsDarkSubset()) {
                previewParameterBrush = new SolidColorBrush(Color.FromRgb(0xB8, 0xD8, 0xFF));
                optionalBlockBrush = new SolidColorBrush(Color.FromArgb(0x60, 0xF5, 0xF6, 0xF5));
            } else {
                previewParameterBrush = new SolidColorBrush(Color.FromRgb(0x54, 0x6C, 0xB9));
                optionalBlockBrush = new SolidColorBrush(Color.FromArgb(0x60, 0x1D, 0x1D, 0x1F));
            }

            Resources["OperjPreviewParameterBrush"] = previewParameterBrush;
            Resources["OperjPreviewOptionalBlockBrush"] = optionalBlockBrush;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
            // Null when OnModelLoaded was never called.
            if (_viewModel != null) {
                _viewModel.FocusParameterRequested -= OnFocusParameterRequested;
            }
        }

        private void OnFocusParameterRequested(OperjParameter parameter) {
            // Loaded priority runs after pending layout, so the item container for a parameter
            // that was just added can exist by then.
            Dispatcher.BeginInvoke(new Action(() => {
                // If no container exists, for example because the item is not in the list or has
                // not been generated yet, nothing is focused.
                if (_parametersItemsControl?.ItemContainerGenerator.ContainerFromItem(parameter) is not ContentPresenter presenter) {
                    return;
                }

                FindVisualChild<Control>(presenter)?.Focus();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>The first descendant of type T in the visual tree, depth first.</summary>
        private static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject {
            // Recursive depth-first walk: child i's whole subtree is searched before child i+1,
            // and null comes back when nothing matches.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found) {
                    return found;
                }
                var descendant = FindVisualChild<T>(child);
                if (descendant != null) {
                    return descendant;
                }
            }
            return null;
        }
    }
}
