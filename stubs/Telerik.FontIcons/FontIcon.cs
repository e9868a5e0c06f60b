// Stand-in for Telerik.FontIcons: the FontIcon names the web apps use, with the CSS class name and a text
// glyph each renders as (no icon font ships with the stand-in).
using System.Text.RegularExpressions;

namespace Telerik.FontIcons;

public enum FontIcon
{
    BoltSlash, Cancel, ChevronLeft, Collapse, Columns, Desktop, ExclamationCircle, Expand, File, Flash,
    FlashNotification, Folder, Gear, Home, Login, Logout, Menu, Play, RecentDocument, Rows, Save, Server,
    Shield, Stop, Trash, User
}

public static class FontIconExtensions
{
    /// <summary>The kebab-case icon name, e.g. ChevronLeft gives "chevron-left".</summary>
    public static string ToCssName(this FontIcon icon) =>
        Regex.Replace(icon.ToString(), "(?<!^)([A-Z])", "-$1").ToLowerInvariant();

    public static string ToGlyph(this FontIcon icon) => icon switch
    {
        FontIcon.BoltSlash => "\u26A1\u0338", FontIcon.Cancel => "\u2715", FontIcon.ChevronLeft => "\u2039",
        FontIcon.Collapse => "\u25B4", FontIcon.Columns => "\u2016", FontIcon.Desktop => "\u25AD",
        FontIcon.ExclamationCircle => "\u24D8", FontIcon.Expand => "\u25BE", FontIcon.File => "\u2397",
        FontIcon.Flash => "\u26A1", FontIcon.FlashNotification => "\u26A1", FontIcon.Folder => "\u25A4",
        FontIcon.Gear => "\u2699", FontIcon.Home => "\u2302", FontIcon.Login => "\u21E5", FontIcon.Logout => "\u21E4",
        FontIcon.Menu => "\u2630", FontIcon.Play => "\u25B6", FontIcon.RecentDocument => "\u29D6", FontIcon.Rows => "\u2261",
        FontIcon.Save => "\u2B73", FontIcon.Server => "\u2338", FontIcon.Shield => "\u26E8", FontIcon.Stop => "\u25A0",
        FontIcon.Trash => "\u2716", FontIcon.User => "\u263A", _ => "\u25CF"
    };
}
