/*
 * Wraps a Telerik rich text box so callers can load its document from DOCX bytes, save it as DOCX
 * or PDF bytes, print it and switch its icon theme. Each import or export creates a new format
 * provider. Export reads whatever document the box holds at that moment, so edits made in the
 * control are included.
 */
using System.Windows.Controls;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.RichTextBoxUI;
using Telerik.Windows.Documents.FormatProviders.OpenXml.Docx;
using Telerik.Windows.Documents.FormatProviders.Pdf;

namespace Belbeno.Oik.Modules.Documents.Documents.Word
{
    public partial class WordDashboardDocumentView : UserControl, IWordDashboardView
    {
        public WordDashboardDocumentView()
        {
            InitializeComponent();
        }

        public void SetTheme(AppBaseNs.DataPresentation.SettingsTheme themeId)
        {
            // A theme for which IsDarkSubset is true selects the dark icon set; every other theme
            // gets the light set.
            IconSources.ChangeIconsSet(themeId.IsDarkSubset() ? IconsSet.Dark : IconsSet.Light);
        }

        public void ImportDocxContent(byte[] input)
        {
            DocxFormatProvider provider = new DocxFormatProvider();
            // The imported document replaces the control's current document as a whole.
            RadRichTextBox.Document = provider.Import(input);
        }

        public byte[] ExportDocxContent()
        {
            DocxFormatProvider provider = new DocxFormatProvider();
            return provider.Export(RadRichTextBox.Document);
        }
        
        public byte[] ExportPdfContent()
        {
            PdfFormatProvider provider = new PdfFormatProvider();
            return provider.Export(RadRichTextBox.Document);
        }

        public void Print(string title)
        {
            RadRichTextBox.Print(title, PrintMode.Native);
        }
    }
}
