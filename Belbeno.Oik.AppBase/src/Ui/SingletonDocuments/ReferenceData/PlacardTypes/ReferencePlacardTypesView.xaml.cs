/*
 * Code-behind for the placard types reference view, which only builds the control's XAML content.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.PlacardTypes;

/// <summary>
/// Логика взаимодействия для ReferencePlacardTypesView.xaml
/// </summary>
public partial class ReferencePlacardTypesView : UserControl
{
    public ReferencePlacardTypesView()
    {
        // This loads the markup, so named elements stay null until it runs.
        InitializeComponent();
    }
}
