using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.Placards;

/// <summary>A place a placard can be put at around its object, with its arrow.</summary>
public class SchemePlacardPosition
{
    public TmPlacardPosition Position { get; }
    public string Name { get; }

    public SchemePlacardPosition(TmPlacardPosition position, string name)
    {
        Position = position;
        Name = name;
    }

    /// <summary>A 3×3 grid row by row from the top left, the centre in the middle.</summary>
    public static IEnumerable<SchemePlacardPosition> CreateCollection()
    {
        return new[]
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
}
