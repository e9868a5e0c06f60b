/*
 * A button that opens a side panel item by id. The manager is TargetSidePanelManager when it is
 * set; otherwise it comes from the base lookup and is stored there for reuse. The id comes from
 * the loader's TargetSideItemId attribute.
 */
using System.ComponentModel.Composition;
using System.Xml.Linq;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Widgets {
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IOpenSideItemButton))]
	public class OpenSideItemButton : ButtonBase, IOpenSideItemButton {
		public ISidePanelManager TargetSidePanelManager { get; set; }
		public string TargetSideItemId { get; set; }

		protected override void OnBaseCreated() {
			base.OnBaseCreated();
			HideSidePanelOnExecute = true;
		}

		protected override ISidePanelManager FindTargetSidePanelManager() {
			// A null lookup result is stored as null, so the next call searches again.
			return TargetSidePanelManager ?? (TargetSidePanelManager = base.FindTargetSidePanelManager());
		}

		/// <summary>
		/// False when the base refuses or when no manager or matching item is found; otherwise the
		/// item's CanShow decides.
		/// </summary>
		protected override bool CanExecuteImpl(object parameter) {
			if (!base.CanExecuteImpl(parameter))
				return false;
			ISideItem item = FindTargetSidePanelManager()?.FindItem(TargetSideItemId);
			if (item == null)
				return false;
			return item.CanShow();
		}

		protected override void ExecuteCoreMain(object parameter) {
			FindTargetSidePanelManager()?.ShowPanel(TargetSideItemId);
		}

		protected override void FillDataByLoaderOnRootAttribute(XAttribute attribute) {
			switch (attribute.Name.LocalName) {
				case "TargetSideItemId": {
						TargetSideItemId = attribute.Value;
				}
				break;
				default:
					base.FillDataByLoaderOnRootAttribute(attribute);
				break;
			}
		}
	}
}
