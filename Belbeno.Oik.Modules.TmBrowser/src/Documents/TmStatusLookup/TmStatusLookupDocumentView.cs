/*
 * A WPF user control that holds the status grid. After a search fills the results, the view model
 * calls InvalidateGridViewColumnsWidth so the grid's column widths are recalculated for the new
 * rows.
 */
using System.Windows.Controls;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmStatusLookup;

// ---------------

public partial class TmStatusLookupDocumentView : UserControl, ITmStatusLookupDocumentView
{
    public TmStatusLookupDocumentView()
    {
        InitializeComponent();
    }

    public void InvalidateGridViewColumnsWidth()
    {
        Infrastructure.InvalidateGridViewColumnsWidth(GridViewStatuses);
    }
}
