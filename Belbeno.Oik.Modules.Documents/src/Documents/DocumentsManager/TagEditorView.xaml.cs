/*
 * Code-behind for the tag editor view, which only builds its XAML-defined components.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager;

public partial class TagEditorView : UserControl
{
    public TagEditorView()
    {
        InitializeComponent();
    }
}
