/*
 * Code-behind for a user control: when cells are newly selected in its tags grid, the item of the
 * first added cell is put on the application clipboard as a TmTag.
 */
using System.Linq;
using System.Windows.Controls;
using Caliburn.Micro;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls.GridView;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTreeBrowser;

public partial class TmTreeBrowserView : UserControl, ITmTreeBrowserView
{
  private readonly IAppClipboard _appClipboard;

  public TmTreeBrowserView()
  {
    InitializeComponent();
    _appClipboard = IoC.Get<IAppClipboard>();
  }

  private void Tags_OnSelectedCellsChanged(object sender, GridViewSelectedCellsChangedEventArgs e)
  {
    var added = e.AddedCells.FirstOrDefault();
    // Events with no added cells, such as pure deselection, leave the clipboard unchanged. If the
    // item is not a TmTag, the as cast stores null.
    if (added == null)
      return;

    _appClipboard.TmTag = added.Item as TmTag;
  }
}
