/*
 * Defines the items a tooltip list can hold and chooses how each is displayed. An empty base class
 * has nine subclasses. Most carry one or two values, such as a name, a TmTag, a name and value
 * pair or a Placard; the separator carries nothing. The template selector maps each item's runtime
 * type to one of nine DataTemplate properties that are set from XAML. An item of any other type,
 * including the bare base class, gets no template.
 */
using System.Windows;
using System.Windows.Controls;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.Documents.CimScheme
{
    // 1) Базовый элемент (если будет общая логика/свойства)
    public class SchemeToolTipItem
    {
    }

    // 2) TOB
    public class SchemeToolTipItemTob : SchemeToolTipItem
    {
        /// <summary>
        /// Each property on these item classes is an auto-property with a public setter and
        /// defaults to null, so the code that builds the items must fill it in.
        /// </summary>
        public string? Name
        {
            get;
            set;
        }
    }

    // 3) TmTag
    public class SchemeToolTipItemTmTag : SchemeToolTipItem
    {
        public TmTag? TmTag
        {
            get;
            set;
        }
    }

    // 4) Tech param
    public class SchemeToolTipItemTechParam : SchemeToolTipItem
    {
        public string? Name
        {
            get;
            set;
        }

        /// <summary>
        /// The value is held as text and is not formatted here.
        /// </summary>
        public string? Value
        {
            get;
            set;
        }
    }

    // 5) Document for click
    public class SchemeToolTipItemDocumentForClick : SchemeToolTipItem
    {
        public string? Name
        {
            get;
            set;
        }
    }

    // 6) Process for click
    public class SchemeToolTipItemProcessForClick : SchemeToolTipItem
    {
        public string? Name
        {
            get;
            set;
        }
    }

    // 7) Script for click
    public class SchemeToolTipItemScriptForClick : SchemeToolTipItem
    {
        public string? Name
        {
            get;
            set;
        }
    }

    // 8) Hyperlink
    public class SchemeToolTipItemHyperlink : SchemeToolTipItem
    {
        public string? Name
        {
            get;
            set;
        }
    }

    // 9) Placard
    public class SchemeToolTipItemPlacard : SchemeToolTipItem
    {
        /// <summary>
        /// The Placard object itself is kept, not a name, so the placard template can bind to its
        /// members directly.
        /// </summary>
        public Placard? Placard
        {
            get;
            set;
        }
    }

    // 10) Separator
    public class SchemeToolTipItemSeparator : SchemeToolTipItem
    {
    }

    // DataTemplateSelector
    public class SchemeToolTipItemTemplateSelector :
        DataTemplateSelector
    {
        /// <summary>
        /// Each template property defaults to null. If one is not set in XAML, SelectTemplate
        /// returns null for that item type, just as it does for unknown items.
        /// </summary>
        public DataTemplate? TobTemplate
        {
            get;
            set;
        }

        public DataTemplate? TmTagTemplate
        {
            get;
            set;
        }

        public DataTemplate? TechParamTemplate
        {
            get;
            set;
        }

        public DataTemplate? DocumentForClickTemplate
        {
            get;
            set;
        }

        public DataTemplate? ProcessForClickTemplate
        {
            get;
            set;
        }

        public DataTemplate? ScriptForClickTemplate
        {
            get;
            set;
        }

        public DataTemplate? HyperlinkTemplate
        {
            get;
            set;
        }

        public DataTemplate? PlacardTemplate
        {
            get;
            set;
        }

        public DataTemplate? SeparatorTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// The type checks run in order, and the first match wins. For example, a
        /// SchemeToolTipItemPlacard fails the first seven checks and gets PlacardTemplate. None of
        /// the nine classes derives from another, so today the order does not change the result.
        /// </summary>
        public override DataTemplate? SelectTemplate(
            object item,
            DependencyObject container)
        {
            // чем "специфичнее" проверка - тем раньше ставить
            if (item is SchemeToolTipItemTob)
            {
                return TobTemplate;
            }

            if (item is SchemeToolTipItemTmTag)
            {
                return TmTagTemplate;
            }

            if (item is SchemeToolTipItemTechParam)
            {
                return TechParamTemplate;
            }

            if (item is SchemeToolTipItemDocumentForClick)
            {
                return DocumentForClickTemplate;
            }

            if (item is SchemeToolTipItemProcessForClick)
            {
                return ProcessForClickTemplate;
            }

            if (item is SchemeToolTipItemScriptForClick)
            {
                return ScriptForClickTemplate;
            }

            if (item is SchemeToolTipItemHyperlink)
            {
                return HyperlinkTemplate;
            }

            if (item is SchemeToolTipItemPlacard)
            {
                return PlacardTemplate;
            }

            if (item is SchemeToolTipItemSeparator)
            {
                return SeparatorTemplate;
            }

            // Reached for null, for a plain SchemeToolTipItem, or for any other type; no template
            // is selected.
            return null;
        }
    }
}
