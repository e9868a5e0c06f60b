using System.Windows.Controls;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagListsEditor
{
    public partial class TmTagListsEditorView : UserControl
    {
    }
}
