// Stand-in for Telerik UI for WPF, RadSyntaxEditor (Telerik.Windows.Controls.SyntaxEditor.*,
// Telerik.Windows.SyntaxEditor.Core.*): a text editor (a WPF RichTextBox) over a TextDocument whose
// text is coloured by the registered taggers' classification tags through TextFormatDefinitions,
// with a completion list popup and DocumentContentChanged after each edit.
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.SyntaxEditor.Palettes;
using Telerik.Windows.Controls.SyntaxEditor.UI;
using Telerik.Windows.Controls.SyntaxEditor.UI.IntelliPrompt.Completion;
using Telerik.Windows.SyntaxEditor.Core.Tagging;
using Telerik.Windows.SyntaxEditor.Core.Text;
using Span = Telerik.Windows.SyntaxEditor.Core.Text.Span;

namespace Telerik.Windows.SyntaxEditor.Core.Text
{
    public readonly struct Span
    {
        public Span(int start, int length)
        {
            Start = start;
            Length = length;
        }

        public int Start { get; }
        public int Length { get; }
        public int End => Start + Length;
    }

    /// <summary>The document's text at one moment.</summary>
    public class TextSnapshot
    {
        readonly string _text;
        internal TextSnapshot(string text) => _text = text ?? "";
        public int Length => _text.Length;
        public string GetText() => _text;
        public string GetText(Span span) => _text.Substring(Math.Max(0, span.Start), Math.Max(0, Math.Min(span.Length, _text.Length - span.Start)));
        public Span Span => new(0, _text.Length);
    }

    public readonly struct TextSnapshotSpan
    {
        public TextSnapshotSpan(TextSnapshot snapshot, Span span)
        {
            Snapshot = snapshot;
            Span = span;
        }

        public TextSnapshot Snapshot { get; }
        public Span Span { get; }
        public int Start => Span.Start;
        public int Length => Span.Length;
        public int End => Span.End;
        public string GetText() => Snapshot.GetText(Span);
    }

    public class NormalizedSnapshotSpanCollection : ReadOnlyCollection<TextSnapshotSpan>
    {
        public NormalizedSnapshotSpanCollection(IList<TextSnapshotSpan> spans) : base(spans) { }
        public NormalizedSnapshotSpanCollection(TextSnapshotSpan span) : base(new[] { span }) { }
    }

    public class TextContentChangedEventArgs : EventArgs
    {
        public TextContentChangedEventArgs(TextSnapshot before, TextSnapshot after)
        {
            BeforeChangeSnapshot = before;
            AfterChangeSnapshot = after;
        }

        public TextSnapshot BeforeChangeSnapshot { get; }
        public TextSnapshot AfterChangeSnapshot { get; }
    }

    public class TextDocument
    {
        public TextDocument() : this("") { }
        public TextDocument(string text) => CurrentSnapshot = new TextSnapshot(text);

        public TextSnapshot CurrentSnapshot { get; private set; }

        public event EventHandler<TextContentChangedEventArgs> TextContentChanged;

        internal void SetText(string text)
        {
            var before = CurrentSnapshot;
            if (before.GetText() == text) return;
            CurrentSnapshot = new TextSnapshot(text);
            TextContentChanged?.Invoke(this, new TextContentChangedEventArgs(before, CurrentSnapshot));
        }
    }
}

namespace Telerik.Windows.SyntaxEditor.Core.Tagging
{
    public interface ITag { }

    public class ClassificationType
    {
        public ClassificationType(string name) => Name = name;
        public string Name { get; }
        public override string ToString() => Name;
    }

    /// <summary>
    /// This stub defines only these four classification types, while Telerik's ClassificationTypes
    /// also has others, such as ones for identifiers and operators.
    /// </summary>
    public static class ClassificationTypes
    {
        public static readonly ClassificationType Keyword = new("Keyword");
        public static readonly ClassificationType PreprocessorKeyword = new("PreprocessorKeyword");
        public static readonly ClassificationType Comment = new("Comment");
        public static readonly ClassificationType StringLiteral = new("StringLiteral");
    }

