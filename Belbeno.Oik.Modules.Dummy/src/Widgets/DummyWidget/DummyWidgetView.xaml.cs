using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Dummy.Widgets.DummyWidget;

/// <summary>
/// Interaction logic for DummyWidgetView.xaml
/// </summary>
public partial class DummyWidgetView : UserControl
{
    /// <summary>
    /// The markup declares no content, so this view shows nothing.
    /// </summary>
    public DummyWidgetView()
    {
    }
}
