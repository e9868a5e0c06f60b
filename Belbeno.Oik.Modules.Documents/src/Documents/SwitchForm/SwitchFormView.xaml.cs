/*
 * WPF user control code-behind whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm;

public partial class SwitchFormView : UserControl
{
    /// <inheritdoc />
    public SwitchFormView()
    {
        InitializeComponent();
    }
}
