/*
 * Code-behind for the comments tab: it builds the XAML content and lets the view model select all
 * the text in the new-comment box and focus it.
 */
using System.Windows.Controls;
using Belbeno.Oik.Modules.Documents.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
	/// <summary>
	/// Вкладка «Комментарии» записи.
	/// </summary>
	public partial class OperjRecordCommentsView : UserControl, IOperjRecordCommentsView
	{
		public OperjRecordCommentsView()
		{
			InitializeComponent();
		}

		public void SetFocusToNewCommentBox()
		{
			NewCommentBox.SelectAll();
			NewCommentBox.Focus();
		}
	}
}
