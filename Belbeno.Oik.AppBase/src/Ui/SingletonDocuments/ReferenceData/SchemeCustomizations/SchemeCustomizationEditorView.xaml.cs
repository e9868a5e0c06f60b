/*
 * Code-behind for the customization editor view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.SchemeCustomizations;

public partial class SchemeCustomizationEditorView : UserControl
{
    public SchemeCustomizationEditorView()
    {
        InitializeComponent();
    }
}