    public class ClassificationTag : ITag
    {
        public ClassificationTag(ClassificationType classificationType) => ClassificationType = classificationType;
        public ClassificationType ClassificationType { get; }
    }

    public class FoldingTag : ITag { }

    public class TagSpan<T> where T : ITag
    {
        public TagSpan(TextSnapshotSpan span, T tag)
        {
            SnapshotSpan = span;
            Tag = tag;
        }

        public TextSnapshotSpan SnapshotSpan { get; }
        public T Tag { get; }
    }

    public interface ITagger<T> where T : ITag
    {
        IEnumerable<TagSpan<T>> GetTags(NormalizedSnapshotSpanCollection spans);
    }

    public abstract class TaggerBase<T> : ITagger<T> where T : ITag
    {
        protected TaggerBase(Telerik.Windows.Controls.RadSyntaxEditor editor) => Editor = editor;
        protected Telerik.Windows.Controls.RadSyntaxEditor Editor { get; }
        protected TextDocument Document => Editor?.Document;
        public abstract IEnumerable<TagSpan<T>> GetTags(NormalizedSnapshotSpanCollection spans);
    }
}

namespace Telerik.Windows.Controls.SyntaxEditor.Taggers
{
    /// <summary>Classifies whole words found in GetWordsToClassificationTypes.</summary>
    public abstract class WordTaggerBase : TaggerBase<ClassificationTag>
    {
        static readonly Regex Word = new(@"[\p{L}\p{N}_$]+", RegexOptions.Compiled);

        protected WordTaggerBase(RadSyntaxEditor editor) : base(editor) { }

        protected abstract Dictionary<string, ClassificationType> GetWordsToClassificationTypes();

        public override IEnumerable<TagSpan<ClassificationTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            var words = GetWordsToClassificationTypes();
            foreach (var span in spans)
                foreach (Match m in Word.Matches(span.GetText()))
                    if (words.TryGetValue(m.Value, out var type))
                        yield return new TagSpan<ClassificationTag>(new TextSnapshotSpan(span.Snapshot, new Span(span.Start + m.Index, m.Length)), new ClassificationTag(type));
        }
    }

    /// <summary>JavaScript keywords, comments and string literals.</summary>
    public class JavaScriptTagger : WordTaggerBase
    {
        static readonly Dictionary<string, ClassificationType> Keywords = "break case catch class const continue debugger default delete do else export extends false finally for function if import in instanceof let new null return super switch this throw true try typeof undefined var void while with yield"
            .Split(' ').ToDictionary(k => k, _ => ClassificationTypes.Keyword);

        static readonly Regex CommentsAndStrings = new(@"(?<c>//[^\n]*|/\*.*?\*/)|(?<s>""(?:\\.|[^""\\\n])*""|'(?:\\.|[^'\\\n])*'|`(?:\\.|[^`\\])*`)", RegexOptions.Compiled | RegexOptions.Singleline);

        public JavaScriptTagger(RadSyntaxEditor editor) : base(editor) { }

        protected override Dictionary<string, ClassificationType> GetWordsToClassificationTypes() => Keywords;

        public override IEnumerable<TagSpan<ClassificationTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            foreach (var t in base.GetTags(spans)) yield return t;
            foreach (var span in spans)
                foreach (Match m in CommentsAndStrings.Matches(span.GetText()))
                    yield return new TagSpan<ClassificationTag>(new TextSnapshotSpan(span.Snapshot, new Span(span.Start + m.Index, m.Length)),
                        new ClassificationTag(m.Groups["c"].Success ? ClassificationTypes.Comment : ClassificationTypes.StringLiteral));
        }
    }

    /// <summary>Marks the regions between matching braces, which can be folded.</summary>
    public class BracketFoldingTagger : TaggerBase<FoldingTag>
    {
        public BracketFoldingTagger(RadSyntaxEditor editor) : base(editor) { }

        public override IEnumerable<TagSpan<FoldingTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            foreach (var span in spans)
            {
                var text = span.GetText();
                var open = new Stack<int>();
                for (var i = 0; i < text.Length; i++)
                {
                    if (text[i] == '{') open.Push(i);
                    else if (text[i] == '}' && open.Count > 0)
                    {
                        var start = open.Pop();
                        yield return new TagSpan<FoldingTag>(new TextSnapshotSpan(span.Snapshot, new Span(span.Start + start, i - start + 1)), new FoldingTag());
                    }
                }
            }
        }
    }
}

