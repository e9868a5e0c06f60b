/*
 * A button that opens a popup panel by id through FindTargetPopupManager. The id is read from the
 * loader's TargetPopupItemId attribute and written back under the same name, so it survives a save
 * and reload. HideSidePanelOnExecute is switched on at creation.
 */
using System.ComponentModel.Composition;
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;

namespace AppBaseNs.Ui.Widgets {
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IOpenPopupItemButton))]
	public class OpenPopupItemButton : ButtonBase, IOpenPopupItemButton {
		public string TargetPopupItemId { get; set; }

		protected override void OnBaseCreated() {
			base.OnBaseCreated();
			HideSidePanelOnExecute = true;
		}

		/// <summary>
		/// The button is enabled only when the base allows it, a manager is found, an item with
		/// TargetPopupItemId exists and that item's CanShow agrees. A missing manager or a missing
		/// item gives false.
		/// </summary>
		protected override bool CanExecuteImpl(object parameter) {
			if (!base.CanExecuteImpl(parameter))
				return false;
			IPopupManagerItem item = FindTargetPopupManager()?.FindItem(TargetPopupItemId);
			if (item == null)
				return false;
			return item.CanShow();
		}

		protected override void ExecuteCoreMain(object parameter) {
			// Does nothing when no popup manager is found.
			FindTargetPopupManager()?.ShowPanel(TargetPopupItemId);
		}

		protected override void FillDataByLoaderOnRootAttribute(XAttribute attribute) {
			switch (attribute.Name.LocalName) {
				case "TargetPopupItemId": {
						TargetPopupItemId = attribute.Value;
				}
				break;
				default:
					base.FillDataByLoaderOnRootAttribute(attribute);
				break;
			}
		}

		protected override void WriteLoaderAttributes(System.Xml.XmlWriter writer) {
			base.WriteLoaderAttributes(writer);
			writer.WriteAttributeStringIf(nameof(TargetPopupItemId), TargetPopupItemId);
		}
	}
}
