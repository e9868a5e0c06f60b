/*
 * Code-behind for the log monitor view. It resolves the infrastructure from the IoC container when
 * constructed, receives its view model on load, and reopens the SQL redirector, passing false,
 * when its button is clicked.
 */
namespace AppBaseNs.Ui.Documents.AppMonitor;

using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using AppBaseNs.Interfaces;

partial class LogMonitorDocumentView : UserControl
{
	readonly InfrastructureNs.Infrastructure _infr;

	LogMonitorDocumentViewModel? _viewModel;

	public LogMonitorDocumentView()
	{
		InitializeComponent();
		// The resolved service is cast to the concrete Infrastructure, so the container must
		// supply that type or construction throws.
		_infr = (InfrastructureNs.Infrastructure)IoC.Get<IInfrastructure>();
	}

	internal void OnModelLoaded(LogMonitorDocumentViewModel viewModel)
	{
		_viewModel = viewModel;
	}

	public void OnRefresh() { }

	public void OnDispose() { }

	void ReOpenSqlRedirector_Click(object sender, RoutedEventArgs e)
	{
		_infr.ReOpenSqlRedirector(false);
	}
}
