/*
 * Code-behind for the quick tag list view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.QuickTmTagList
{
    public partial class QuickTmTagListView : UserControl
    {
        public QuickTmTagListView()
        {
            InitializeComponent();
        }
    }
}
