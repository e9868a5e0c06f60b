// Stand-in for Telerik UI for WPF: the button family (RadButton, RadToggleButton, RadPathButton,
// RadDropDownButton, RadSplitButton). Drop-down buttons show DropDownContent in a popup under the button.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(RadButton));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }

    public class RadToggleButton : ToggleButton { }

    /// <summary>A button showing a path geometry beside its content.</summary>
    public class RadPathButton : RadButton
    {
        public static readonly DependencyProperty PathGeometryProperty =
            DependencyProperty.Register(nameof(PathGeometry), typeof(Geometry), typeof(RadPathButton), new PropertyMetadata(null, (d, _) => ((RadPathButton)d).Compose()));

        object _userContent;
        bool _composing;

        public Geometry PathGeometry
        {
            get => (Geometry)GetValue(PathGeometryProperty);
            set => SetValue(PathGeometryProperty, value);
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (_composing) return;
            _userContent = newContent;
            Compose();
        }

        void Compose()
        {
            if (PathGeometry == null) return;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new System.Windows.Shapes.Path { Data = PathGeometry, Fill = Foreground, Stretch = Stretch.Uniform, Width = 16, Height = 16 });
            if (_userContent != null) panel.Children.Add(new ContentPresenter { Content = _userContent, Margin = new Thickness(4, 0, 0, 0) });
            _composing = true;
            Content = panel;
            _composing = false;
        }
    }

    static class DropDownTemplates
    {
        const string Ns = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:t='clr-namespace:Telerik.Windows.Controls;assembly=Telerik.Windows.Controls'";

        const string Popup =
            "<Popup IsOpen='{Binding IsOpen, RelativeSource={RelativeSource TemplatedParent}, Mode=TwoWay}' StaysOpen='False' Placement='Bottom'>" +
            "<Border Background='{DynamicResource {x:Static SystemColors.WindowBrushKey}}' BorderBrush='{DynamicResource {x:Static SystemColors.ActiveBorderBrushKey}}' BorderThickness='1'>" +
            "<ContentPresenter Content='{TemplateBinding DropDownContent}'/></Border></Popup>";

        public static readonly ControlTemplate DropDown = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
            "<ControlTemplate " + Ns + " TargetType='t:RadDropDownButton'><Grid>" +
            "<ToggleButton IsChecked='{Binding IsOpen, RelativeSource={RelativeSource TemplatedParent}, Mode=TwoWay}' Padding='{TemplateBinding Padding}' " +
            "HorizontalContentAlignment='{TemplateBinding HorizontalContentAlignment}' VerticalContentAlignment='{TemplateBinding VerticalContentAlignment}'>" +
            "<ContentPresenter Content='{TemplateBinding Content}' ContentTemplate='{TemplateBinding ContentTemplate}'/></ToggleButton>" + Popup + "</Grid></ControlTemplate>");

        public static readonly ControlTemplate Split = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
            "<ControlTemplate " + Ns + " TargetType='t:RadSplitButton'><Grid><DockPanel>" +
            "<ToggleButton DockPanel.Dock='Right' Content='&#x25BE;' Padding='3,0' IsChecked='{Binding IsOpen, RelativeSource={RelativeSource TemplatedParent}, Mode=TwoWay}'/>" +
            "<Button x:Name='PART_ButtonPart' Command='{TemplateBinding Command}' CommandParameter='{TemplateBinding CommandParameter}' Padding='{TemplateBinding Padding}' " +
            "HorizontalContentAlignment='{TemplateBinding HorizontalContentAlignment}' VerticalContentAlignment='{TemplateBinding VerticalContentAlignment}'>" +
            "<ContentPresenter Content='{TemplateBinding Content}' ContentTemplate='{TemplateBinding ContentTemplate}'/></Button></DockPanel>" + Popup + "</Grid></ControlTemplate>");
    }

    /// <summary>A button that opens DropDownContent in a popup under itself.</summary>
    public class RadDropDownButton : ContentControl
    {
        /// <summary>
        /// This derives from ContentControl, so it has no Click, Command or CornerRadius, whereas
        /// Telerik's RadDropDownButton is a RadButton.
        /// </summary>
        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(RadDropDownButton));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(RadDropDownButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadDropDownButton)d).OnIsOpenChanged((bool)e.NewValue)));

        public RadDropDownButton() => Template = DropDownTemplates.DropDown;

        public object DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public event RoutedEventHandler DropDownOpening;
        public event RoutedEventHandler DropDownOpened;
        public event RoutedEventHandler DropDownClosed;

        void OnIsOpenChanged(bool open)
        {
            // These are plain events raised directly, not routed through the tree as in Telerik,
            // and Opening fires only after IsOpen is already true, so it cannot come before the
            // popup opens.
            var e = new RoutedEventArgs(null, this);
            if (open)
            {
                DropDownOpening?.Invoke(this, e);
                DropDownOpened?.Invoke(this, e);
            }
            else
            {
                DropDownClosed?.Invoke(this, e);
            }
        }
    }

    /// <summary>A button whose main part runs Command/Click and whose arrow opens DropDownContent.</summary>
    public class RadSplitButton : RadDropDownButton
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(RadSplitButton));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(RadSplitButton));

        public RadSplitButton() => Template = DropDownTemplates.Split;

        public System.Windows.Input.ICommand Command
        {
            get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public event RoutedEventHandler Click;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_ButtonPart") is Button main)
                main.Click += (_, _) => Click?.Invoke(this, new RoutedEventArgs(ButtonBase.ClickEvent, this));
        }
    }
}
