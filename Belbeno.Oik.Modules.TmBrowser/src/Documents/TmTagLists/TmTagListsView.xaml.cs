/*
 * Code-behind for the WPF user control that displays the tag lists.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagLists
{
    public partial class TmTagListsView : UserControl
    {
        public TmTagListsView()
        {
        }
    }
}
