/*
 * Code-behind for a user control that does nothing beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.ShellServices;

public partial class PlusButtonView : UserControl
{
    public PlusButtonView()
    {
        InitializeComponent();
    }
}
