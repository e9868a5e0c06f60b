/*
 * Code-behind for the scheme color list view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.SchemeCustomizations;

public partial class ReferenceSchemeCustomizationsView : UserControl
{
    public ReferenceSchemeCustomizationsView()
    {
        InitializeComponent();
    }
}
