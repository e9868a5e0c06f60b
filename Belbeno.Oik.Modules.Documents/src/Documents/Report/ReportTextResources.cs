/*
 * Static holder for the Telerik WPF report viewer's text resources. Nothing here assigns it a
 * value.
 */
using Telerik.ReportViewer.Wpf;

namespace Belbeno.Oik.Modules.Documents.Documents.Report
{
    public static class ReportTextResources
    {
        public static ITextResources Resources { get; set; }
    }
}
