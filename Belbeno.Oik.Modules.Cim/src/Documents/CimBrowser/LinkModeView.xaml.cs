/*
 * WPF user control whose content comes entirely from its paired XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser
{
    // Interaction logic for LinkModeView.xaml
    public partial class LinkModeView : UserControl
    {
        public LinkModeView()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
