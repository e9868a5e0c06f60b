/*
 * Code-behind for a WPF user control; its constructor only builds the XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsLatest
{
  /// <summary>
  /// Interaction logic for AlertsLatest8x2View.xaml
  /// </summary>
  public partial class AlertsLatest8X2View : UserControl
  {
    public AlertsLatest8X2View()
    {
      InitializeComponent();
    }
  }
}
