/*
 * WPF user control without logic, whose constructor only builds its content from XAML markup.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    public partial class SchemePlacardsHistoryView : UserControl, IComponentConnector
    {
        public SchemePlacardsHistoryView()
        {
            InitializeComponent();
        }
    }
}
