/*
 * Code-behind for a XAML view, whose constructor only builds the controls declared in its markup.
 */
namespace AppBaseNs.Ui.SingletonDocuments.BarsManager;

public partial class BarsListView
{
    public BarsListView()
    {
        InitializeComponent();
    }
}
