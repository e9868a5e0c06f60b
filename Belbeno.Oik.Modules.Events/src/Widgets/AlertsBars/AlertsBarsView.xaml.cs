using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsBars
{
  /// <summary>
  /// Interaction logic for AlertsBarsView.xaml
  /// </summary>
  public partial class AlertsBarsView : UserControl
  {
    /// <summary>
    /// Code-behind only; the layout lives in the matching XAML.
    /// </summary>
    public AlertsBarsView()
    {
      InitializeComponent();
    }
  }
}
