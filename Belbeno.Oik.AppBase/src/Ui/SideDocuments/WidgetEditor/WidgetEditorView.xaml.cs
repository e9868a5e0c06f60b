/*
 * Code-behind for the widget properties editor view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.WidgetEditor
{
    public partial class WidgetEditorView : UserControl
    {
        public WidgetEditorView()
        {
            InitializeComponent();
        }
    }
}
