/*
 * WidgetExtensionBase keeps the widget given at construction for its subclasses; WidgetExtension
 * adds nothing to it.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Widgets;

public class WidgetExtension : WidgetExtensionBase
{
    public WidgetExtension(ILightDocument widget) : base(widget)
    {
    }
}

public class WidgetExtensionBase
{
    protected ILightDocument Widget { get; }
    public WidgetExtensionBase(ILightDocument widget)
    {
        Widget = widget;
    }
}
