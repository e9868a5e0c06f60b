/*
 * Hosts the script text in a Telerik syntax editor, colors it through registered taggers and a
 * theme-dependent palette, and reports every content change to the view model. OnModelLoaded must
 * run before any edit event arrives, since the change handler forwards to the stored model.
 * SetScript and GetScript move the whole text in and out as a single string.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.SyntaxEditor.Taggers;
using Telerik.Windows.Controls.SyntaxEditor.Palettes;
using Telerik.Windows.Controls.SyntaxEditor.UI;
using Telerik.Windows.SyntaxEditor.Core.Tagging;
using Telerik.Windows.SyntaxEditor.Core.Text;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.Interfaces;
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptEditor;

/// <summary>
/// Логика взаимодействия для SchemeScriptEditorDocumentView.xaml
/// </summary>
public partial class SchemeScriptEditorDocumentView : UserControl, ISchemeScriptEditorView
{
	private ISchemeScriptEditorDocument _viewModel = null!;

	private Color _schemeFunctionsColor;


	public SchemeScriptEditorDocumentView()
	{
		InitializeComponent();
		// The scheme tagger marks known function and flag names with its own classification type,
		// which SetTheme later maps to a brush.
		SyntaxEditor.TaggersRegistry.RegisterTagger(new SchemeScriptTagger(SyntaxEditor));
		SyntaxEditor.TaggersRegistry.RegisterTagger(new JavaScriptTagger(SyntaxEditor));
		SyntaxEditor.TaggersRegistry.RegisterTagger(new BracketFoldingTagger(SyntaxEditor));
	}


	public void OnModelLoaded(ISchemeScriptEditorDocument viewModel)
	{
		_viewModel = viewModel;
	}

	public void SetTheme(SettingsTheme themeId)
	{
		if (themeId.IsDarkSubset())
		{
			SyntaxEditor.Palette = new SyntaxEditorPalette
			{
				KeywordColor = Color.FromRgb(0x9c, 0xdc, 0xfe),
				PreprocessorKeywordColor = Color.FromRgb(0x9c, 0xdc, 0xfe),
				CommentColor = Color.FromRgb(0x57, 0xa6, 0x4a),
				StringColor = Color.FromRgb(0xd6, 0x9d, 0x85)
			};
			_schemeFunctionsColor = Color.FromRgb(0xff, 0xc6, 0x6d);
		}
		else
		{
			SyntaxEditor.Palette = new SyntaxEditorPalette
			{
				KeywordColor = Color.FromRgb(0, 0, 0xff),
				PreprocessorKeywordColor = Color.FromRgb(0, 0, 0xff),
				CommentColor = Color.FromRgb(0, 0x7f, 0),
				StringColor = Color.FromRgb(0xa3, 0x15, 0x15)
			};
			_schemeFunctionsColor = Color.FromRgb(0x45, 0x83, 0x83);
		}

		// Binds the scheme classification type to the color chosen in the branch above, so words
		// tagged by SchemeScriptTagger are drawn in that color.
		SyntaxEditor.TextFormatDefinitions.AddFirst(SchemeScriptTagger.SchemeScriptClassificationType,
			new TextFormatDefinition(new SolidColorBrush(_schemeFunctionsColor)));
	}

	public void SetScript(string script)
	{
		SyntaxEditor.Document = new TextDocument(script);
	}

	public string GetScript()
	{
		// Reads the text of the current snapshot, which includes edits not yet saved.
		return SyntaxEditor.Document.CurrentSnapshot.GetText();
	}


	private void SyntaxEditor_OnDocumentContentChanged(object sender, TextContentChangedEventArgs e)
	{
		_viewModel.HandleScriptChanged();
	}
}
