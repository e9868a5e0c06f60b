/*
 * Chooses a WPF data template for each tooltip item based on the item's runtime type. It maps nine
 * item classes to nine template properties, which whoever builds the selector must fill in. WPF
 * calls SelectTemplate for each item, and the method returns the current value of the matching
 * property. Any other item type gets null, which sends WPF back to its default presentation.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    public class SchemeToolTipItemTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Each template property stays null until it is assigned, so an unassigned one makes its
        /// item type render as if no case had matched.
        /// </summary>
        public DataTemplate TobTemplate { get; set; }

        public DataTemplate TmTagTemplate { get; set; }

        public DataTemplate TechParamTemplate { get; set; }

        public DataTemplate DocumentForClickTemplate { get; set; }

        public DataTemplate ProcessForClickTemplate { get; set; }

        public DataTemplate ScriptForClickTemplate { get; set; }

        public DataTemplate HyperlinkTemplate { get; set; }

        public DataTemplate SeparatorTemplate { get; set; }

        public DataTemplate PlacardTemplate { get; set; }

        #endregion
        #region Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Type patterns are tested from top to bottom and also match derived classes, so the
            // first matching case wins: keep any subclass case above its base class.
            switch (item)
            {
                case SchemeToolTipItemTob tob:
                    return TobTemplate;
                case SchemeToolTipItemTmTag tmTag:
                    return TmTagTemplate;
                case SchemeToolTipItemTechParam techParam:
                    return TechParamTemplate;
                case SchemeToolTipItemDocumentForClick document:
                    return DocumentForClickTemplate;
                case SchemeToolTipItemProcessForClick process:
                    return ProcessForClickTemplate;
                case SchemeToolTipItemScriptForClick scriptForClick:
                    return ScriptForClickTemplate;
                case SchemeToolTipItemHyperlink hyperlink:
                    return HyperlinkTemplate;
                case SchemeToolTipItemPlacard placard:
                    return PlacardTemplate;
                case SchemeToolTipItemSeparator separator:
                    return SeparatorTemplate;
                default:
                    return null;
            }
        }

        #endregion
    }
}
