/*
 * Code-behind whose constructor only loads the XAML-defined control tree.
 */
using System.Windows.Controls;
namespace Belbeno.Oik.Modules.Events.Widgets.ApsAlarms;

public partial class ApsWidgetView : UserControl
{
    public ApsWidgetView()
    {
        InitializeComponent();
    }
}
