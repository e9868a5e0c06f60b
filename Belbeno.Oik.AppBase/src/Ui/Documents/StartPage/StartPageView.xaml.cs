using System.Windows.Controls;

namespace AppBaseNs.Ui.Documents.StartPage;

public partial class StartPageView : UserControl {
}
