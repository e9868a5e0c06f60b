/*
 * Code-behind with no logic of its own; the constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2
{
	public partial class MapV2PlacemarkView : UserControl
	{
		public MapV2PlacemarkView()
		{
			InitializeComponent();
		}
	}
}
