/*
 * Code-behind for a WPF user control; its constructor only builds the XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsLatest
{
  /// <summary>
  /// Interaction logic for AlertsLatest6x2View.xaml
  /// </summary>
  public partial class AlertsLatest6X2View : UserControl
  {
    public AlertsLatest6X2View()
    {
      InitializeComponent();
    }
  }
}
