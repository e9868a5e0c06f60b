/*
 * A user control that hosts the report viewer as the report view and can release the report it
 * shows when asked.
 */
using Belbeno.Oik.Modules.Documents.Interfaces;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Documents.Report
{
    /// <summary>
    /// Interaction logic for ReportDocumentView.xaml
    /// </summary>
    public partial class ReportDocumentView : UserControl, IReportView
    {
        public ReportDocumentView()
        {
            InitializeComponent();
        }

        public void ReleaseManagedResources()
        {
            // The current report and the viewer's navigation history are both cleared, so the
            // viewer keeps no earlier report either.
            ReportViewer.ReportSource = null;
            ReportViewer.ClearHistory();
        }

        private async void ReportViewer_OnExportBegin(object sender, Telerik.ReportViewer.Common.ExportBeginEventArgs e)
        {
        }
    }
}
