/*
 * Code-behind that only loads the menu view's XAML layout.
 */
using System.Windows.Controls;

namespace AppBaseNs.UiBlocks.WindowMenuNs;

public partial class WindowMenuView : UserControl
{
	public WindowMenuView()
	{
		InitializeComponent();
	}
}
