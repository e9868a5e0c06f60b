/*
 * WPF user control whose only logic is loading its XAML-defined layout.
 */
using AppBaseNs.ShellServices;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.Word
{
    internal partial class WordDashboardToolsView : UserControl
    {
        public WordDashboardToolsView()
        {
            // Builds the controls declared in the matching XAML.
            InitializeComponent();
        }
    }
}
