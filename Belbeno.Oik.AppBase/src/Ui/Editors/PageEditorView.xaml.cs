/*
 * Code-behind for the page editor view; the constructor loads its XAML markup.
 */
using System.Windows.Controls;

namespace AppBaseNs.Ui.Editors {
	public partial class PageEditorView : UserControl {
		public PageEditorView() {
			InitializeComponent();
		}
	}
}
