// Stand-in for Telerik UI for WPF document controls: RadSpreadsheet (draws the active worksheet's cells,
// selects and edits them), RadRichTextBox (a WPF RichTextBox over a RadDocument) with its ribbon
// (RadRibbonView/Tab/Group/ContextualGroup, RadRichTextBoxRibbonUI), RadPdfViewer (renders the pages of a
// PDF through PDFium/Docnet.Core) and the theme icon set switch.
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls.Spreadsheet;
using Telerik.Windows.Controls.Spreadsheet.Worksheets;
using Telerik.Windows.Documents.Model;

using Telerik.Windows.Documents.Spreadsheet.FormatProviders.Pdf;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Controls.Spreadsheet
{
    public enum MessageShowingType { Information, Warning, Error, ProtectionError, ValidationError }

    public class MessageShowingEventArgs : EventArgs
    {
        public MessageShowingEventArgs(MessageShowingType notificationType, string header, string content)
        {
            NotificationType = notificationType;
            Header = header;
            Content = content;
        }

        public MessageShowingType NotificationType { get; }
        public string Header { get; }
        public string Content { get; }
        public bool IsHandled { get; set; }
    }
}

namespace Telerik.Windows.Controls.Spreadsheet.Worksheets
{
    public class SelectionRange
    {
        internal SelectionRange(CellIndex active) => ActiveCellIndex = active;
        public CellIndex ActiveCellIndex { get; }
    }

    public class Selection
    {
        internal CellIndex Active { get; set; } = new(0, 0);
        public SelectionRange ActiveRange => new(Active);
    }

    public class RadWorksheetEditor
    {
        public Selection Selection { get; } = new();
    }

    /// <summary>Draws the visible cells of a worksheet: grid, fills, borders and texts in their fonts.</summary>
    public class NormalWorksheetEditorPresenter : FrameworkElement
    {
        internal const double RowHeight = 20, DefaultColumnWidth = 64, HeaderWidth = 40;
        internal Worksheet Sheet { get; set; }
        internal CellIndex Active { get; set; } = new(0, 0);
        internal SizeI? VisibleSize { get; set; }

        internal double ColumnWidth(int c) => Sheet != null && Sheet.ColumnWidths.TryGetValue(c, out var w) ? w : DefaultColumnWidth;
        internal double Left(int c) => HeaderWidth + Enumerable.Range(0, c).Sum(ColumnWidth);

        internal CellIndex? HitTest(Point p)
        {
            if (p.X < HeaderWidth || p.Y < RowHeight) return null;
            var row = (int)((p.Y - RowHeight) / RowHeight);
            var col = 0;
            for (var x = HeaderWidth; col < 1000; col++)
            {
                x += ColumnWidth(col);
                if (p.X < x) break;
            }
            return new CellIndex(row, col);
        }

