/*
 * WPF user control with no logic of its own; its content comes from the paired XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmSideTreeBrowser {

    public partial class TmSideTreeBrowserDocumentView : UserControl {
        public TmSideTreeBrowserDocumentView() {
            // Without this call the controls declared in XAML are never created.
            InitializeComponent();
        }
    }
}
