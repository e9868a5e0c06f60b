// Stand-in for Telerik UI for WPF (RadMap): the selection calls of the visualization layer with
// their flag, ExtendedDataProvider (the base of shape data: a location), RadToolTipService (the
// tooltip of an element, through the WPF ToolTipService) and RadGlyph (the typeface of a glyph font).
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls.Map
{
    /// <summary>A map item with extended data and a location (the shape data derive from it).</summary>
    public abstract class ExtendedDataProvider
    {
        public abstract Location Location { get; set; }
    }

    public partial class VisualizationLayer
    {
        /// <summary>Selects the item; with clearSelection the other items are unselected first.</summary>
        public void Select(object item, bool clearSelection)
        {
            if (clearSelection) ClearSelection();
            Select(item);
        }

        /// <summary>Unselects every item (the flag asks for the items' look to follow, which it always does here).</summary>
        public void ClearSelection(bool updateItems) => ClearSelection();
    }
}

namespace Telerik.Windows.Controls
{
    public static class RadToolTipService
    {
        public static void SetToolTipContent(DependencyObject element, object content) => System.Windows.Controls.ToolTipService.SetToolTip(element, content);
    }
}

namespace Telerik.Windows.Controls
{
    public static class RadGlyph
    {
        /// <summary>The typeface of the named glyph font; null when that font is not installed.</summary>
        public static Typeface GetTypeface(string fontName)
        {
            var family = Fonts.SystemFontFamilies.FirstOrDefault(f => f.Source == fontName);
            return family == null ? null : new Typeface(family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        }
    }
}
