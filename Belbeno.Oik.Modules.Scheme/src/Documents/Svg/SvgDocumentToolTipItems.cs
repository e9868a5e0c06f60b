/*
 * Tooltip entries for SVG documents: an empty base type with subclasses that carry a telemetry
 * tag, a clickable document name, free text, or nothing for a separator. The selector maps each
 * entry's runtime type to one of four templates set from XAML, so adding an entry type means
 * adding a subclass, a template property and a switch arm.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using Belbeno.Oik.Tm.Interfaces;

#endregion

namespace Belbeno.Oik.Modules.Scheme.Documents.Svg;

#region SvgToolTipItem

public class SvgToolTipItem
{
}

#endregion

#region SvgToolTipItemTmTag

public class SvgToolTipItemTmTag : SvgToolTipItem
{
    public TmTag TmTag { get; set; }
}

#endregion

#region SvgToolTipItemDocumentForClick

public class SvgToolTipItemDocumentForClick : SvgToolTipItem
{
    public string Name { get; set; }
}

#endregion

#region SvgToolTipItemCustom

public class SvgToolTipItemCustom : SvgToolTipItem
{
    public string Text { get; set; }
}

#endregion

#region SvgToolTipItemSeparator

public class SvgToolTipItemSeparator : SvgToolTipItem
{
}

#endregion

#region SvgToolTipItemTemplateSelector

public class SvgToolTipItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate TmTagTemplate { get; set; }

    public DataTemplate DocumentForClickTemplate { get; set; }

    public DataTemplate CustomTemplate { get; set; }

    public DataTemplate SeparatorTemplate { get; set; }

    /// <summary>
    /// Null, the bare base type and any unknown type all fall to the discard arm and get a null
    /// template.
    /// </summary>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        return item switch
        {
            SvgToolTipItemTmTag         => TmTagTemplate,
            SvgToolTipItemDocumentForClick => DocumentForClickTemplate,
            SvgToolTipItemCustom           => CustomTemplate,
            SvgToolTipItemSeparator        => SeparatorTemplate,
            _                              => null
        };
    }
}

#endregion
