// Stand-in for Telerik UI for WPF (Telerik.Windows, Telerik.Windows.Controls): routed event args,
// themes (StyleManager, MaterialPalette), LocalizationManager and the tile type enum.
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs() { }
        public RadRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }

    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);
}

namespace Telerik.Windows.Controls
{
    /// <summary>Sets a named theme on a control. Themes are not shipped here: the value is kept and the control keeps its WPF look.</summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(StyleManager), new PropertyMetadata(null));

        public static void SetTheme(DependencyObject element, string value) => element.SetValue(ThemeProperty, value);
    }

    /// <summary>The Material theme's shared values: font sizes, corner radius and colours.</summary>
    public class MaterialPalette
    {
        public static MaterialPalette Palette { get; } = new();

        public double FontSize { get; set; } = 14;
        public double FontSizeS { get; set; } = 12;
        public double FontSizeL { get; set; } = 16;
        public CornerRadius CornerRadius { get; set; } = new(4);
        public Color MarkerColor { get; set; } = Color.FromRgb(0x00, 0x00, 0x00);
        public Color DividerColor { get; set; } = Color.FromArgb(0x1F, 0x00, 0x00, 0x00);
    }

    /// <summary>Gives the texts of the controls; an application replaces Manager with its own subclass to translate them.</summary>
    public class LocalizationManager
    {
        public static LocalizationManager Manager { get; set; } = new();

        public virtual string GetStringOverride(string key) => null;

        public string GetString(string key) => GetStringOverride(key) ?? key;
    }

    /// <summary>Tile sizes: Single (one cell), Double (two cells wide), Quadruple (two by two), Small (half a cell), Label (two cells wide, half high).</summary>
    public enum TileType { Single, Double, Quadruple, Small, Label }
}
