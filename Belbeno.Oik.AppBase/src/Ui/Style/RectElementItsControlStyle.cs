using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using AppBaseNs.Helpers;

namespace AppBaseNs.Ui.Style;

/// <summary>
/// The item container style of an items control that draws each item as a rectangle (a widget's
/// bars): ElementFill is its brush, either a Brush or an Iif whose Condition binding is read from
/// each item (TrueValue while true, else FalseValue); CountToMax items share the control's height;
/// IsRtlTextReading (a binding to a bool) lays an item right to left. LrUcAnchors, the view's
/// anchors, is kept with the style.
/// </summary>
public class RectElementItsControlStyle : System.Windows.Style
{
    private HorizontalAlignment _barHorzAxisAlignment;
    private VerticalAlignment _barVertAxisAlignment;
    private BindingBase _isRtlTextReading;
    private object _elementFill;
    private int _countToMax = 1;

    public RectElementItsControlStyle() : base(typeof(ContentPresenter))
    {
    }

    public HorizontalAlignment BarHorzAxisAlignment
    {
        get => _barHorzAxisAlignment;
        set { _barHorzAxisAlignment = value; Build(); }
    }

    public VerticalAlignment BarVertAxisAlignment
    {
        get => _barVertAxisAlignment;
        set { _barVertAxisAlignment = value; Build(); }
    }

    public BindingBase LrUcAnchors { get; set; }

    public BindingBase IsRtlTextReading
    {
        get => _isRtlTextReading;
        set { _isRtlTextReading = value; Build(); }
    }

    public object ElementFill
    {
        get => _elementFill;
        set { _elementFill = value; Build(); }
    }

    public int CountToMax
    {
        get => _countToMax;
        set { _countToMax = Math.Max(1, value); Build(); }
    }

    /// <summary>The setters follow the properties; the style is sealed at its first use.</summary>
    private void Build()
    {
        Setters.Clear();
        Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, BarHorzAxisAlignment));
        Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, BarVertAxisAlignment));
        Setters.Add(new Setter(FrameworkElement.HeightProperty, new Binding(nameof(FrameworkElement.ActualHeight))
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ItemsControl), 1),
            Converter = new ShareConverter(),
            ConverterParameter = CountToMax,
        }));
        if (IsRtlTextReading is Binding rtl)
        {
            Setters.Add(new Setter(FrameworkElement.FlowDirectionProperty, new Binding
            {
                Path = rtl.Path,
                ElementName = rtl.ElementName,
                Mode = rtl.Mode,
                Converter = new RtlConverter(),
            }));
        }

        var rectangle = new FrameworkElementFactory(typeof(Rectangle), "Element");
        rectangle.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 1, 0, 1));
        var template = new DataTemplate { VisualTree = rectangle };
        if (ElementFill is Iif iif && BindingOperations.GetBinding(iif, Iif.ConditionProperty) is { } condition)
        {
            rectangle.SetValue(Shape.FillProperty, iif.FalseValue);
            var trigger = new DataTrigger { Binding = new Binding { Path = condition.Path }, Value = true };
            trigger.Setters.Add(new Setter(Shape.FillProperty, iif.TrueValue, "Element"));
            template.Triggers.Add(trigger);
        }
        else
        {
            rectangle.SetValue(Shape.FillProperty, ElementFill as Brush);
        }
        Setters.Add(new Setter(ContentPresenter.ContentTemplateProperty, template));
    }

    private sealed class ShareConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is double height ? height / (int)parameter : DependencyProperty.UnsetValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    private sealed class RtlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
