/*
 * Code-behind for a user control that builds its XAML content and, through its interface, lets
 * callers ask the analog grid to recompute its column widths.
 */
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmAnalogLookup {

    public partial class TmAnalogLookupDocumentView : UserControl, ITmAnalogLookupDocumentView {

        public TmAnalogLookupDocumentView() {
            InitializeComponent();
        }

        public void InvalidateGridViewColumnsWidth() {
            Infrastructure.InvalidateGridViewColumnsWidth(GridViewAnalogs);
        }
    }
}
