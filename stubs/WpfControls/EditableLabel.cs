// Stand-in for WpfControls' EditableLabel (WpfControls.Misc): a label whose text can be edited in
// place. It shows the text; a double click opens a text box, Enter or leaving it keeps the edit,
// Escape drops it. The edit stays in the label (the bound source is read only).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfControls.Misc
{
    public class EditableLabel : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(EditableLabel), new PropertyMetadata(null, OnTextChanged));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
            nameof(TextAlignment), typeof(TextAlignment), typeof(EditableLabel), new PropertyMetadata(TextAlignment.Left, OnTextChanged));

        private readonly TextBlock _label = new TextBlock();
        private TextBox _editor;

        public EditableLabel()
        {
            Content = _label;
            Focusable = true;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var label = (EditableLabel)d;
            label._label.Text = label.Text;
            label._label.TextAlignment = label.TextAlignment;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (_editor != null) return;

            _editor = new TextBox { Text = _label.Text, TextAlignment = TextAlignment };
            _editor.KeyDown += (s, args) =>
            {
                if (args.Key == Key.Enter) EndEdit(true);
                else if (args.Key == Key.Escape) EndEdit(false);
            };
            _editor.LostKeyboardFocus += (s, args) => EndEdit(true);
            Content = _editor;
            _editor.Focus();
            _editor.SelectAll();
            e.Handled = true;
        }

        private void EndEdit(bool keep)
        {
            if (_editor == null) return;
            if (keep) _label.Text = _editor.Text;
            _editor = null;
            Content = _label;
        }
    }
}
