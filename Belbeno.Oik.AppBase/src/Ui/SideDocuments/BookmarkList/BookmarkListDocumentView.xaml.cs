/*
 * Code-behind for a bookmark list view. SetFocusToNewNameTextBox lets other code put the keyboard
 * focus into the new-name box with its text selected. The two mouse-up handlers, one for the
 * preview event and one for the bubbling event, write the same Information log line naming the
 * event source, original source and sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Serilog.Events;
using Telerik.Windows.Controls;

namespace AppBaseNs.Ui.SideDocuments.BookmarkList
{
    public partial class BookmarkListDocumentView : UserControl, IBookmarkListDocumentView
    {
        public BookmarkListDocumentView()
        {
            InitializeComponent();
        }

        public void SetFocusToNewNameTextBox()
        {
            // Selecting before focusing means the first keystroke replaces the existing name
            // instead of appending to it.
            NewNameTextBox.SelectAll();
            NewNameTextBox.Focus();
        }

        private void Bookmarks_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The message is passed as a lambda, so building the string is left to JoLog.
            JoLog.Write(LogEventLevel.Information, 99, 10, () => $"{nameof(BookmarkListDocumentView)} {nameof(Bookmarks_OnMouseUp)} "
                + $"sou={CoreUtils.ToString(e.Source)} orig={CoreUtils.ToString(e.OriginalSource)} "
                + $"sender={CoreUtils.ToString(sender)}", null, false);
        }

        private void Bookmarks_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            JoLog.Write(LogEventLevel.Information, 99, 10, () => $"{nameof(BookmarkListDocumentView)} {nameof(Bookmarks_OnPreviewMouseUp)} "
                + $"sou={CoreUtils.ToString(e.Source)} orig={CoreUtils.ToString(e.OriginalSource)} "
                + $"sender={CoreUtils.ToString(sender)}", null, false);
        }
    }
}
