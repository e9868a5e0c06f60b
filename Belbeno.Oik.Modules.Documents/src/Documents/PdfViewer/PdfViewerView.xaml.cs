/*
 * Code-behind for the PDF viewer control: it builds the XAML content and exposes the named Telerik
 * RadPdfViewer element so that other code can reach the viewer directly.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Belbeno.Oik.Modules.Documents.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.PdfViewer
{
    internal partial class PdfViewerView : UserControl
    {
        public Telerik.Windows.Controls.RadPdfViewer PdfViewer => PdfViewerElement;

        public PdfViewerView()
        {
            InitializeComponent();
        }
    }
}
