using System.Windows.Controls;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmSideTreeBrowser
{
    public partial class TmSideTreeBrowserView : UserControl
    {
    }
}