namespace Telerik.Windows.Controls.SyntaxEditor.Palettes
{
    public class SyntaxEditorPalette
    {
        public Color KeywordColor { get; set; } = Colors.Blue;
        public Color PreprocessorKeywordColor { get; set; } = Colors.Blue;
        public Color CommentColor { get; set; } = Colors.Green;
        public Color StringColor { get; set; } = Colors.Brown;
    }
}

namespace Telerik.Windows.Controls.SyntaxEditor.UI
{
    public class TextFormatDefinition
    {
        public TextFormatDefinition(Brush foreground) : this(foreground, null) { }

        public TextFormatDefinition(Brush foreground, Brush background)
        {
            Foreground = foreground;
            Background = background;
        }

        public Brush Foreground { get; }
        public Brush Background { get; }
    }

    /// <summary>Formats by classification; the one added first wins.</summary>
    public class TextFormatDefinitionCollection
    {
        readonly List<(ClassificationType type, TextFormatDefinition format)> _items = new();

        public void AddFirst(ClassificationType classificationType, TextFormatDefinition definition) => _items.Insert(0, (classificationType, definition));
        public TextFormatDefinition GetTextFormatDefinition(ClassificationType type) => _items.FirstOrDefault(i => ReferenceEquals(i.type, type) || i.type.Name == type.Name).format;
    }

    public class CaretPosition
    {
        internal CaretPosition(int index) => Index = index;
        public int Index { get; }
    }

    public class EditorMargins
    {
        /// <summary>
        /// In this stub nothing reads this collection, so elements added here are kept but never
        /// shown. Telerik's editor places them in a margin to the left of the text.
        /// </summary>
        public ObservableCollection<UIElement> ScrollableLeft { get; } = new();
    }
}

namespace Telerik.Windows.Controls.SyntaxEditor.UI.IntelliPrompt.Completion
{
    public class CompletionInfo
    {
        public CompletionInfo(string text) : this(text, null) { }

        public CompletionInfo(string text, string description)
        {
            Text = text;
            Description = description;
        }

        public string Text { get; }
        public string Description { get; }
        public override string ToString() => string.IsNullOrEmpty(Description) ? Text : $"{Text} — {Description}";
    }

    public class CompletionInfoCollection : ObservableCollection<CompletionInfo> { }

    public class CompletionListPresenter
    {
        public CompletionInfoCollection CompletionListItems { get; set; } = new();
    }

    /// <summary>A popup list at the caret; choosing an item inserts its text.</summary>
    public class CompletionListWindow
    {
        readonly RadSyntaxEditor _editor;
        readonly Popup _popup = new() { StaysOpen = false, Placement = PlacementMode.RelativePoint };
        readonly ListBox _list = new() { MaxHeight = 200, MinWidth = 150 };

        internal CompletionListWindow(RadSyntaxEditor editor)
        {
            _editor = editor;
            _popup.Child = _list;
            _popup.PlacementTarget = editor;
            _list.MouseDoubleClick += (_, _) => Commit();
            _list.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter) Commit();
                else if (e.Key == Key.Escape) Close();
            };
        }

        public CompletionListPresenter Presenter { get; } = new();
        public bool IsOpen => _popup.IsOpen;

        public void Show()
        {
            _list.ItemsSource = Presenter.CompletionListItems;
            var rect = _editor.CaretRect;
            _popup.HorizontalOffset = rect.Left;
            _popup.VerticalOffset = rect.Bottom;
            _popup.IsOpen = true;
            _list.SelectedIndex = 0;
            _list.Focus();
        }

        public void Close() => _popup.IsOpen = false;

        void Commit()
        {
            if (_list.SelectedItem is CompletionInfo info) _editor.InsertAtCaret(info.Text);
            Close();
            _editor.Focus();
        }
    }

    public class IntelliPromptsManager
    {
        internal IntelliPromptsManager(RadSyntaxEditor editor) => CompletionListWindow = new CompletionListWindow(editor);
        public CompletionListWindow CompletionListWindow { get; }
    }
}

