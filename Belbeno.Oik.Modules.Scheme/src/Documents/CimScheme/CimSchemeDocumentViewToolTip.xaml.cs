/*
 * Code-behind for a WPF user control. The constructor just calls InitializeComponent, so all
 * layout and bindings are defined in the XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimScheme
{
    /// <summary>
    /// Логика взаимодействия для CimSchemeDocumentViewToolTip.xaml
    /// </summary>
    public partial class CimSchemeDocumentViewToolTip : UserControl
    {
        public CimSchemeDocumentViewToolTip()
        {
            InitializeComponent();
        }
    }
}
