/*
 * WPF user control code-behind; its constructor only loads the control's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Misc
{
	public partial class ChannelRtuSelectionView : UserControl
	{
		public ChannelRtuSelectionView()
		{
			InitializeComponent();
		}
	}
}
