/*
 * Code-behind for an internal WPF user control; construction only loads the XAML via
 * InitializeComponent and adds no other logic.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimScheme
{
    /// <summary>
    /// Логика взаимодействия для CimSchemeToolsView.xaml
    /// </summary>
    internal partial class CimSchemeToolsView : UserControl
    {
        public CimSchemeToolsView()
        {
            InitializeComponent();
        }
    }
}
