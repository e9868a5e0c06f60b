using System;
using System.Windows;

namespace AppBaseNs.Interfaces
{
    /// <summary>A widget clicked in design mode: its element, the widget and where it lies.</summary>
    public class WidgetEventArgs : EventArgs
    {
        public UIElement Element { get; }
        public IWidget Widget { get; }
        public WidgetPlace Place { get; }

        public WidgetEventArgs(UIElement element, IWidget widget, WidgetPlace place)
        {
            Element = element;
            Widget = widget;
            Place = place;
        }
    }
}
