using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Events.Misc
{
	public partial class ChannelRtuSelectionView : UserControl
	{
		/// <summary>
		/// The markup declares an empty control, so there is no content to initialize.
		/// </summary>
		public ChannelRtuSelectionView()
		{
		}
	}
}
