/*
 * Code-behind for a float screen view: it keeps the view model passed to OnModelLoaded, exposes
 * DialogElement through IFloatScreenView, and its button handler toggles the model's IsDesignMode.
 */
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.Interfaces;
namespace AppBaseNs.UiServices
{
	/// <summary>
	/// Логика взаимодействия для FloatScreenView2.xaml
	/// </summary>
	internal partial class FloatScreenView2 : IFloatScreenView
	{
		private FloatScreen _viewModel;

		FrameworkElement IFloatScreenView.DialogElement => DialogElement;

		public FloatScreenView2()
		{
			InitializeComponent();
		}

		public void OnModelLoaded(FloatScreen viewModel)
		{
			_viewModel = viewModel;
		}

		private void Button4_OnClick(object sender, RoutedEventArgs e)
		{
			_viewModel.IsDesignMode = !_viewModel.IsDesignMode;
		}
	}
}
