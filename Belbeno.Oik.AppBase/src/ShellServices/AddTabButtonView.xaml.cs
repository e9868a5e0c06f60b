/*
 * Code-behind for a user control; the constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.ShellServices;

public partial class AddTabButtonView : UserControl
{
	public AddTabButtonView()
	{
		InitializeComponent();
	}
}
