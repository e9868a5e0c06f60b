/*
 * Code-behind for the placards document view; its constructor only loads the control's
 * XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Belbeno.Oik.Modules.Scheme.Documents.Placards
{
    /// <summary>
    /// Interaction logic for PlacardsDocumentView.xaml
    /// </summary>
    public partial class PlacardsDocumentView : UserControl
    {
        public PlacardsDocumentView()
        {
            InitializeComponent();
        }
    }
}
