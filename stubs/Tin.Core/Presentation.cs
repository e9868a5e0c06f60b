// Stand-in for Tin.Core's XAML helpers (Tin.Core.Presentation): the Mvvm attached properties
// (selected item, row context menu, double-click command, auto view model flag), the
// DesignerResourceProvider dictionary and the standard background brushes.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Tin.Core.Presentation
{
    public static class Mvvm
    {
        /// <summary>Marks a view whose view model is supplied by the view-model binder; kept as a flag.</summary>
        public static readonly DependencyProperty AutoViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoViewModel", typeof(bool), typeof(Mvvm), new PropertyMetadata(false));

        /// <summary>Two-way selected item of a list or grid.</summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.RegisterAttached(
            "SelectedItem", typeof(object), typeof(Mvvm),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        /// <summary>A context menu set on every row through a style; it opens with the row as data context.</summary>
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(ContextMenu), typeof(Mvvm), new PropertyMetadata(null, OnContextMenuChanged));

        /// <summary>A command run with the element's data context on a double click.</summary>
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.RegisterAttached(
            "DoubleClickCommand", typeof(ICommand), typeof(Mvvm), new PropertyMetadata(null, OnDoubleClickCommandChanged));

        private static readonly DependencyProperty IsSelectionHookedProperty = DependencyProperty.RegisterAttached(
            "IsSelectionHooked", typeof(bool), typeof(Mvvm), new PropertyMetadata(false));

        public static bool GetAutoViewModel(DependencyObject d) => (bool)d.GetValue(AutoViewModelProperty);
        public static void SetAutoViewModel(DependencyObject d, bool value) => d.SetValue(AutoViewModelProperty, value);
        public static object GetSelectedItem(DependencyObject d) => d.GetValue(SelectedItemProperty);
        public static void SetSelectedItem(DependencyObject d, object value) => d.SetValue(SelectedItemProperty, value);
        public static ContextMenu GetContextMenu(DependencyObject d) => (ContextMenu)d.GetValue(ContextMenuProperty);
        public static void SetContextMenu(DependencyObject d, ContextMenu value) => d.SetValue(ContextMenuProperty, value);
        public static ICommand GetDoubleClickCommand(DependencyObject d) => (ICommand)d.GetValue(DoubleClickCommandProperty);
        public static void SetDoubleClickCommand(DependencyObject d, ICommand value) => d.SetValue(DoubleClickCommandProperty, value);

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Selector selector) return;
            if (!(bool)selector.GetValue(IsSelectionHookedProperty))
            {
                selector.SetValue(IsSelectionHookedProperty, true);
                selector.SelectionChanged += (s, args) => SetSelectedItem(selector, selector.SelectedItem);
            }
            if (!Equals(selector.SelectedItem, e.NewValue)) selector.SelectedItem = e.NewValue;
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element) return;
            element.ContextMenuOpening -= OnContextMenuOpening;
            element.ContextMenu = e.NewValue as ContextMenu;
            if (e.NewValue != null) element.ContextMenuOpening += OnContextMenuOpening;
        }

        private static void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // One menu serves every row: it takes the row it opens on.
            var element = (FrameworkElement)sender;
            var menu = GetContextMenu(element);
            menu.DataContext = element.DataContext;
            menu.PlacementTarget = element;
            element.ContextMenu = menu;
        }

        private static void OnDoubleClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element) return;
            element.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            if (e.NewValue != null) element.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2) return;
            var element = (DependencyObject)sender;
            var command = GetDoubleClickCommand(element);
            var parameter = (element as FrameworkElement)?.DataContext;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// A view's resource dictionary that at design time would take the resources of the named
    /// context; at run time the application's resources apply and it holds only the view's own.
    /// </summary>
    public class DesignerResourceProvider : ResourceDictionary
    {
        public string ContextNamespace { get; set; }
    }

    public static class Brushes
    {
        public static readonly Brush BackgroundDefault = SystemColors.ControlBrush;

        public static readonly Brush BackgroundEmpty = SystemColors.WindowBrush;
    }
}
