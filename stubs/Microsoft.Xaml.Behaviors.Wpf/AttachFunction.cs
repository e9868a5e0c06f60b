// Stand-in for Microsoft.Xaml.Behaviors' AttachFunction as the app's XAML names it: the routed
// events a tile's click behaviour attaches to (DoubleClickEvent: open on a double click).
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Xaml.Behaviors
{
    public static class AttachFunction
    {
        public static readonly RoutedEvent DoubleClickEvent = Control.MouseDoubleClickEvent;
    }
}
