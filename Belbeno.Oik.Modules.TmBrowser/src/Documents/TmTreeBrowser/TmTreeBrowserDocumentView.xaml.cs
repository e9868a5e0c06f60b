/*
 * Code-behind for the tree browser view. After InitializeComponent it takes the application
 * clipboard from the IoC container. Whenever grid cells are selected, it stores the row item of
 * the first newly added cell as the clipboard's TmTag.
 */
using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls.GridView;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTreeBrowser;

public partial class TmTreeBrowserDocumentView : UserControl
{
    private readonly IAppClipboard _appClipboard;

    public TmTreeBrowserDocumentView()
    {
        InitializeComponent();
        _appClipboard = IoC.Get<IAppClipboard>();
    }

    private void Tags_OnSelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
    {
        var cellInfo = e.AddedCells.FirstOrDefault();
        if (cellInfo == null) return;

        // The as cast yields null for a row that is not a TmTag, so selecting such a cell clears
        // the clipboard tag.
        _appClipboard.TmTag = cellInfo.Item as TmTag;
    }
}
