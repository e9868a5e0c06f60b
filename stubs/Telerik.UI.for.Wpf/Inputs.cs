// Stand-in for Telerik UI for WPF: input controls (RadWatermarkTextBox, RadPasswordBox, RadNumericUpDown,
// RadDateTimePicker, RadColorPicker), RadBusyIndicator and RadDataPager.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>A text box that shows WatermarkContent while it is empty.</summary>
    public class RadWatermarkTextBox : TextBox
    {
        /// <summary>The text as typed so far (Text may lag behind while a binding updates on focus loss).</summary>
        public string CurrentText => Text;

        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register(nameof(WatermarkContent), typeof(object), typeof(RadWatermarkTextBox), new PropertyMetadata(null, (d, _) => ((RadWatermarkTextBox)d).InvalidateVisual()));

        public object WatermarkContent
        {
            get => GetValue(WatermarkContentProperty);
            set => SetValue(WatermarkContentProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (!string.IsNullOrEmpty(Text) || WatermarkContent == null) return;
            var text = new FormattedText(WatermarkContent.ToString(), CultureInfo.CurrentUICulture, FlowDirection, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(text, new Point(Padding.Left + BorderThickness.Left + 2, Padding.Top + BorderThickness.Top + 1));
        }
    }

    /// <summary>A password box whose Password can be bound and read as a SecureString.</summary>
    public class RadPasswordBox : ContentControl
    {
        readonly PasswordBox _box = new();

        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(nameof(Password), typeof(string), typeof(RadPasswordBox), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) =>
            {
                var box = ((RadPasswordBox)d)._box;
                if (box.Password != (string)e.NewValue) box.Password = (string)e.NewValue ?? "";
            }));

        public RadPasswordBox()
        {
            Content = _box;
            _box.PasswordChanged += (_, _) => Password = _box.Password;
        }

        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        public void Clear() => _box.Clear();

        /// <summary>
        /// Stored only and never drawn, unlike Telerik's RadPasswordBox, which derives from
        /// RadWatermarkTextBox and shows this watermark while the box is empty.
        /// </summary>
        public object WatermarkContent { get; set; }

        public new bool Focus() => _box.Focus();
    }

    /// <summary>A number box with up/down buttons; Value stays within Minimum..Maximum.</summary>
    public class RadNumericUpDown : ContentControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double?), typeof(RadNumericUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadNumericUpDown)d).OnValueChanged((double?)e.OldValue, (double?)e.NewValue), (d, v) => ((RadNumericUpDown)d).Coerce((double?)v)));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(RadNumericUpDown), new PropertyMetadata(0.0, (d, _) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(RadNumericUpDown), new PropertyMetadata(100.0, (d, _) => d.CoerceValue(ValueProperty)));

        readonly TextBox _text = new() { VerticalContentAlignment = VerticalAlignment.Center };

        public RadNumericUpDown()
        {
            var up = new RepeatButton { Content = "▴", Padding = new Thickness(2, 0, 2, 0), FontSize = 8 };
            var down = new RepeatButton { Content = "▾", Padding = new Thickness(2, 0, 2, 0), FontSize = 8 };
            up.Click += (_, _) => Value = (Value ?? 0) + 1;
            down.Click += (_, _) => Value = (Value ?? 0) - 1;
            var buttons = new UniformGrid { Rows = 2 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(_text);
            Content = panel;
            _text.LostKeyboardFocus += (_, _) => Commit();
            _text.KeyDown += (_, e) => { if (e.Key == Key.Enter) Commit(); };
            ShowText();
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public bool IsInteger { get; set; }

        public event RadRangeBaseValueChangedEventHandler ValueChanged;

        /// <summary>The text shown in the input box.</summary>
        public string ContentText => _text.Text;

        /// <summary>Selects length characters of the input box's text from start.</summary>
        public void Select(int start, int length) => _text.Select(start, length);

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this)) _text.Focus();
        }

        object Coerce(double? v) => v is null ? null : Math.Max(Minimum, Math.Min(Maximum, IsInteger ? Math.Round(v.Value) : v.Value));

        void Commit()
        {
            var s = (_text.Text ?? "").Trim();
            if (s.Length == 0) Value = null;
            else if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var v)) Value = v;
            ShowText();
        }

        /// <summary>
        /// The value is always written with no decimal places, whether or not IsInteger is set,
        /// unlike Telerik's control, which shows decimal digits for non-integer values.
        /// </summary>
        void ShowText() => _text.Text = Value is { } v ? v.ToString("F0", CultureInfo.CurrentCulture) : "";

        void OnValueChanged(double? oldValue, double? newValue)
        {
            ShowText();
            ValueChanged?.Invoke(this, new RadRangeBaseValueChangedEventArgs(oldValue, newValue));
        }
    }

    public delegate void RadRangeBaseValueChangedEventHandler(object sender, RadRangeBaseValueChangedEventArgs e);

    public class RadRangeBaseValueChangedEventArgs : RoutedEventArgs
    {
        public RadRangeBaseValueChangedEventArgs(double? oldValue, double? newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public double? OldValue { get; }
        public double? NewValue { get; }
    }

    /// <summary>A date picker with a time box beside it; SelectedValue holds date and time together.</summary>
    public class RadDateTimePicker : ContentControl
    {
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register(nameof(SelectedValue), typeof(DateTime?), typeof(RadDateTimePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((RadDateTimePicker)d).Show()));

        readonly DatePicker _date = new();
        readonly TextBox _time = new() { Width = 70, VerticalContentAlignment = VerticalAlignment.Center };
        bool _showing;

        public RadDateTimePicker()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(_time, Dock.Right);
            panel.Children.Add(_time);
            panel.Children.Add(_date);
            Content = panel;
            _date.SelectedDateChanged += (_, _) => Take();
            _date.CalendarClosed += (_, _) => DropDownClosed?.Invoke(this, new RoutedEventArgs(null, this));
            _time.LostKeyboardFocus += (_, _) => Take();
        }

        public DateTime? SelectedValue
        {
            get => (DateTime?)GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        /// <summary>The culture whose date and time patterns the picker shows and parses.</summary>
        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                _culture = value;
                Show();
            }
        }

        CultureInfo _culture;


        public event RoutedEventHandler DropDownClosed;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void Take()
        {
            if (_showing) return;
            var old = SelectedValue;
            DateTime? value = _date.SelectedDate;
            var culture = Culture ?? CultureInfo.CurrentCulture;
            if (value.HasValue && DateTime.TryParseExact(_time.Text, culture.DateTimeFormat.ShortTimePattern, culture, DateTimeStyles.None, out var t)) value = value.Value.Date + t.TimeOfDay;
            SelectedValue = value;
            if (old != value)
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, old is null ? Array.Empty<object>() : new object[] { old }, value is null ? Array.Empty<object>() : new object[] { value }));
        }

        void Show()
        {
            _showing = true;
            _date.SelectedDate = SelectedValue?.Date;
            var culture = Culture ?? CultureInfo.CurrentCulture;
            _date.Language = System.Windows.Markup.XmlLanguage.GetLanguage(culture.IetfLanguageTag);
            _time.Text = SelectedValue?.ToString(culture.DateTimeFormat.ShortTimePattern, culture) ?? "";
            _showing = false;
        }
    }

    /// <summary>A colour picker: a swatch button opening a palette of colours.</summary>
    public class RadColorPicker : ContentControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(RadColorPicker), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((RadColorPicker)d).ShowSwatch()));

        readonly Border _swatch = new() { Width = 40, Height = 16, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        readonly Popup _popup = new() { StaysOpen = false, Placement = PlacementMode.Bottom };

        public RadColorPicker()
        {
            var button = new Button { Content = _swatch, HorizontalAlignment = HorizontalAlignment.Left };
            var palette = new WrapPanel { Width = 8 * 20, Background = Brushes.White };
            foreach (var c in typeof(Colors).GetProperties().Select(p => (Color)p.GetValue(null)).Where(c => c.A == 255).Distinct().OrderBy(c => c.R + c.G + c.B))
            {
                var b = new Button { Width = 20, Height = 20, Background = new SolidColorBrush(c), ToolTip = c.ToString() };
                b.Click += (_, _) =>
                {
                    SelectedColor = c;
                    _popup.IsOpen = false;
                };
                palette.Children.Add(b);
            }
            _popup.Child = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = palette };
            _popup.PlacementTarget = button;
            button.Click += (_, _) => _popup.IsOpen = true;
            Content = button;
            ShowSwatch();
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        void ShowSwatch() => _swatch.Background = new SolidColorBrush(SelectedColor);
    }

    /// <summary>Shows its content and, while IsBusy, a "busy" overlay over it.</summary>
    public class RadBusyIndicator : ContentControl
    {
        static readonly ControlTemplate BusyTemplate = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' " +
            "xmlns:t='clr-namespace:Telerik.Windows.Controls;assembly=Telerik.Windows.Controls' TargetType='t:RadBusyIndicator'>" +
            "<Grid><Grid.Resources><BooleanToVisibilityConverter x:Key='v'/></Grid.Resources>" +
            "<ContentPresenter Content='{TemplateBinding Content}' ContentTemplate='{TemplateBinding ContentTemplate}'/>" +
            "<Border Background='#80FFFFFF' Visibility='{Binding IsBusy, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource v}}'>" +
            "<ContentPresenter Content='{TemplateBinding BusyContent}' HorizontalAlignment='Center' VerticalAlignment='Center'/></Border></Grid></ControlTemplate>");

        /// <summary>
        /// The overlay appears as soon as IsBusy turns true, while Telerik's RadBusyIndicator waits
        /// its DisplayAfter delay before showing it.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(false));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register(nameof(BusyContent), typeof(object), typeof(RadBusyIndicator), new PropertyMetadata("Loading..."));

        public RadBusyIndicator() => Template = BusyTemplate;

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public object BusyContent
        {
            get => GetValue(BusyContentProperty);
            set => SetValue(BusyContentProperty, value);
        }
    }

    /// <summary>Pages a source: PagedSource is Source cut into pages of PageSize; buttons move between pages.</summary>
    public class RadDataPager : ContentControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(nameof(Source), typeof(IEnumerable), typeof(RadDataPager), new PropertyMetadata(null, (d, e) => ((RadDataPager)d).OnSourceChanged(e)));

        public static readonly DependencyProperty PageSizeProperty =
            DependencyProperty.Register(nameof(PageSize), typeof(int), typeof(RadDataPager), new PropertyMetadata(0, (d, _) => ((RadDataPager)d).Refresh()));

        public static readonly DependencyProperty PageIndexProperty =
            DependencyProperty.Register(nameof(PageIndex), typeof(int), typeof(RadDataPager), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((RadDataPager)d).Refresh()));

        public static readonly DependencyProperty PagedSourceProperty =
            DependencyProperty.Register(nameof(PagedSource), typeof(IEnumerable), typeof(RadDataPager));

        readonly TextBlock _label = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };

        public RadDataPager()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            foreach (var (text, move) in new (string, Func<int>)[] { ("|◂", () => 0), ("◂", () => PageIndex - 1), ("▸", () => PageIndex + 1), ("▸|", () => PageCount - 1) })
            {
                var b = new Button { Content = text, MinWidth = 24, Margin = new Thickness(1) };
                b.Click += (_, _) => PageIndex = Math.Max(0, Math.Min(PageCount - 1, move()));
                panel.Children.Add(b);
                if (text == "◂") panel.Children.Add(_label);
            }
            Content = panel;
        }

        public IEnumerable Source
        {
            get => (IEnumerable)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public int PageSize
        {
            get => (int)GetValue(PageSizeProperty);
            set => SetValue(PageSizeProperty, value);
        }

        public int PageIndex
        {
            get => (int)GetValue(PageIndexProperty);
            set => SetValue(PageIndexProperty, value);
        }

        public IEnumerable PagedSource
        {
            get => (IEnumerable)GetValue(PagedSourceProperty);
            private set => SetValue(PagedSourceProperty, value);
        }

        public int ItemCount => Source?.Cast<object>().Count() ?? 0;
        public int PageCount => PageSize <= 0 ? 1 : Math.Max(1, (ItemCount + PageSize - 1) / PageSize);

        // The page follows the source's changes (items added or removed, a view's filter refreshed).
        void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is System.Collections.Specialized.INotifyCollectionChanged oldSource) oldSource.CollectionChanged -= OnSourceCollectionChanged;
            if (e.NewValue is System.Collections.Specialized.INotifyCollectionChanged newSource) newSource.CollectionChanged += OnSourceCollectionChanged;
            Refresh();
        }

        void OnSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => Refresh();

        void Refresh()
        {
            var items = Source?.Cast<object>() ?? Enumerable.Empty<object>();
            PagedSource = PageSize <= 0 ? items.ToList() : items.Skip(PageIndex * PageSize).Take(PageSize).ToList();
            _label.Text = $"{PageIndex + 1} / {PageCount}";
        }
    }
}
