/*
 * Code-behind for the sounds view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.Sounds;

public partial class ReferenceSoundsView : UserControl
{
    public ReferenceSoundsView()
    {
        InitializeComponent();
    }
}
