/*
 * Code-behind for the CIM scheme opener widget's view; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenDocument
{
    /// <summary>
    /// OpenCimSchemeWidgetView.xaml 的交互逻辑
    /// </summary>
    public partial class OpenCimSchemeWidgetView : UserControl
    {
        public OpenCimSchemeWidgetView()
        {
            InitializeComponent();
        }
    }
}
