namespace AppBaseNs.Ui.SingletonDocuments.BarsManager;

public partial class BarsListView
{
    /// <summary>
    /// The constructor does not call InitializeComponent, so the named grid is not created from
    /// XAML here.
    /// </summary>
    public BarsListView()
    {
    }
}
