/*
 * Code-behind for the ground-permit placard view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardPermitGround
{
	public partial class SchemePlacardPermitGroundView : UserControl
	{
		public SchemePlacardPermitGroundView()
		{
			InitializeComponent();
		}
	}
}
