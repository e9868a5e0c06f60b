/*
 * WPF user control code-behind whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.TmBrowser.Editors.TagCollectionEditor;

public partial class TagCollectionEditorView : UserControl
{
    public TagCollectionEditorView()
    {
        InitializeComponent();
    }
}
