/*
 * A user control whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.MainMenu
{
    public partial class MainMenuDocumentView : UserControl
    {
        public MainMenuDocumentView()
        {
            InitializeComponent();
        }
    }
}
