/*
 * Hosts a Telerik SyntaxEditor for the dashboard script and serves as the view side of the script
 * editor view model. The constructor registers three taggers. The view model then hands itself
 * over through OnModelLoaded, sets colours with SetTheme, and moves text in and out with SetScript
 * and GetScript. Every document content change is forwarded to the view model's
 * HandleScriptChanged.
 */
using System.Windows.Controls;
using System.Windows.Media;

using AppBaseNs.DataPresentation;

using Belbeno.Oik.Modules.Documents.Interfaces;

using Telerik.Windows.Controls.SyntaxEditor.Taggers;
using Telerik.Windows.SyntaxEditor.Core.Text;

namespace Belbeno.Oik.Modules.Documents.Documents.ExcelDashboardScriptEditor;

public partial class ExcelDashboardScriptEditorView : UserControl, IExcelDashboardScriptEditorView
{
	/// <summary>
	/// Set by OnModelLoaded, which has to run before the first content change reaches
	/// SyntaxEditor_OnDocumentContentChanged.
	/// </summary>
	private IExcelDashboardScriptEditor _viewModel;
	private Color _schemeFunctionsColor;

	public ExcelDashboardScriptEditorView()
	{
		InitializeComponent();
		SyntaxEditor.TaggersRegistry.RegisterTagger(new ExcelDashboardScriptTagger(SyntaxEditor));
		SyntaxEditor.TaggersRegistry.RegisterTagger(new JavaScriptTagger(SyntaxEditor));
		SyntaxEditor.TaggersRegistry.RegisterTagger(new BracketFoldingTagger(SyntaxEditor));
	}

	public void OnModelLoaded(IExcelDashboardScriptEditor viewModel)
	{
		_viewModel = viewModel;
	}

	public void SetTheme(SettingsTheme themeId)
	{
		if (themeId.IsDarkSubset())
		{
			SyntaxEditor.Palette = new()
			{
				KeywordColor = Color.FromRgb(156, 220, 254),
				PreprocessorKeywordColor = Color.FromRgb(156, 220, 254),
				CommentColor = Color.FromRgb(87, 166, 74),
				StringColor = Color.FromRgb(214, 157, 133),
			};
			_schemeFunctionsColor = Color.FromRgb(255, 198, 109);
		}
		else
		{
			SyntaxEditor.Palette = new()
			{
				KeywordColor = Color.FromRgb(0, 0, 255),
				PreprocessorKeywordColor = Color.FromRgb(0, 0, 255),
				CommentColor = Color.FromRgb(0, 127, 0),
				StringColor = Color.FromRgb(163, 21, 21),
			};
			_schemeFunctionsColor = Color.FromRgb(69, 131, 131);
		}

		// Colours the text that ExcelDashboardScriptTagger classifies with the scheme function
		// colour chosen above for the current theme.
		SyntaxEditor.TextFormatDefinitions.AddFirst(ExcelDashboardScriptTagger.ExcelScriptClassificationType,
			new(new SolidColorBrush(_schemeFunctionsColor))
			);
	}

	public void SetScript(string script)
	{
		// Replaces the whole document, and the view model treats the resulting first content
		// change as load noise rather than an edit.
		SyntaxEditor.Document = new(script);
	}

	public string GetScript()
	{
		return SyntaxEditor.Document.CurrentSnapshot.GetText();
	}

	private void SyntaxEditor_OnDocumentContentChanged(object sender, TextContentChangedEventArgs e)
	{
		_viewModel.HandleScriptChanged();
	}
}