        /// <summary>
        /// Every cell is drawn in Segoe UI at size 12, taking over only its bold, italic, text
        /// colour and solid fill, unlike Telerik, which uses each cell's own font family and size.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
            if (Sheet == null) return;
            var used = Sheet.UsedCells.ToList();
            var rows = VisibleSize?.Height ?? Math.Max((int)(ActualHeight / RowHeight), used.Select(u => u.Key.RowIndex + 2).DefaultIfEmpty(1).Max());
            var cols = VisibleSize?.Width ?? Math.Max(10, used.Select(u => u.Key.ColumnIndex + 2).DefaultIfEmpty(1).Max());
            var grid = new Pen(Brushes.LightGray, 1);
            var typeface = new Typeface("Segoe UI");
            var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            FormattedText Text(string s, bool bold = false, bool italic = false, Brush brush = null)
                => new(s ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(typeface.FontFamily, italic ? FontStyles.Italic : FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal), 12, brush ?? Brushes.Black, dpi);
            for (var c = 0; c < cols; c++)
            {
                var x = Left(c);
                dc.DrawRectangle(Brushes.WhiteSmoke, grid, new Rect(x, 0, ColumnWidth(c), RowHeight));
                var t = Text(Telerik.Windows.Documents.Spreadsheet.Utilities.NameConverter.ConvertColumnIndexToName(c));
                dc.DrawText(t, new Point(x + (ColumnWidth(c) - t.Width) / 2, 3));
            }
            for (var r = 0; r < rows; r++)
            {
                var y = RowHeight * (r + 1);
                dc.DrawRectangle(Brushes.WhiteSmoke, grid, new Rect(0, y, HeaderWidth, RowHeight));
                dc.DrawText(Text((r + 1).ToString(CultureInfo.CurrentCulture)), new Point(4, y + 3));
                for (var c = 0; c < cols; c++) dc.DrawRectangle(null, grid, new Rect(Left(c), y, ColumnWidth(c), RowHeight));
            }
            foreach (var (index, data) in used)
            {
                if (index.RowIndex >= rows || index.ColumnIndex >= cols) continue;
                var rect = new Rect(Left(index.ColumnIndex), RowHeight * (index.RowIndex + 1), ColumnWidth(index.ColumnIndex), RowHeight);
                if (data.Fill is PatternFill { PatternType: PatternType.Solid } fill) dc.DrawRectangle(new SolidColorBrush(fill.PatternColor.LocalValue), null, rect);
                if (data.Borders?.Left is { Style: not CellBorderStyle.None } border) dc.DrawRectangle(null, new Pen(new SolidColorBrush(border.Color.LocalValue), 1), rect);
                var text = Text(data.Value.RawValue, data.IsBold, data.IsItalic, data.ForeColor is { } fc ? new SolidColorBrush(fc.LocalValue) : null);
                text.MaxTextWidth = Math.Max(1, rect.Width - 4);
                text.MaxLineCount = 1;
                text.Trimming = TextTrimming.CharacterEllipsis;
                var numeric = data.Value.ValueType == CellValueType.Number;
                dc.DrawText(text, new Point(numeric ? rect.Right - 2 - text.Width : rect.X + 2, rect.Y + 3));
            }
            dc.DrawRectangle(null, new Pen(Brushes.ForestGreen, 2), new Rect(Left(Active.ColumnIndex), RowHeight * (Active.RowIndex + 1), ColumnWidth(Active.ColumnIndex), RowHeight));
        }
    }
}

namespace Telerik.Windows.Documents.Commands.Descriptors
{
    using System.Windows.Input;

