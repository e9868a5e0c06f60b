/*
 * Code-behind that only loads the view's XAML layout.
 */
namespace AppBaseNs.UiServices
{
	public partial class ResourceDescriptorScreenView
	{
		public ResourceDescriptorScreenView()
		{
			InitializeComponent();
		}
	}
}
