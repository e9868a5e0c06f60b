using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Editors;

public partial class TagListEditorView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML: the name box, the public-access box and OK/Cancel.
    /// </summary>
    public TagListEditorView()
    {
        InitializeComponent();
    }
}
