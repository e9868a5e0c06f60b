/*
 * Tooltip item types for SVG schemes and the selector that maps each type to its DataTemplate. It
 * also holds a shared colour constant. The items carry only display data, and their concrete type
 * decides which template WPF uses.
 */
using Belbeno.Oik.Tm.Interfaces;
using SkiaSharp;
using System.Windows;
using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.SvgModel;

public static class Draw
{
    public static readonly SKColor ColorDateTime = new(255, 190, 0);
}

/// <summary>
/// Empty common base for tooltip list elements. The selector relies only on the concrete
/// subclasses.
/// </summary>
public class SvgToolTipItem
{
}

public class SvgToolTipItemTmTag : SvgToolTipItem
{
    public TmTag TmTag { get; set; }
}

public class SvgToolTipItemDocumentForClick : SvgToolTipItem
{
    public string Name { get; set; }
}

public class SvgToolTipItemCustom : SvgToolTipItem
{
    public string Text { get; set; }
}

public class SvgToolTipItemSeparator : SvgToolTipItem
{
}

public class SvgToolTipItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate TmTagTemplate { get; set; }
    public DataTemplate DocumentForClickTemplate { get; set; }
    public DataTemplate CustomTemplate { get; set; }
    public DataTemplate SeparatorTemplate { get; set; }

    /// <summary>
    /// Each of the four concrete types gets its own template. A plain base instance, or any
    /// unrelated object, gets null.
    /// </summary>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        switch (item)
        {
            case SvgToolTipItemTmTag:
                return TmTagTemplate;
            case SvgToolTipItemDocumentForClick:
                return DocumentForClickTemplate;
            case SvgToolTipItemCustom:
                return CustomTemplate;
            case SvgToolTipItemSeparator:
                return SeparatorTemplate;
            default:
                return null;
        }
    }
}
