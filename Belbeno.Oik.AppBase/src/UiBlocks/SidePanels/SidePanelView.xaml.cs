/*
 * WPF user control whose code-behind loads its XAML and logs each left mouse button press and
 * release at Information level.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.SidePanels;

public partial class SidePanelView : UserControl
{
    public SidePanelView()
    {
        InitializeComponent();
    }

    private void SidePanelView_OnMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
        // Logging both Source and OriginalSource shows which inner element was actually hit, since
        // WPF can adjust Source as the routed event crosses element boundaries.
        JoLog.Write( Serilog.Events.LogEventLevel.Information, 11, 10,
            () => $"SidePanelView_OnMouseLeftButtonDown source={e.Source} orig_source={e.OriginalSource} sender={sender}" );
    }

    private void SidePanelView_OnMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
    {
        JoLog.Write( Serilog.Events.LogEventLevel.Information, 11, 10,
            () => $"SidePanelView_OnMouseLeftButtonUp source={e.Source} orig_source={e.OriginalSource} sender={sender}" );
    }
}
