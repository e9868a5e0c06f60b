/*
 * Holds the scheme module's placard and tooltip types: AutoMapper mappings from data-layer types,
 * placard type records, the fixed scale and position choices, and the tooltip item family with its
 * template selector. The tooltip items carry no behaviour. Their runtime type alone decides which
 * DataTemplate the selector hands to WPF.
 */
using System.Collections.Generic;
using System.Windows;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;

#nullable enable

namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

/// <summary>
/// AutoMapper copies the members these maps connect by matching names.
/// </summary>
public class SchemeMapProfile : AutoMapper.Profile
{
    public SchemeMapProfile()
    {
        // IsVisible is left out of the mapping. A newly created SchemePlacardType therefore starts
        // with false, and an existing one keeps its current value.
        CreateMap<TmPlacardType, SchemePlacardType>()
            .ForMember(dest => dest.IsVisible, opt => opt.Ignore());

        CreateMap<Element, SchemeElementDto>();

        CreateMap<AppSettingsDto, SchemeSettings>();
    }
}

/// <summary>
/// A placard type as used by the scheme. Every member except IsVisible is filled from TmPlacardType
/// by the mapping above.
/// </summary>
public class SchemePlacardType
{
    public int Id { get; set; }
    public string Name { get; set; }
    public TmPlacardAction Action { get; set; }
    public byte[]? Icon { get; set; }
    /// <summary>
    /// Changed only by scheme code, since the mapper ignores it.
    /// </summary>
    public bool IsVisible { get; set; }
}

public class SchemePlacardScale
{
    public float Scale { get; }
    public string Name { get; }

    public SchemePlacardScale(float scale, string name)
    {
        Scale = scale;
        Name = name;
    }

    /// <summary>
    /// Each call builds a new array of five steps, each roughly 1.2 times the one before it (0.69 ×
    /// 1.2 ≈ 0.83, 0.83 × 1.2 ≈ 1, 1.2 × 1.2 = 1.44). The middle entry, 1, is the normal size.
    /// </summary>
    public static IEnumerable<SchemePlacardScale> CreateCollection() => new[]
    {
        new SchemePlacardScale(0.69f, "Ещё меньше"),
        new SchemePlacardScale(0.83f, "Меньше"),
        new SchemePlacardScale(1f, "Обычный"),
        new SchemePlacardScale(1.2f, "Больше"),
        new SchemePlacardScale(1.44f, "Ещё больше")
    };
}

public class SchemePlacardPosition
{
    public TmPlacardPosition Position { get; }
    public string Name { get; }

    public SchemePlacardPosition(TmPlacardPosition position, string name)
    {
        Position = position;
        Name = name;
    }

    /// <summary>
    /// Each call returns the nine positions of a 3×3 grid, read row by row from top-left to
    /// bottom-right. Each position is labelled with an arrow glyph pointing its way, or a square
    /// for the centre.
    /// </summary>
    public static IEnumerable<SchemePlacardPosition> CreateCollection() => new[]
    {
        new SchemePlacardPosition(TmPlacardPosition.TopLeft, "↖"),
        new SchemePlacardPosition(TmPlacardPosition.Top, "↑"),
        new SchemePlacardPosition(TmPlacardPosition.TopRight, "↗"),
        new SchemePlacardPosition(TmPlacardPosition.Left, "←"),
        new SchemePlacardPosition(TmPlacardPosition.Center, "□"),
        new SchemePlacardPosition(TmPlacardPosition.Right, "→"),
        new SchemePlacardPosition(TmPlacardPosition.BottomLeft, "↙"),
        new SchemePlacardPosition(TmPlacardPosition.Bottom, "↓"),
        new SchemePlacardPosition(TmPlacardPosition.BottomRight, "↘")
    };
}

/// <summary>
/// Empty base type. Code that builds tooltip lists uses it as the common element type, and the
/// template selector picks a template from the concrete subclass.
/// </summary>
public class SchemeToolTipItem
{
}

public class SchemeToolTipItemTob : SchemeToolTipItem
{
    public string Name { get; set; }
}

public class SchemeToolTipItemTmTag : SchemeToolTipItem
{
    public TmTag TmTag { get; set; }
}

public class SchemeToolTipItemTechParam : SchemeToolTipItem
{
    public string Name { get; set; }
    public string Value { get; set; }
}

public class SchemeToolTipItemDocumentForClick : SchemeToolTipItem
{
    public string Name { get; set; }
}

public class SchemeToolTipItemProcessForClick : SchemeToolTipItem
{
    public string Name { get; set; }
}
public class SchemeToolTipItemScriptForClick : SchemeToolTipItem
{
    public string Name { get; set; }
}

public class SchemeToolTipItemHyperlink : SchemeToolTipItem
{
    public string Name { get; set; }
}

public class SchemeToolTipItemPlacard : SchemeToolTipItem
{
    public TmPlacard Placard { get; set; }
}

/// <summary>
/// Carries no data. Its type alone makes the selector return the separator template.
/// </summary>
public class SchemeToolTipItemSeparator : SchemeToolTipItem
{
}

/// <summary>
/// The template properties are meant to be set in XAML. Any property left unset makes
/// SelectTemplate return null for that item type.
/// </summary>
public class SchemeToolTipItemTemplateSelector : System.Windows.Controls.DataTemplateSelector
{
    public DataTemplate TobTemplate { get; set; }
    public DataTemplate TmTagTemplate { get; set; }
    public DataTemplate TechParamTemplate { get; set; }
    public DataTemplate DocumentForClickTemplate { get; set; }
    public DataTemplate ProcessForClickTemplate { get; set; }
    public DataTemplate ScriptForClickTemplate { get; set; }
    public DataTemplate HyperlinkTemplate { get; set; }
    public DataTemplate PlacardTemplate { get; set; }
    public DataTemplate SeparatorTemplate { get; set; }

    /// <summary>
    /// The cases are exact sibling types, so their order does not matter. An instance of the plain
    /// base class, or of any other object, gets null and so no template from this selector.
    /// </summary>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        switch (item)
        {
            case SchemeToolTipItemTob: return TobTemplate;
            case SchemeToolTipItemTmTag: return TmTagTemplate;
            case SchemeToolTipItemTechParam: return TechParamTemplate;
            case SchemeToolTipItemDocumentForClick: return DocumentForClickTemplate;
            case SchemeToolTipItemProcessForClick: return ProcessForClickTemplate;
            case SchemeToolTipItemScriptForClick: return ScriptForClickTemplate;
            case SchemeToolTipItemHyperlink: return HyperlinkTemplate;
            case SchemeToolTipItemPlacard: return PlacardTemplate;
            case SchemeToolTipItemSeparator: return SeparatorTemplate;
            default: return null;
        }
    }
}
