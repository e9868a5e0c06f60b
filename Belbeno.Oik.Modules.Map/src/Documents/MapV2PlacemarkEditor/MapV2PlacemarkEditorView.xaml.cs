/*
 * Code-behind for the placemark editor view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
	public partial class MapV2PlacemarkEditorView : UserControl
	{
		public MapV2PlacemarkEditorView()
		{
			InitializeComponent();
		}
	}
}
