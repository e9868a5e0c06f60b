/*
 * Code-behind that only loads the button's XAML layout.
 */
using System.Windows.Controls;

namespace AppBaseNs.UiBlocks.WindowMenuNs;

public partial class WindowMenuButtonView : UserControl
{
	public WindowMenuButtonView()
	{
		InitializeComponent();
	}
}
