/*
 * Code-behind for the descriptor drop-down editor, which gets its screen through OnModelLoaded
 * when the screen's view loads. Opening the drop-down is handled only when the screen allows
 * manual input. On opening, the text boxes are reloaded from their bindings, and Apply parses them
 * and hands both keys back to the screen.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiServices
{
	/// <summary>
	/// Interaction logic for DocCallDescriptorView.xaml
	/// </summary>
	public partial class DocCallDescriptorView : UserControl
	{
		private DocCallDescriptorScreen _viewModel;


		public DocCallDescriptorView()
		{
			InitializeComponent();
		}


		internal void OnModelLoaded(DocCallDescriptorScreen viewModel)
		{
			_viewModel = viewModel;
		}

		private void RadDropDownButton_OnDropDownOpening(object sender, RoutedEventArgs e)
		{
			if (_viewModel == null)
				return;

			// With no model yet, the event is left untouched.
			if (!_viewModel.AllowManualInput)
				e.Handled = true;
		}

		private void RadDropDownButton_OnDropDownOpened(object sender, RoutedEventArgs e)
		{
			// Pulls the current bound values into the boxes, so edits that were never applied are
			// discarded each time the drop-down opens.
			BindingOperations.GetBindingExpression(FactoryIdTextBox, TextBox.TextProperty)?.UpdateTarget();
			BindingOperations.GetBindingExpression(DocIdTextBox, TextBox.TextProperty)?.UpdateTarget();
		}

		private void RadDropDownButton_OnDropDownClosed(object sender, RoutedEventArgs e)
		{
		}

		private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Both boxes are parsed with the flag set to true before anything is passed to the
			// screen.
			var factoryId = VarKey.Deserialize(FactoryIdTextBox.Text, true);
			var docId = VarKey.Deserialize(DocIdTextBox.Text, true);

			_viewModel.Apply(factoryId, docId);
			DropDownButtonElement.IsOpen = false;
		}
	}
}
