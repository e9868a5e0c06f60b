/*
 * Makes the list box act as a command list: a selection runs the chosen item's action through the
 * view model, and the selection is then cleared.
 */
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeMenu
{
    public partial class SchemeMenuDocumentView : UserControl
    {
        public SchemeMenuDocumentView()
        {
            InitializeComponent();
        }

        private void OnListBoxSelectionChangedRevert(object sender, SelectionChangedEventArgs e)
        {
            var item = this.SchemeMenuItems.SelectedItem as SchemeMenuItem;
            // Обнуляем SelectedIndex
            this.SchemeMenuItems.SelectedIndex = -1;
            // Resetting SelectedIndex raises SelectionChanged again with nothing selected, so on
            // that second pass item is null and nothing runs twice. Clearing the selection also
            // lets the same entry be clicked again.
            if (item != null)
                (DataContext as SchemeMenuDocumentViewModel)?.SelectMenuItem(item);
        }
    }
}
