/*
 * Wraps placard types and display choices as option objects for selection lists. A type option
 * forwards its identity, action and icon to the wrapped PlacardType and adds a visibility flag
 * that can change. The scale and position options are fixed label-value pairs from static
 * factories that build a new array on each call.
 */
using System.Collections.Generic;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

public class PlacardTypeOption
{
    public PlacardType Type { get; }
    public int Id => Type.Id;
    public string Name => Type.Name;
    public PlacardAction Action => Type.Action;
    public byte[] Icon => Type.Icon;
    /// <summary>
    /// Visibility starts true, so a new option is shown until something hides it.
    /// </summary>
    public bool IsVisible { get; set; } = true;

    public PlacardTypeOption(PlacardType type)
    {
        Type = type;
    }
}

public class PlacardScaleOption
{
    public float Scale { get; }
    public string Name { get; }

    public PlacardScaleOption(float scale, string name)
    {
        Scale = scale;
        Name = name;
    }

    /// <summary>
    /// The five factors go up by about 1.2 per step around 1: 0.69×1.2≈0.83, 0.83×1.2≈1, 1×1.2=1.2
    /// and 1.2×1.2=1.44.
    /// </summary>
    public static IEnumerable<PlacardScaleOption> CreateCollection()
    {
        return new[]
        {
            new PlacardScaleOption(0.69f, "Ещё меньше"),
            new PlacardScaleOption(0.83f, "Меньше"),
            new PlacardScaleOption(1, "Обычный"),
            new PlacardScaleOption(1.2f, "Больше"),
            new PlacardScaleOption(1.44f, "Ещё больше"),
        };
    }
}

public class PlacardPositionOption
{
    public PlacardPosition Position { get; }
    public string Name { get; }

    public PlacardPositionOption(PlacardPosition position, string name)
    {
        Position = position;
        Name = name;
    }

    /// <summary>
    /// The nine positions come row by row through a 3×3 grid. Each label is an arrow pointing
    /// toward its position, and the centre is a square.
    /// </summary>
    public static IEnumerable<PlacardPositionOption> CreateCollection()
    {
        return new[]
        {
            new PlacardPositionOption(PlacardPosition.TopLeft,      "↖"),
            new PlacardPositionOption(PlacardPosition.Top,          "↑"),
            new PlacardPositionOption(PlacardPosition.TopRight,     "↗"),
            new PlacardPositionOption(PlacardPosition.Left,         "←"),
            new PlacardPositionOption(PlacardPosition.Center,       "□"),
            new PlacardPositionOption(PlacardPosition.Right,        "→"),
            new PlacardPositionOption(PlacardPosition.BottomLeft,   "↙"),
            new PlacardPositionOption(PlacardPosition.Bottom,       "↓"),
            new PlacardPositionOption(PlacardPosition.BottomRight,  "↘"),
        };
    }
}
