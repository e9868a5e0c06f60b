/*
 * Code-behind for a WPF user control; the constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimScheme
{
    public partial class CimSchemeBindingsView : UserControl
    {
        public CimSchemeBindingsView()
        {
            InitializeComponent();
        }
    }
}
