/*
 * A button that loads a workspace, chosen by Guid, into a holder. The Guid comes from the loader's
 * TargetWorkspaceId attribute. On execute, the holder is the explicitly set one, else the one from
 * the base lookup, else a newly created holder with no lock severity.
 */
using System;
using System.ComponentModel.Composition;
using System.Xml.Linq;
using Caliburn.Micro;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Widgets {
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(ILoadWorkspaceButton))]
	public class LoadWorkspaceButton : ButtonBase, ILoadWorkspaceButton {
		public IWorkspaceHolder TargetWorkspaceHolder { get; set; }
		public Guid TargetWorkspaceId { get; set; }

		protected override IWorkspaceHolder FindTargetWorkspaceHolder() {
			return TargetWorkspaceHolder ?? base.FindTargetWorkspaceHolder();
		}

		protected override void ExecuteCoreMain(object parameter) {
			// Fire-and-forget: this returns before the workspace has been built and activated.
			DoJobAsync();
		}
		private async void DoJobAsync() {
			IInfrastructure infr = Caliburn.Micro.IoC.Get<IInfrastructure>();
			IWorkspaceHolder wsh = FindTargetWorkspaceHolder() ?? infr.CreateWorkspaceHolder(null, WorkspaceHolderLockSeverity.None);
			await infr.BuildAndActivateWorkspaceAsyncOld(wsh, TargetWorkspaceId, false);
		}

		protected override void FillDataByLoaderOnRootAttribute(XAttribute attribute) {
			switch (attribute.Name.LocalName) {
				case "TargetWorkspaceId": {
						// Guid.Parse throws when the attribute value is not a valid GUID string.
						TargetWorkspaceId = Guid.Parse(attribute.Value);
				}
				break;
				default:
					base.FillDataByLoaderOnRootAttribute(attribute);
				break;
			}
		}
	}
}
