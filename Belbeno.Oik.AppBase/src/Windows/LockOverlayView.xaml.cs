/*
 * Code-behind for a WPF user control whose content comes from XAML.
 */
using System.Windows.Controls;

namespace AppBaseNs.Windows;

public partial class LockOverlayView : UserControl
{
    public LockOverlayView()
    {
        // Loads the XAML-defined content.
        InitializeComponent();
    }
}
