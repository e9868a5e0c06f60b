/*
 * WPF user control code-behind; construction only loads the layout declared in XAML.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.Editors;

public partial class BookmarkEditorView : UserControl
{
    public BookmarkEditorView()
    {
        InitializeComponent();
    }
}
