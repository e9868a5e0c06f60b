/*
 * Code-behind that connects a RadSyntaxEditor to its view model. OnModelLoaded must run before any
 * text change, because the change handler dereferences the view model without a check.
 * SetKnownParameters swaps in a new tagger and rebuilds the completion list from one parameter
 * list. SetTheme colors the tagger's classification types. Typing "{" opens the completion window,
 * and "}" or a space closes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using AppBaseNs.DataPresentation;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.SyntaxEditor.UI;
using Telerik.Windows.Controls.SyntaxEditor.UI.IntelliPrompt.Completion;
using Telerik.Windows.SyntaxEditor.Core.Tagging;
using Telerik.Windows.SyntaxEditor.Core.Text;

namespace Belbeno.Oik.Modules.Documents.Documents.OperjEditor;

public partial class OperjEditorView : UserControl, IOperjEditorView
{
    /// <summary>
    /// The same collection is reused: each SetKnownParameters call clears it, refills it and hands
    /// it to the completion presenter.
    /// </summary>
    private readonly CompletionInfoCollection _autoCompletionCollection = new();
    private IOperjEditor? _viewModel;
    private ITagger<ClassificationTag>? _tagger;

    public OperjEditorView()
    {
        InitializeComponent();
        HideSyntaxEditorLineNumberPanel();
    }

    public void OnModelLoaded(IOperjEditor viewModel)
    {
        _viewModel = viewModel;
    }

    private void HideSyntaxEditorLineNumberPanel()
    {
        SyntaxEditor.Margins.ScrollableLeft.Clear();
    }

    public void SetTheme(SettingsTheme themeId)
    {
        // Dark themes get light foregrounds and a translucent light block background, while light
        // themes get darker tones and a translucent dark background; both backgrounds use alpha
        // 0x60.
        var isDark = themeId.IsDarkSubset();
        var validColor = isDark ? Color.FromRgb(0xB8, 0xD8, 0xFF) : Color.FromRgb(0x54, 0x6C, 0xB9);
        var invalidColor = isDark ? Color.FromRgb(0xFF, 0xB8, 0xB8) : Color.FromRgb(0xBA, 0x54, 0x54);
        var optionalColor = isDark ? Color.FromRgb(0x94, 0x99, 0x9E) : Color.FromRgb(0x70, 0x75, 0x7A);
        var optionalBlockBackground = isDark ? Color.FromArgb(0x60, 0xF5, 0xF6, 0xF5) : Color.FromArgb(0x60, 0x1D, 0x1D, 0x1F);

        SyntaxEditor.TextFormatDefinitions.AddFirst(
            OperjEditorTagger.ParameterInvalid,
            new TextFormatDefinition(new SolidColorBrush(invalidColor)));

        SyntaxEditor.TextFormatDefinitions.AddFirst(
            OperjEditorTagger.ParameterValid,
            new TextFormatDefinition(new SolidColorBrush(validColor)));

        SyntaxEditor.TextFormatDefinitions.AddFirst(
            OperjEditorTagger.ParameterOptional,
            new TextFormatDefinition(new SolidColorBrush(optionalColor)));

        // The optional block format sets only a background brush and leaves the foreground null.
        SyntaxEditor.TextFormatDefinitions.AddFirst(
            OperjEditorTagger.OptionalBlock,
            new TextFormatDefinition(null, new SolidColorBrush(optionalBlockBackground)));
    }

    public void SetKnownParameters(List<Models.OperjParameter> knownParameters)
    {
        RegisterKnownParametersTagger(knownParameters);
        RegisterKnownParametersAutoCompletion(knownParameters);
    }

    private void RegisterKnownParametersTagger(List<Models.OperjParameter> knownParameters)
    {
        // Unregistering the previous tagger first means at most one tagger created by this view
        // stays registered.
        if (_tagger != null)
        {
            SyntaxEditor.TaggersRegistry.UnregisterTagger(_tagger);
        }

        _tagger = new OperjEditorTagger(SyntaxEditor, knownParameters);
        SyntaxEditor.TaggersRegistry.RegisterTagger(_tagger);
    }

    private void RegisterKnownParametersAutoCompletion(List<Models.OperjParameter> knownParameters)
    {
        _autoCompletionCollection.Clear();
        foreach (var p in knownParameters)
        {
            // The code is the inserted text, shown with its description and the data type's
            // description, so a description "Amount" with a type described as "Number" shows
            // "Amount (Number)".
            _autoCompletionCollection.Add(new CompletionInfo(p.Code, $"{p.Description} ({p.DataType.GetDescription()})"));
        }

        SyntaxEditor.IntelliPrompts.CompletionListWindow.Presenter.CompletionListItems = _autoCompletionCollection;
    }

    public void SetTemplateText(string text)
    {
        SyntaxEditor.Document = new TextDocument(text);
    }

    public string GetTemplateText()
    {
        return SyntaxEditor.Document.CurrentSnapshot.GetText();
    }

    private void SyntaxEditor_OnDocumentContentChanged(object? sender, TextContentChangedEventArgs e)
    {
        // The view model is notified of every change, deletions included, before the completion
        // logic runs.
        _viewModel!.HandleTemplateTextChanged();

        // The result is positive only when the text grew: typing "{" gives 1, while a deletion
        // gives a negative value and an equal-length replacement gives 0, and both return early.
        var insertedTextLength = e.AfterChangeSnapshot.Length - e.BeforeChangeSnapshot.Length;
        if (insertedTextLength <= 0)
            return;

        var caret = SyntaxEditor.CaretPosition;
        if (caret.Index <= 0)
            return;

        // The character just before the caret is read as the last one typed, so a paste that ends
        // in "{" also opens the list.
        var insertedText = e.AfterChangeSnapshot.GetText(new Span(caret.Index - 1, 1));
        switch (insertedText)
        {
            case "{":
                Execute.OnUIThread(() => SyntaxEditor.IntelliPrompts.CompletionListWindow.Show());
                break;
            case "}" or " ":
                Execute.OnUIThread(() => SyntaxEditor.IntelliPrompts.CompletionListWindow.Close());
                break;
        }
    }
}
