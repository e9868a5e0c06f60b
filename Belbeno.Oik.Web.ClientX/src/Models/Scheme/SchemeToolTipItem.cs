/*
 * Defines the kinds of tooltip entry as subclasses of one empty base type. A tooltip can then hold
 * a single list of mixed entries, and consumers tell the entries apart by their runtime type.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    /// <summary>
    /// Has no members; it only gives every entry kind a common type.
    /// </summary>
    public class SchemeToolTipItem
    {
    }

    public class SchemeToolTipItemTob : SchemeToolTipItem
    {
        public string Name { get; set; } = string.Empty;
    }

    public class SchemeToolTipItemTmTag : SchemeToolTipItem
    {
        /// <summary>
        /// Has no initializer, unlike the string properties, so it keeps its default until
        /// assigned.
        /// </summary>
        public Tm.TmTag TmTag { get; set; }
    }
    
    public class SchemeToolTipItemTechParam : SchemeToolTipItem
    {
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Both strings start empty, so a new item never exposes a null name or value.
        /// </summary>
        public string Value { get; set; } = string.Empty;
    }

    public class SchemeToolTipItemDocumentForClick : SchemeToolTipItem
    {
        public string Name { get; set; } = string.Empty;
    }

    public class SchemeToolTipItemProcessForClick : SchemeToolTipItem
    {
        public string Name { get; set; } = string.Empty;
    }

    public class SchemeToolTipItemScriptForClick : SchemeToolTipItem
    {
        public string Name { get; set; } = string.Empty;
    }

    public class SchemeToolTipItemHyperlink : SchemeToolTipItem
    {
        public string Name { get; set; } = string.Empty;
    }

    public class SchemeToolTipItemPlacard : SchemeToolTipItem
    {
        public TmPlacard Placard { get; set; }
    }

    /// <summary>
    /// Has no payload; the type by itself is the whole information.
    /// </summary>
    public class SchemeToolTipItemSeparator : SchemeToolTipItem
    {
    }
}