namespace Telerik.Windows.Controls
{
    public class TaggersRegistry
    {
        readonly RadSyntaxEditor _editor;
        readonly List<object> _taggers = new();

        internal TaggersRegistry(RadSyntaxEditor editor) => _editor = editor;

        /// <summary>
        /// Only ClassificationTag taggers are used, and only to colour text. Other taggers, such as
        /// a BracketFoldingTagger, are stored, but this stub folds and draws nothing for them,
        /// whereas Telerik's editor shows foldable regions from folding tags.
        /// </summary>
        internal IEnumerable<ITagger<ClassificationTag>> Classifiers => _taggers.OfType<ITagger<ClassificationTag>>();

        public void RegisterTagger<T>(ITagger<T> tagger) where T : ITag
        {
            _taggers.Add(tagger);
            _editor.RefreshHighlighting();
        }

        public void UnregisterTagger<T>(ITagger<T> tagger) where T : ITag
        {
            _taggers.Remove(tagger);
            _editor.RefreshHighlighting();
        }
    }

    /// <summary>A code editor: the text of Document, coloured by the classification tags of the registered taggers.</summary>
    public class RadSyntaxEditor : RichTextBox
    {
        TextDocument _document = new();
        bool _updating;

        public RadSyntaxEditor()
        {
            TaggersRegistry = new TaggersRegistry(this);
            IntelliPrompts = new IntelliPromptsManager(this);
            AcceptsTab = true;
            FontFamily = new FontFamily("Consolas");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            base.Document = new FlowDocument { PageWidth = 4000 };
            TextChanged += (_, _) => OnEdited();
        }

        public new TextDocument Document
        {
            get => _document;
            set
            {
                if (_document != null) _document.TextContentChanged -= OnDocumentChanged;
                _document = value ?? new TextDocument();
                _document.TextContentChanged += OnDocumentChanged;
                RefreshHighlighting();
            }
        }

        public TaggersRegistry TaggersRegistry { get; }
        public TextFormatDefinitionCollection TextFormatDefinitions { get; } = new();
        public IntelliPromptsManager IntelliPrompts { get; }
        public EditorMargins Margins { get; } = new();

        public SyntaxEditorPalette Palette
        {
            get => _palette;
            set
            {
                _palette = value;
                RefreshHighlighting();
            }
        }

        SyntaxEditorPalette _palette = new();

        /// <summary>
        /// Each read returns a new object holding the caret's text offset at that moment, with
        /// "\r\n" counted as one character. It neither follows nor moves the caret, whereas
        /// Telerik's CaretPosition is the editor's live caret and has methods to move it.
        /// </summary>
        public CaretPosition CaretPosition => new(OffsetOf(CaretPosition0));

        TextPointer CaretPosition0 => base.CaretPosition;

        internal Rect CaretRect => base.CaretPosition.GetCharacterRect(LogicalDirection.Forward);

        public event EventHandler<TextContentChangedEventArgs> DocumentContentChanged;

        void OnDocumentChanged(object sender, TextContentChangedEventArgs e) => DocumentContentChanged?.Invoke(this, e);

        int OffsetOf(TextPointer pointer) => new TextRange(base.Document.ContentStart, pointer).Text.Replace("\r\n", "\n").Length;

        string CurrentText()
        {
            var text = new TextRange(base.Document.ContentStart, base.Document.ContentEnd).Text.Replace("\r\n", "\n");
            return text.EndsWith("\n") ? text[..^1] : text;
        }

