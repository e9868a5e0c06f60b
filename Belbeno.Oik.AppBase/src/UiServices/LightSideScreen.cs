using System.Windows.Input;
using Caliburn.Micro;
using Belbeno.Oik.Utils.Services;
using Tin.Core.Commands;

namespace AppBaseNs.UiServices
{
	/// <summary>
	/// Light side panel of a document: shows one content object at a time beside it, activates the
	/// content while shown and reports showing and closing through VisibleChangedEvent.
	/// </summary>
	public class LightSideScreen : InnerScreen
	{
		public object Content { get; private set; }

		public bool Visible { get; private set; }

		public bool UsesCloseButton { get; set; }

		public ICommand CloseCommand { get; }

		public EventHandlerCollection<bool> VisibleChangedEvent { get; } = new();

		public LightSideScreen()
		{
			OverrideViewType(typeof(LightSideScreenView));
			CloseCommand = new RelayCommand(_ => Close());
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			(base.View as ILightSideScreenView)?.OnModelLoaded(this);
		}

		/// <summary>Shows the content, replacing the one shown; the same content again changes nothing.</summary>
		public void ShowCore(object content)
		{
			if (Content == content)
				return;
			if (Content != null)
				Close();
			if (content == null)
				return;

			Content = content;
			Visible = true;
			Refresh();
			if (Content is IActivate activate)
				_ = activate.ActivateAsync();
			VisibleChangedEvent.RaiseOnCurrentThread(true);
		}

		public void Close()
		{
			if (Content == null)
				return;

			if (Content is IDeactivate deactivate)
				_ = deactivate.DeactivateAsync(false);
			Content = null;
			Visible = false;
			Refresh();
			VisibleChangedEvent.RaiseOnCurrentThread(false);
		}
	}
}
