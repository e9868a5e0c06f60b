/*
 * A screen model that only binds itself to TestView.
 */
using AppBaseNs.UiServices;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser
{
	internal class TestViewModel : InnerScreenLight
	{
		public TestViewModel()
		{
			OverrideViewType(typeof(TestView));
		}
	}
}
