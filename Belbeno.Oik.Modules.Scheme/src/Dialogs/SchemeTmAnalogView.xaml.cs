/*
 * A WPF user control with no code beyond loading its XAML-defined content.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    public partial class SchemeTmAnalogView : UserControl, IComponentConnector
    {
        public SchemeTmAnalogView()
        {
            InitializeComponent();
        }
    }
}
