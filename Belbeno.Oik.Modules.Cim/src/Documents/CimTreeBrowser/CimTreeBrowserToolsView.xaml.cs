/*
 * A WPF user control with no logic of its own; its constructor only builds the content from the
 * paired XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Cim.Documents.CimTreeBrowser
{
    /// <summary>
    /// Логика взаимодействия для CimTreeBrowserToolsView.xaml
    /// </summary>
    internal partial class CimTreeBrowserToolsView : UserControl
    {
        public CimTreeBrowserToolsView()
        {
            // Without this call the XAML is never loaded, so the control stays empty and its named
            // elements stay null.
            InitializeComponent();
        }
    }
}
