/*
 * Code-behind for the tags panel; it keeps the view model passed to OnModelLoaded and uses its
 * owner on button clicks.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
	public partial class TagsView : UserControl
	{
		private TagsViewModel _viewModel;


		public TagsView()
		{
			InitializeComponent();
		}

		internal void OnModelLoaded(TagsViewModel viewModel)
		{
			_viewModel = viewModel;
		}

		public void SetFocusToNewNameTextBox()
		{
			// Selecting before focusing lets typing overwrite the existing text.
			NewNameTextBox.SelectAll();
			NewNameTextBox.Focus();
		}

		private void XxxButton_OnClick(object sender, RoutedEventArgs e)
		{
			_viewModel.Owner.RefreshView();
		}
	}
}
