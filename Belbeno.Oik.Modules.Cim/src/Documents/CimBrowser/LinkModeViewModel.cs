/*
 * Holds the content of the link mode floating panel, bound to LinkModeView, with the owning
 * browser kept as Owner.
 */
using AppBaseNs.UiServices;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser
{
	internal class LinkModeViewModel : InnerScreenLight
	{
		public CimBrowserViewModel Owner { get; }

		protected new LinkModeView View => base.View as LinkModeView;

		public LinkModeViewModel(CimBrowserViewModel owner)
		{
			Owner = owner;
			OverrideViewType(typeof(LinkModeView));
		}
	}
}