        void OnEdited()
        {
            if (_updating) return;
            var caret = OffsetOf(base.CaretPosition);
            _document.SetText(CurrentText());
            Render(caret);
        }

        internal void InsertAtCaret(string text)
        {
            base.CaretPosition.InsertTextInRun(text);
        }

        /// <summary>Colours the text again from the taggers' current tags.</summary>
        public void RefreshHighlighting() => Render(IsLoaded ? OffsetOf(base.CaretPosition) : 0);

        Brush BrushFor(ClassificationType type)
        {
            var definition = TextFormatDefinitions.GetTextFormatDefinition(type);
            if (definition != null) return definition.Foreground;
            if (type == ClassificationTypes.Keyword) return new SolidColorBrush(Palette.KeywordColor);
            if (type == ClassificationTypes.PreprocessorKeyword) return new SolidColorBrush(Palette.PreprocessorKeywordColor);
            if (type == ClassificationTypes.Comment) return new SolidColorBrush(Palette.CommentColor);
            if (type == ClassificationTypes.StringLiteral) return new SolidColorBrush(Palette.StringColor);
            return null;
        }

        Brush BackgroundFor(ClassificationType type) => TextFormatDefinitions.GetTextFormatDefinition(type)?.Background;

        void Render(int caretOffset)
        {
            if (_updating) return;
            _updating = true;
            try
            {
                var snapshot = _document.CurrentSnapshot;
                var text = snapshot.GetText();
                var fore = new Brush[text.Length];
                var back = new Brush[text.Length];
                var spans = new NormalizedSnapshotSpanCollection(new TextSnapshotSpan(snapshot, snapshot.Span));
                foreach (var tagger in TaggersRegistry.Classifiers)
                    foreach (var tag in tagger.GetTags(spans))
                    {
                        var f = BrushFor(tag.Tag.ClassificationType);
                        var b = BackgroundFor(tag.Tag.ClassificationType);
                        for (var i = Math.Max(0, tag.SnapshotSpan.Start); i < Math.Min(text.Length, tag.SnapshotSpan.End); i++)
                        {
                            fore[i] ??= f;
                            back[i] ??= b;
                        }
                    }
                var document = new FlowDocument { PageWidth = 4000, FontFamily = FontFamily };
                foreach (var line in SplitLines(text))
                {
                    var paragraph = new Paragraph { Margin = new Thickness(0) };
                    var start = line.start;
                    for (var i = line.start; i <= line.end; i++)
                    {
                        if (i < line.end && fore[i] == fore[start] && back[i] == back[start]) continue;
                        if (i > start)
                        {
                            var run = new Run(text.Substring(start, i - start));
                            if (fore[start] != null) run.Foreground = fore[start];
                            if (back[start] != null) run.Background = back[start];
                            paragraph.Inlines.Add(run);
                        }
                        start = i;
                    }
                    document.Blocks.Add(paragraph);
                }
                base.Document = document;
                var before = text[..Math.Min(caretOffset, text.Length)];
                var lineIndex = before.Count(c => c == '\n');
                var column = before.Length - (before.LastIndexOf('\n') + 1);
                TextPointer pointer = document.ContentEnd;
                if (document.Blocks.ElementAtOrDefault(lineIndex) is Paragraph target)
                {
                    pointer = target.ContentStart;
                    foreach (var run in target.Inlines.OfType<Run>())
                    {
                        if (column <= run.Text.Length)
                        {
                            pointer = run.ContentStart.GetPositionAtOffset(column) ?? run.ContentEnd;
                            break;
                        }
                        column -= run.Text.Length;
                        pointer = run.ContentEnd;
                    }
                }
                if (pointer != null) base.CaretPosition = pointer;
            }
            finally
            {
                _updating = false;
            }
        }

        static IEnumerable<(int start, int end)> SplitLines(string text)
        {
            var start = 0;
            for (var i = 0; i <= text.Length; i++)
                if (i == text.Length || text[i] == '\n')
                {
                    yield return (start, i);
                    start = i + 1;
                }
        }
    }
}
