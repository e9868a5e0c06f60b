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

        /// <summary>The rows are bound to the model's collections, so a refresh needs nothing more here.</summary>
        public void OnRefresh()
        {
        }

        /// <summary>The view holds no resources of its own; it only lets go of its model.</summary>
        public void OnDispose()
        {
            _viewModel = null;
        }
    }
}
