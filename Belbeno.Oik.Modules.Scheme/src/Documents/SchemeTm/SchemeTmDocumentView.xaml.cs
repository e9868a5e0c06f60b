/*
 * Code-behind for the scheme telemetry panel; the constructor only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeTm
{
    public partial class SchemeTmDocumentView : UserControl
    {
        public SchemeTmDocumentView()
        {
            InitializeComponent();
        }
    }
}
