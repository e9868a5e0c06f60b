/*
 * Code-behind for the placard edit view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardEdit
{
	public partial class SchemePlacardEditView : UserControl
	{
		public SchemePlacardEditView()
		{
			InitializeComponent();
		}
	}
}
