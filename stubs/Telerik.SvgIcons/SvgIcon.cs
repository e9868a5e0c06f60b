// Stand-in for Telerik.SvgIcons: ISvgIcon (name, inner SVG markup, view box) and the icons the web apps use,
// each drawn as a simple 24x24 shape.
namespace Telerik.SvgIcons;

public interface ISvgIcon
{
    string Name { get; }
    string Content { get; }
    string ViewBox { get; }
}

public class SvgIcon : ISvgIcon
{
    public string Name { get; set; }
    public string Content { get; set; }
    public string ViewBox { get; set; } = "0 0 24 24";

    private static SvgIcon Make(string name, string content) => new() { Name = name, Content = content };

    /// <summary>
    /// Each icon here is a rough shape drawn by the stub. The Telerik icons of the same names carry
    /// their own path data, so the glyphs look different.
    /// </summary>
    public static ISvgIcon Calculator { get; } = Make("calculator", "<rect x='5' y='2' width='14' height='20' rx='2' fill='none' stroke='currentColor' stroke-width='2'/><rect x='8' y='5' width='8' height='4' fill='currentColor'/>");
    public static ISvgIcon Comment { get; } = Make("comment", "<path d='M3 4h18v12H8l-5 4z' fill='none' stroke='currentColor' stroke-width='2'/>");
    public static ISvgIcon Data { get; } = Make("data", "<ellipse cx='12' cy='6' rx='8' ry='3' fill='none' stroke='currentColor' stroke-width='2'/><path d='M4 6v12c0 1.7 3.6 3 8 3s8-1.3 8-3V6' fill='none' stroke='currentColor' stroke-width='2'/>");
    public static ISvgIcon DataSql { get; } = Make("data-sql", "<ellipse cx='12' cy='6' rx='8' ry='3' fill='currentColor'/><path d='M4 6v12c0 1.7 3.6 3 8 3s8-1.3 8-3V6' fill='none' stroke='currentColor' stroke-width='2'/>");
    public static ISvgIcon Exe { get; } = Make("exe", "<path d='M6 2h9l5 5v15H6z' fill='none' stroke='currentColor' stroke-width='2'/><path d='M9 12h8M9 16h8' stroke='currentColor' stroke-width='2'/>");
    public static ISvgIcon Export { get; } = Make("export", "<path d='M12 3v12M7 8l5-5 5 5M4 15v6h16v-6' fill='none' stroke='currentColor' stroke-width='2'/>");
    public static ISvgIcon FormulaFx { get; } = Make("formula-fx", "<path d='M14 4h-2a3 3 0 0 0-3 3v13M6 10h7M14 12l6 8M20 12l-6 8' fill='none' stroke='currentColor' stroke-width='2'/>");
    public static ISvgIcon Gear { get; } = Make("gear", "<circle cx='12' cy='12' r='3' fill='none' stroke='currentColor' stroke-width='2'/><circle cx='12' cy='12' r='8' fill='none' stroke='currentColor' stroke-width='2' stroke-dasharray='3 2'/>");
    public static ISvgIcon Overlap { get; } = Make("overlap", "<rect x='3' y='3' width='12' height='12' fill='none' stroke='currentColor' stroke-width='2'/><rect x='9' y='9' width='12' height='12' fill='none' stroke='currentColor' stroke-width='2'/>");
    public static ISvgIcon Share { get; } = Make("share", "<circle cx='6' cy='12' r='3' fill='currentColor'/><circle cx='18' cy='5' r='3' fill='currentColor'/><circle cx='18' cy='19' r='3' fill='currentColor'/><path d='M6 12l12-7M6 12l12 7' stroke='currentColor' stroke-width='2'/>");
    public static ISvgIcon StarOutline { get; } = Make("star-outline", "<path d='M12 2l3 7h7l-6 4 2 8-6-5-6 5 2-8-6-4h7z' fill='none' stroke='currentColor' stroke-width='2'/>");
}
