/*
 * A WPF user control holding no logic; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    public partial class SchemeBindingsHistoryView : UserControl, IComponentConnector
    {
        public SchemeBindingsHistoryView()
        {
            InitializeComponent();
        }
    }
}
