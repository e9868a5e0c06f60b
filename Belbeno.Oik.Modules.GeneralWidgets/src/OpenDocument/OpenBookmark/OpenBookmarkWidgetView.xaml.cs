/*
 * WPF user control code-behind; construction does nothing but load the visuals declared in its
 * XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenBookmark
{
    public partial class OpenBookmarkWidgetView : UserControl
    {
        public OpenBookmarkWidgetView()
        {
            InitializeComponent();
        }
    }
}
