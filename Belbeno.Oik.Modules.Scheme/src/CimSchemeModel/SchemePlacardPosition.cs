/*
 * Pairs each PlacardPosition with a one-character display label and supplies the fixed list of
 * choices.
 */
using System.Collections.Generic;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

public class SchemePlacardPosition
{
    public PlacardPosition Position { get; }
    public string Name { get; }

    public SchemePlacardPosition(PlacardPosition position, string name)
    {
        Position = position;
        Name = name;
    }

    public static IEnumerable<SchemePlacardPosition> CreateCollection()
    {
        // Lists the nine positions as a three-by-three grid, read row by row from the top-left.
        // Each label is an arrow pointing toward that side, and Center uses a square. Each call
        // builds a new array.
        return new[]
        {
            new SchemePlacardPosition(PlacardPosition.TopLeft, "↖"),
            new SchemePlacardPosition(PlacardPosition.Top, "↑"),
            new SchemePlacardPosition(PlacardPosition.TopRight, "↗"),
            new SchemePlacardPosition(PlacardPosition.Left, "←"),
            new SchemePlacardPosition(PlacardPosition.Center, "□"),
            new SchemePlacardPosition(PlacardPosition.Right, "→"),
            new SchemePlacardPosition(PlacardPosition.BottomLeft, "↙"),
            new SchemePlacardPosition(PlacardPosition.Bottom, "↓"),
            new SchemePlacardPosition(PlacardPosition.BottomRight, "↘")
        };
    }
}
