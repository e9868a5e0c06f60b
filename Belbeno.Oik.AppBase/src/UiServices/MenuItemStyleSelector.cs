/*
 * Chooses a Style for each menu item container from the item's runtime type; presentation items
 * are further split by ItemType and by their glyph and icon flags. Each style comes from a
 * settable property, so one left unset makes its items get null. Items that match no tested type,
 * and presentation items whose ItemType is neither Command nor Group, also get null.
 */
using AppBaseNs.UiBlocks.ContextMenuNs;
using System.Windows;
using System.Windows.Controls;

namespace AppBaseNs.UiServices
{
    public class MenuItemStyleSelector : StyleSelector
    {
        public Style SeparatorStyle { get; set; }
        public Style CheckableStyle { get; set; }
        public Style ScreenStyle { get; set; }
        public Style CommandSimpleStyle { get; set; }
        public Style CommandWithGlyphStyle { get; set; }
        public Style CommandWithBelbenoGlyphStyle { get; set; }
        public Style CommandWithIconStyle { get; set; }
        public Style GroupSimpleStyle { get; set; }
        public Style GroupWithGlyphStyle { get; set; }
        public Style GroupWithIconStyle { get; set; }

        /// <summary>
        /// The container argument is not read; the choice rests on the item object alone. A null
        /// item matches no pattern and falls through to null.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Order matters: ScreenItem is tested first, so an object that is a ScreenItem gets
            // ScreenStyle even if it would also match a later type test.
            if (item is ScreenItem)
                return ScreenStyle;
            else if (item is PresentationItem model)
                switch (model.ItemType)
                {
                    case ItemType.Command:
                        // Glyph wins over icon; a glyph item with the Belbeno font family gets
                        // its own style.
                        if (model.IsGlyph)
                            return model.IsBelbenoFontFamily
                                ? CommandWithBelbenoGlyphStyle
                                : CommandWithGlyphStyle;
                        else if (model.IsIcon)
                            return CommandWithIconStyle;
                        else
                            return CommandSimpleStyle;
                    // Groups have no Belbeno glyph variant; every glyph group gets
                    // GroupWithGlyphStyle.
                    case ItemType.Group:
                        if (model.IsGlyph)
                            return GroupWithGlyphStyle;
                        else if (model.IsIcon)
                            return GroupWithIconStyle;
                        else
                            return GroupSimpleStyle;
                    // Any other ItemType value gets no style rather than a fallback such as
                    // CommandSimpleStyle.
                    default:
                        return null;
                }
            else if (item is SeparatorItem)
                return SeparatorStyle;
            else if (item is CheckableItem)
                return CheckableStyle;

            // Reached by items of any type not tested above, including null.
            return null;
        }
    }
}
