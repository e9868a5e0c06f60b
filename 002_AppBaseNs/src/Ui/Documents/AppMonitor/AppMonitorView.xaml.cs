using System.Windows.Controls;

namespace AppBaseNs.Ui.Documents.AppMonitor
{
    /// <summary>
    /// View of AppMonitorVm: process values, console topics and debug levels.
    /// </summary>
    public partial class AppMonitorView : UserControl
    {
        private AppMonitorVm _viewModel;

        public AppMonitorView()
        {
            InitializeComponent();
        }

        internal void OnModelLoaded(AppMonitorVm viewModel)
        {
            _viewModel = viewModel;
        }
    }
}
