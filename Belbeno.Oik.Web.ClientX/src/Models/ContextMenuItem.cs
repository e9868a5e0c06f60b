/*
 * Describes one context menu entry: a label, a disabled flag, an optional icon and the action to
 * run, or else a bare separator. The private constructor forces use of the static factories. Each
 * non-separator factory sets either Command or CommandWithParameter (with its Parameter), never
 * both, and separators set neither. An icon is either a CSS class string built from a glyph or a
 * Telerik SVG icon object, which is why Icon is typed as object.
 */
using Belbeno.Oik.Web.ClientX.Util;
using Telerik.SvgIcons;

namespace Belbeno.Oik.Web.ClientX.Models;

public class ContextMenuItem
{
    /// <summary>
    /// Holds a CSS class string for the glyph overloads or an ISvgIcon for the SVG overloads, and
    /// stays null when no icon is given.
    /// </summary>
    public object? Icon { get; private init; }
    public string Text { get; private init; } = string.Empty;
    public bool Disabled { get; private init; }
    public bool Separator { get; private init; }

    public Action? Command { get; private init; }
    public Action<object?>? CommandWithParameter { get; private init; }
    public object? Parameter { get; private init; }

    private ContextMenuItem()
    {
        // use builder methods
    }

    public static ContextMenuItem CreateSeparator()
    {
        return new ContextMenuItem()
        {
            Separator = true
        };
    }

    public static ContextMenuItem Create(Action command, string text, bool isDisabled = false)
    {
        return new ContextMenuItem()
        {
            Command = command,
            Text = text,
            Disabled = isDisabled
        };
    }

    public static ContextMenuItem Create(Action<object?> command, object? parameter, string text, bool isDisabled = false)
    {
        return new ContextMenuItem()
        {
            CommandWithParameter = command,
            Parameter = parameter,
            Text = text,
            Disabled = isDisabled
        };
    }

    public static ContextMenuItem Create(Action command, string text, BelbenoGlyph glyph, bool isDisabled = false)
    {
        return new ContextMenuItem()
        {
            Command = command,
            Text = text,
            Icon = PrepareBelbenoGlyph(glyph),
            Disabled = isDisabled
        };
    }

    public static ContextMenuItem Create(Action<object?> command, object? parameter, string text, BelbenoGlyph glyph, bool isDisabled = false)
    {
        return new ContextMenuItem()
        {
            CommandWithParameter = command,
            Parameter = parameter,
            Text = text,
            Icon = PrepareBelbenoGlyph(glyph),
            Disabled = isDisabled
        };
    }

    public static ContextMenuItem Create(Action command, string text, ISvgIcon icon, bool isDisabled = false)
    {
        return new ContextMenuItem()
        {
            Command = command,
            Text = text,
            Icon = icon,
            Disabled = isDisabled
        };
    }

    public static ContextMenuItem Create(Action<object?> command, object? parameter, string text, ISvgIcon icon, bool isDisabled = false)
    {
        return new ContextMenuItem()
        {
            CommandWithParameter = command,
            Parameter = parameter,
            Text = text,
            Icon = icon,
            Disabled = isDisabled
        };
    }

    /// <summary>
    /// Returns a space-separated class list with the glyph's GetDescription text between "if-icon"
    /// and "text-button-color". None, or a value outside the enum such as a cast integer, gives an
    /// empty string, so no glyph classes are applied.
    /// </summary>
    private static string PrepareBelbenoGlyph(BelbenoGlyph glyph)
    {
        if (glyph == BelbenoGlyph.None || !Enum.IsDefined(glyph))
        {
            return string.Empty;
        }

        return "if-icon " + glyph.GetDescription() + " text-button-color";
    }
}
