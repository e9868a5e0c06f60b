/*
 * Code-behind for the bookmark list. It lets the view model place focus on the new-name text box
 * through IBookmarkListView. It also logs mouse-up events on the bookmark list to show which
 * element raised them.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.SideDocuments.BookmarkList
{
    public partial class BookmarkListView: UserControl, IBookmarkListView
    {
        public BookmarkListView()
        {
            InitializeComponent();
        }

        public void SetFocusToNewNameTextBox()
        {
            // The existing text is selected before focusing, so typing replaces the suggested name
            // instead of appending to it.
            NewNameTextBox.SelectAll();
            NewNameTextBox.Focus();
        }

        private void Bookmarks_OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Logs Source, OriginalSource and sender for the bubbling event. The preview handler
            // below logs the tunneling counterpart, so both routing phases can be compared.
            JoLog.Write(Serilog.Events.LogEventLevel.Information, 99, 10, ()=>$@"BookmarkListView Bookmarks_OnMouseUp sou={CoreUtils.ToString(e.Source)} orig={CoreUtils.ToString(e.OriginalSource)} sender={CoreUtils.ToString(sender)}");
        }

        private void Bookmarks_OnPreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            JoLog.Write(Serilog.Events.LogEventLevel.Information, 99, 10, ()=>$@"BookmarkListView Bookmarks_OnPreviewMouseUp sou={CoreUtils.ToString(e.Source)} orig={CoreUtils.ToString(e.OriginalSource)} sender={CoreUtils.ToString(sender)}");
        }
    }
}