    public class CommandDescriptors
    {
        public ICommand ZoomInCommand { get; init; }
        public ICommand ZoomOutCommand { get; init; }
        public ICommand PrintCommand { get; init; }
    }

}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Documents.Commands.Descriptors;

    public enum IconsSet { Light, Dark }

    /// <summary>The icon set the controls' own icons are taken from.</summary>
    public static class IconSources
    {
        public static IconsSet CurrentIconsSet { get; private set; }
        public static event EventHandler IconsSetChanged;

        public static void ChangeIconsSet(IconsSet set)
        {
            CurrentIconsSet = set;
            IconsSetChanged?.Invoke(null, EventArgs.Empty);
        }
    }

    /// <summary>Shows the active worksheet of Workbook; a click selects a cell, a double click or typing edits it.</summary>
    public class RadSpreadsheet : ContentControl
    {
        public static readonly DependencyProperty WorkbookProperty =
            DependencyProperty.Register(nameof(Workbook), typeof(Workbook), typeof(RadSpreadsheet), new PropertyMetadata(null, (d, e) => ((RadSpreadsheet)d).OnWorkbookChanged((Workbook)e.OldValue, (Workbook)e.NewValue)));

        readonly NormalWorksheetEditorPresenter _presenter = new();
        readonly Canvas _canvas = new();
        readonly TextBox _editor = new() { Visibility = Visibility.Collapsed, BorderThickness = new Thickness(2), BorderBrush = Brushes.ForestGreen };
        SizeI? _visibleSize;

        public RadSpreadsheet()
        {
            var grid = new Grid();
            grid.Children.Add(new ScrollViewer { Content = _presenter, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            grid.Children.Add(_canvas);
            _canvas.Children.Add(_editor);
            Content = grid;
            Focusable = true;
            _presenter.MinWidth = 2000;
            _presenter.MinHeight = 2000;
            _presenter.MouseLeftButtonDown += (_, e) =>
            {
                if (_presenter.HitTest(e.GetPosition(_presenter)) is not { } cell) return;
                CommitEdit();
                ActiveWorksheetEditor.Selection.Active = cell;
                _presenter.Active = cell;
                _presenter.InvalidateVisual();
                Focus();
                if (e.ClickCount == 2) BeginEdit();
            };
            _editor.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter) { CommitEdit(); Focus(); e.Handled = true; }
                else if (e.Key == Key.Escape) { _editor.Visibility = Visibility.Collapsed; Focus(); e.Handled = true; }
            };
            _editor.LostKeyboardFocus += (_, _) => CommitEdit();
            Workbook = new Workbook();
            Workbook.Worksheets.Add();
        }

        public Workbook Workbook
        {
            get => (Workbook)GetValue(WorkbookProperty);
            set => SetValue(WorkbookProperty, value);
        }

        public Worksheet ActiveWorksheet => Workbook?.ActiveWorksheet;
        public RadWorksheetEditor ActiveWorksheetEditor { get; } = new();

        /// <summary>How many columns (Width) and rows (Height) are shown.</summary>
        public SizeI VisibleSize
        {
            get => _visibleSize ?? new SizeI(0, 0);
            set
            {
                _visibleSize = value;
                _presenter.VisibleSize = value;
                _presenter.InvalidateVisual();
            }
        }

        public event EventHandler<MessageShowingEventArgs> MessageShowing;
        public event EventHandler WorkbookContentChanged;

        void OnWorkbookChanged(Workbook oldValue, Workbook newValue)
        {
            if (oldValue != null) oldValue.WorkbookContentChanged -= OnContentChanged;
            if (newValue != null) newValue.WorkbookContentChanged += OnContentChanged;
            _presenter.Sheet = newValue?.ActiveWorksheet;
            _presenter.InvalidateVisual();
        }

        void OnContentChanged(object sender, EventArgs e)
        {
            _presenter.Sheet = Workbook?.ActiveWorksheet;
            _presenter.InvalidateVisual();
            WorkbookContentChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (_editor.Visibility == Visibility.Visible || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0])) return;
            BeginEdit();
            _editor.Text = e.Text;
            _editor.CaretIndex = _editor.Text.Length;
            e.Handled = true;
        }

        void BeginEdit()
        {
            var sheet = ActiveWorksheet;
            if (sheet == null) return;
            var cell = ActiveWorksheetEditor.Selection.Active;
            // Every cell of a protected sheet is refused here and reported as a protection error,
            // whereas Telerik still lets cells whose format is unlocked be edited on a protected
            // sheet.
            if (sheet.IsProtected)
            {
                ShowMessage(MessageShowingType.ProtectionError, "The cell is protected.");
                return;
            }
            var origin = _presenter.TranslatePoint(new Point(_presenter.Left(cell.ColumnIndex), NormalWorksheetEditorPresenter.RowHeight * (cell.RowIndex + 1)), _canvas);
            Canvas.SetLeft(_editor, origin.X);
            Canvas.SetTop(_editor, origin.Y);
            _editor.Width = _presenter.ColumnWidth(cell.ColumnIndex);
            _editor.Height = NormalWorksheetEditorPresenter.RowHeight;
            _editor.Text = sheet.Cells[cell].GetValue().Value.RawValue;
            _editor.Visibility = Visibility.Visible;
            _editor.Focus();
        }

        void CommitEdit()
        {
            if (_editor.Visibility != Visibility.Visible) return;
            _editor.Visibility = Visibility.Collapsed;
            ActiveWorksheet?.Cells[ActiveWorksheetEditor.Selection.Active].SetValue(_editor.Text);
        }

        void ShowMessage(MessageShowingType type, string content)
        {
            var e = new MessageShowingEventArgs(type, null, content);
            MessageShowing?.Invoke(this, e);
            if (!e.IsHandled) MessageBox.Show(content);
        }

        /// <summary>Prints what the settings ask for (the sheet as shown).</summary>
        public void Print(PrintWhatSettings settings, string description = null)
        {
            // The settings argument is ignored: the drawn cell area is printed as one visual,
            // while Telerik prints what the settings choose (the active sheet, the whole workbook
            // or the selection).
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true) dialog.PrintVisual(_presenter, description ?? "Spreadsheet");
        }
    }

    public enum PrintMode { Native, HtmlPreview }

    /// <summary>The commands the ribbon takes as its data context (its buttons run the text box's editing commands).</summary>
    public class RichTextBoxCommands
    {
    }

    /// <summary>A rich text editor showing a RadDocument.</summary>
    public class RadRichTextBox : RichTextBox
    {
        RadDocument _document = new();

        /// <summary>
        /// Here the editor is a WPF RichTextBox showing the document's FlowDocument, unlike
        /// Telerik's RadRichTextBox, which is its own control laying out a RadDocument rather than
        /// a RichTextBox.
        /// </summary>
        public RadRichTextBox() => base.Document = _document.FlowDocument;

        public new RadDocument Document
        {
            get => _document;
            set
            {
                _document = value ?? new RadDocument();
                base.Document = _document.FlowDocument;
            }
        }

        public RichTextBoxCommands Commands { get; } = new();

        public void Print(string documentName, PrintMode printMode)
        {
            // The printMode argument is ignored: every mode shows the WPF print dialog and prints
            // the FlowDocument's pages, whereas in Telerik HtmlPreview prints through an HTML
            // preview instead of a native print.
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true) return;
            var paginator = ((IDocumentPaginatorSource)_document.FlowDocument).DocumentPaginator;
            dialog.PrintDocument(paginator, documentName);
        }
    }

    public class RadRibbonContextualGroup : Control
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(RadRibbonContextualGroup), new PropertyMetadata(false));

        public object Header { get; set; }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }
    }

    /// <summary>A group of ribbon controls laid side by side under a header.</summary>
    [ContentProperty(nameof(Items))]
    public class RadRibbonGroup : HeaderedItemsControl
    {
        public RadRibbonGroup()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            Margin = new Thickness(4, 0, 4, 0);
        }
    }

    /// <summary>A ribbon tab showing its groups side by side; a tab of a contextual group shows only while that group is active.</summary>
    [ContentProperty(nameof(Items))]
    public class RadRibbonTab : TabItem
    {
        readonly ItemsControl _groups = new() { ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel), "panel") { }) };

        public RadRibbonTab()
        {
            var factory = new FrameworkElementFactory(typeof(StackPanel));
            factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            _groups.ItemsPanel = new ItemsPanelTemplate(factory);
            Content = _groups;
            Loaded += (_, _) => BindContextualGroup();
        }

        public ItemCollection Items => _groups.Items;
        public string ContextualGroupName { get; set; }

        void BindContextualGroup()
        {
            if (string.IsNullOrEmpty(ContextualGroupName) || ItemsControl.ItemsControlFromItemContainer(this) is not RadRibbonView ribbon) return;
            var group = ribbon.ContextualGroups.FirstOrDefault(g => g.Name == ContextualGroupName);
            if (group == null) return;
            SetBinding(VisibilityProperty, new System.Windows.Data.Binding(nameof(RadRibbonContextualGroup.IsActive)) { Source = group, Converter = new BooleanToVisibilityConverter() });
        }
    }

    public class RadRibbonView : TabControl
    {
        public ObservableCollection<RadRibbonContextualGroup> ContextualGroups { get; } = new();

        protected override DependencyObject GetContainerForItemOverride() => new RadRibbonTab();
        protected override bool IsItemItsOwnContainerOverride(object item) => item is TabItem;
    }

    /// <summary>Shows the pages of a PDF (DocumentSource: a stream, a byte array or a file path) as images, one under another.</summary>
    public class RadPdfViewer : ContentControl
    {
        public static readonly DependencyProperty DocumentSourceProperty =
            DependencyProperty.Register(nameof(DocumentSource), typeof(object), typeof(RadPdfViewer), new PropertyMetadata(null, (d, _) => ((RadPdfViewer)d).Load()));

        readonly StackPanel _pages = new();
        readonly ScrollViewer _scroll = new() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        double _scale = 1;

        public RadPdfViewer()
        {
            _scroll.Content = _pages;
            Content = _scroll;
            // Only zoom in, zoom out and print exist here, and each is always executable;
            // Telerik's descriptors carry many more commands, such as opening, finding and page
            // navigation.
            CommandDescriptors = new CommandDescriptors
            {
                ZoomInCommand = new Relay(() => Zoom(1.25)),
                ZoomOutCommand = new Relay(() => Zoom(0.8)),
                PrintCommand = new Relay(Print),
            };
        }

        public object DocumentSource
        {
            get => GetValue(DocumentSourceProperty);
            set => SetValue(DocumentSourceProperty, value);
        }

        public CommandDescriptors CommandDescriptors { get; }

        void Zoom(double factor)
        {
            _scale = Math.Max(0.1, Math.Min(8, _scale * factor));
            _pages.LayoutTransform = new ScaleTransform(_scale, _scale);
        }

        void Print()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true) dialog.PrintVisual(_pages, "PDF");
        }

        void Load()
        {
            _pages.Children.Clear();
            byte[] bytes = DocumentSource switch
            {
                byte[] b => b,
                MemoryStream ms => ms.ToArray(),
                Stream s => ReadAll(s),
                string path when File.Exists(path) => File.ReadAllBytes(path),
                Uri { IsFile: true } uri => File.ReadAllBytes(uri.LocalPath),
                _ => null,
            };
            if (bytes == null || bytes.Length == 0) return;
            // Pages are rasterized through PDFium (Docnet.Core) at a 1.5 scale into bitmaps, so
            // the viewer offers no text selection or search and zooming only scales these images,
            // unlike Telerik's RadPdfViewer, which renders with its own PDF engine.
            using var reader = Docnet.Core.DocLib.Instance.GetDocReader(bytes, new Docnet.Core.Models.PageDimensions(1.5));
            for (var i = 0; i < reader.GetPageCount(); i++)
            {
                using var page = reader.GetPageReader(i);
                var width = page.GetPageWidth();
                var height = page.GetPageHeight();
                var image = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, page.GetImage(), width * 4);
                _pages.Children.Add(new Border { Background = Brushes.White, Margin = new Thickness(8), Child = new Image { Source = image, Width = width, Height = height } });
            }
        }

        static byte[] ReadAll(Stream s)
        {
            if (s.CanSeek) s.Position = 0;
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        sealed class Relay : ICommand
        {
            readonly Action _run;
            public Relay(Action run) => _run = run;
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => _run();
        }
    }
}

namespace Telerik.Windows.Controls.RichTextBoxUI
{
    using System.Windows.Input;

    /// <summary>The ribbon of a RadRichTextBox: a Home tab with the text commands, then the tabs given in XAML.</summary>
    public class RadRichTextBoxRibbonUI : RadRibbonView
    {
        public RadRichTextBoxRibbonUI()
        {
            var home = new RadRibbonTab { Header = "Home" };
            var group = new RadRibbonGroup { Header = "Font" };
            foreach (var (text, command) in new (string, ICommand)[] { ("B", EditingCommands.ToggleBold), ("I", EditingCommands.ToggleItalic), ("U", EditingCommands.ToggleUnderline), ("↶", ApplicationCommands.Undo), ("↷", ApplicationCommands.Redo) })
                group.Items.Add(new Button { Content = text, Command = command, MinWidth = 24, Margin = new Thickness(1) });
            home.Items.Add(group);
            Items.Add(home);
        }
    }

}
