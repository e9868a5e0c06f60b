using System.Threading.Tasks;
using AppBaseNs.Interfaces;
using Caliburn.Micro;

namespace AppBaseNs.UiServices
{
	/// <summary>The members the scheme documents (021) call: the widgets follow their document's activation.</summary>
	public partial class WidgetsScreen
	{
		public void Activate()
		{
			foreach (var item in Items)
				(item.Document as IActivate)?.Activate();
		}

		public void Deactivate(bool close)
		{
			foreach (var item in Items)
				(item.Document as IDeactivate)?.Deactivate(close);
		}

		/// <summary>
		/// The widgets stand in this screen's Items (they are kept by the screen, not read from a
		/// store), so reloading lays them out again over the document.
		/// </summary>
		public Task ReloadWidgets()
		{
			UpdateAppearance();
			return Task.CompletedTask;
		}
	}
}
