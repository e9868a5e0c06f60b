/*
 * Executing the button opens a new tab: it creates a canvas workspace, puts a start page into it
 * when one is produced, wraps it in a holder with no lock and activates that holder as a tab.
 */
namespace AppBaseNs.ShellServices
{
	using Ui.Widgets;

	public class AddTabButton : ButtonBase
	{
		#region Constructor

		public AddTabButton(Interfaces.IInfrastructure infr)
		{
			OverrideViewType(typeof (AddTabButtonView));
		}

		#endregion

		#region Overridden Members

		protected override void ExecuteCoreMain(object parameter)
		{
			CanvasWs canvasWs = ((Interfaces.IInfrastructureInternal)Infrastructure).CreateCanvasWorkspace();

			var doc = ((Interfaces.IInfrastructureInternal)Infrastructure).CreateStartPage();
			// A null start page leaves the workspace empty, but it is still opened.
			if (doc != null)
			{
				canvasWs.DecorateDocumentAndSetBed(doc, Interfaces.ChangeOverlays.Custom);
			}

			var holder = Infrastructure.CreateWorkspaceHolder(canvasWs, Interfaces.WorkspaceHolderLockSeverity.None);
			Infrastructure.Shell.ActivateTabWorkspaceHolder(holder, false, -1);
		}

		#endregion
	}
}
