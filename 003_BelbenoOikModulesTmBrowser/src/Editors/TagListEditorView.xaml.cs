using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Editors;

public partial class TagListEditorView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML, which creates the TextBox.
    /// </summary>
    public TagListEditorView()
    {
        InitializeComponent();
    }
}
