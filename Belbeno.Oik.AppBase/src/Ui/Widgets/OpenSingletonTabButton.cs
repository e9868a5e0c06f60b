/*
 * A button that shows a workspace singleton, using the id read from the loader's TargetSingletonId
 * attribute.
 */
using System.ComponentModel.Composition;
using System.Xml.Linq;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Widgets {
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IOpenSingletonTabButton))]
	public class OpenSingletonTabButton : ButtonBase, IOpenSingletonTabButton {
		public string TargetSingletonId { get; set; }
		protected override void OnBaseCreated() {
			base.OnBaseCreated();
		}
		/// <summary>
		/// This class does not override CanExecuteImpl, so availability rests on the base class
		/// alone; null is passed as ShowItem's second argument.
		/// </summary>
		protected override void ExecuteCoreMain(object parameter) {
			WorkspaceSingletonManager.ShowItem(TargetSingletonId, null);
		}
		protected override void FillDataByLoaderOnRootAttribute(XAttribute attribute) {
			switch (attribute.Name.LocalName) {
				case "TargetSingletonId": {
						TargetSingletonId = attribute.Value;
				}
				break;
				default:
					base.FillDataByLoaderOnRootAttribute(attribute);
				break;
			}
		}
	}
}
