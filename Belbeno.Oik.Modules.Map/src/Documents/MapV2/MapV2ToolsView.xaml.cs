/*
 * Code-behind for an assembly-internal control; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2
{
	internal partial class MapV2ToolsView : UserControl
	{
		public MapV2ToolsView()
		{
			InitializeComponent();
		}
	}
}
