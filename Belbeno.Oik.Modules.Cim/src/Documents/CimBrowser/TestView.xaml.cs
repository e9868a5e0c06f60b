using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser
{
    // Interaction logic for TestView.xaml
    public partial class TestView : UserControl
    {
    }
}
