/*
 * Code-behind for the log monitor view: it holds the infrastructure from the IoC container and
 * gives LogMonitorVm empty refresh and dispose hooks.
 */
using System.CodeDom.Compiler;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Documents.AppMonitor;

internal partial class LogMonitorView : UserControl
{
    private readonly InfrastructureNs.Infrastructure _infr;
    private LogMonitorVm _viewModel;
    public LogMonitorView()
    {
        InitializeComponent();

        // Resolved here rather than injected; the cast requires the concrete Infrastructure type.
        _infr = (InfrastructureNs.Infrastructure)Caliburn.Micro.IoC.Get<IInfrastructure>();
    }


    internal void OnModelLoaded(LogMonitorVm viewModel)
    {
        _viewModel = viewModel;
    }

    public void OnRefresh()
    {
    }

    public void OnDispose()
    {
    }

    private void ReOpenSqlRedirector_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        _infr.ReOpenSqlRedirector(false);
    }
}
