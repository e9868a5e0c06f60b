/*
 * Code-behind for the placards tools panel; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.Placards
{
    /// <summary>
    /// Interaction logic for PlacardsToolsView.xaml
    /// </summary>
    internal partial class PlacardsToolsView : UserControl
    {
        public PlacardsToolsView()
        {
            InitializeComponent();
        }
    }
}
