/*
 * Hosts a Telerik RadRichTextBox and moves its document in and out as bytes. DOCX import replaces
 * the whole document, while DOCX and PDF export serialize the current one. SetTheme swaps the icon
 * set, and printing uses native print mode.
 */
using Belbeno.Oik.Modules.Documents.Interfaces;
using AppBaseNs.DataPresentation;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.FormatProviders.OpenXml.Docx;
using Telerik.Windows.Documents.FormatProviders.Pdf;


namespace Belbeno.Oik.Modules.Documents.Documents.Word;

/// <summary>
/// Представление Word.
/// </summary>
public partial class WordDashboardView : UserControl, IWordDashboardView
{

    #region Конструктор.

    /// <summary>
    /// Конструктор.
    /// </summary>
    public WordDashboardView()
    {
        InitializeComponent();
    }

    #endregion


    #region Методы.

    public void SetTheme(SettingsTheme themeId)
    {             
        // Any theme in the dark subset gets the dark icons, and every other theme falls back to
        // the light ones.
        IconSources.ChangeIconsSet(themeId.IsDarkSubset() ? 
            IconsSet.Dark : IconsSet.Light);
    }

    public void ImportDocxContent(byte[] input)
    {       
        DocxFormatProvider provider = new();
        // Assigning the imported document replaces the previous content of the editor entirely.
        RadRichTextBox.Document = provider.Import(input);
    }

    public byte[] ExportDocxContent()
    {
        DocxFormatProvider provider = new();
        return provider.Export(RadRichTextBox.Document);
    }

    public byte[] ExportPdfContent()
    {
        PdfFormatProvider provider = new();
        return provider.Export(RadRichTextBox.Document);
    }

    public void Print(string title)
    {
        RadRichTextBox.Print(title, PrintMode.Native);
    }

    #endregion

}
