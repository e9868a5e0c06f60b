/*
 * A page editor exported through MEF as IPageEditorDocument, with a new instance for each import.
 * After base setup it switches its view to PageEditorView.
 */
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Editors {
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IPageEditorDocument))]
	public class PageEditor : EditorBase, IPageEditorDocument {
		protected override void OnBaseCreated() {
			base.OnBaseCreated();
			OverrideViewType(typeof(PageEditorView));
		}
	}
}
