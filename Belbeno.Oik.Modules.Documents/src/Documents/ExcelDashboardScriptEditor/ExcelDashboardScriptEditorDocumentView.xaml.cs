/*
 * Hosts a Telerik SyntaxEditor for the dashboard calculation script and lets the view model load,
 * read and theme its text. The constructor registers a custom script tagger, a JavaScript tagger
 * and bracket folding. SetTheme picks dark or light palette colors, plus a separate color for the
 * custom tagger's classification. SetScript swaps in a new TextDocument and GetScript reads the
 * current snapshot. Each content change is forwarded to the view model stored by OnModelLoaded.
 */
#region

using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Telerik.Windows.Controls.SyntaxEditor.Palettes;
using Telerik.Windows.Controls.SyntaxEditor.Taggers;
using Telerik.Windows.Controls.SyntaxEditor.UI;
using Telerik.Windows.SyntaxEditor.Core.Tagging;
using Telerik.Windows.SyntaxEditor.Core.Text;

#endregion

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

public partial class ExcelDashboardScriptEditorDocumentView : UserControl, IExcelDashboardScriptEditorView
{
    private IExcelDashboardScriptEditorDocument _viewModel;
    private Color _schemeFunctionsColor;

    public ExcelDashboardScriptEditorDocumentView()
    {
        InitializeComponent();

        // The custom tagger is registered alongside the stock JavaScript tagger, so script text
        // gets both its own classification and ordinary JavaScript highlighting.
        SyntaxEditor.TaggersRegistry.RegisterTagger(new ExcelDashboardScriptTagger(SyntaxEditor));

        SyntaxEditor.TaggersRegistry.RegisterTagger(new JavaScriptTagger(SyntaxEditor));

        SyntaxEditor.TaggersRegistry.RegisterTagger(new BracketFoldingTagger(SyntaxEditor));
    }

    public void OnModelLoaded(IExcelDashboardScriptEditorDocument viewModel)
    {
        _viewModel = viewModel;
    }

    public void SetTheme(SettingsTheme themeId)
    {
        // Dark-subset themes get light colors on a dark background; every other theme falls back
        // to the light palette.
        if (themeId.IsDarkSubset())
        {
            SyntaxEditor.Palette = new SyntaxEditorPalette
            {
                KeywordColor = Color.FromRgb(156, 220, 254),
                PreprocessorKeywordColor = Color.FromRgb(156, 220, 254),
                CommentColor = Color.FromRgb(87, 166, 74),
                StringColor = Color.FromRgb(214, 157, 133)
            };
            _schemeFunctionsColor = Color.FromRgb(255, 198, 109);
        }
        else
        {
            SyntaxEditor.Palette = new SyntaxEditorPalette
            {
                KeywordColor = Color.FromRgb(0, 0, 255),
                PreprocessorKeywordColor = Color.FromRgb(0, 0, 255),
                CommentColor = Color.FromRgb(0, 127, 0),
                StringColor = Color.FromRgb(163, 21, 21)
            };
            _schemeFunctionsColor = Color.FromRgb(69, 131, 131);
        }

        // The tagger's classification type gets a text format with a solid brush of the function
        // color chosen above, placed first among the format definitions.
        SyntaxEditor.TextFormatDefinitions.AddFirst(ExcelDashboardScriptTagger.ExcelScriptClassificationType, new TextFormatDefinition(new SolidColorBrush(_schemeFunctionsColor)));
    }

    public void SetScript(string script)
    {
        SyntaxEditor.Document = new TextDocument(script);
    }

    public string GetScript()
    {
        return SyntaxEditor.Document.CurrentSnapshot.GetText();
    }

    /// <summary>
    /// OnModelLoaded must have run before the text changes, because this handler calls the stored
    /// view model directly.
    /// </summary>
    private void SyntaxEditor_OnDocumentContentChanged(object sender, TextContentChangedEventArgs e)
    {
        _viewModel.HandleScriptChanged();
    }
}
