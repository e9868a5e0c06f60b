/*
 * Code-behind whose constructor only loads this control's XAML-defined content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm;

public partial class SwitchFormDocumentView : UserControl
{
    public SwitchFormDocumentView()
    {
        InitializeComponent();
    }
}
