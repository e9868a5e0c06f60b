using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm;

public partial class SwitchFormDocumentView : UserControl
{
    /// <summary>
    /// The constructor does not call InitializeComponent, so the XAML content is never loaded.
    /// </summary>
    public SwitchFormDocumentView()
    {
    }
}
