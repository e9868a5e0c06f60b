/*
 * Joins the report view model to its toolbar view through CustomTools. The toolbar's code-behind
 * only builds its XAML content.
 */
using System.Windows.Controls;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Documents.Documents.Report
{
    internal sealed class ReportTools : CustomTools<ReportDocumentViewModel, ReportToolsView>
    {
        internal ReportTools(ReportDocumentViewModel owner) : base(owner) { }
    }
    
    internal partial class ReportToolsView : UserControl
    {
        public ReportToolsView()
        {
            InitializeComponent();
        }
    }
}
