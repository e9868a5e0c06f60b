/*
 * Defines tooltip entries for scheme elements. The empty base type lets one list hold entries of
 * different kinds. Each subclass carries only what its kind needs: a name, a name and value pair,
 * a telemetry tag or a placard. The base and the separator have no members, so only their type
 * identifies them.
 */
using System.Windows;
using System.Windows.Controls;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

/// <summary>
/// Has no members, so code that reads a list of these must tell entries apart by their runtime
/// type.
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

public class SchemeToolTipItemSeparator : SchemeToolTipItem
{
}
