/*
 * Adapts Telerik spreadsheet cell selections to string-valued properties. Setters parse strings
 * and apply text, bold, italic, font colour, solid fill and outline border, and getters read these
 * back as strings. Colour strings go through the WPF ColorConverter; an empty string clears the
 * property and an unparsable one throws. Boolean strings go through bool.TryParse, so anything
 * other than a case-insensitive "true" clears the style.
 */
using System;
using System.Windows.Media;
using Telerik.Documents.Common.Model;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Belbeno.Oik.Modules.Documents.Util;

public static class TelerikCellExtensions
{
    public static void SetCellText(this CellSelection cell, string text)
    {
        cell.SetValueAsText(text);
    }

    public static void SetCellIsBold(this CellSelection cell, string isBoldStr)
    {
        // A failed parse leaves isBold false, so null, "1" or "yes" clear bold instead of
        // throwing.
        bool.TryParse(isBoldStr, out var isBold);
        if (isBold)
        {
            cell.SetIsBold(true);
        }
        else
        {
            cell.ClearIsBold();
        }
    }

    public static void SetCellIsItalic(this CellSelection cell, string isItalicStr)
    {
        bool.TryParse(isItalicStr, out var isItalic);
        if (isItalic)
        {
            cell.SetIsItalic(true);
        }
        else
        {
            cell.ClearIsItalic();
        }
    }

    public static void SetCellColor(this CellSelection cell, string colorString)
    {
        if (string.IsNullOrEmpty(colorString))
        {
            cell.ClearForeColor();
            return;
        }

        // A conversion error and a non-Color result both end at the throw below, so callers get
        // one exception for bad colours; "#FF0000" and "Red" work, while "xyz" throws.
        try
        {
            var color = ColorConverter.ConvertFromString(colorString);
            if (color is Color systemColor)
            {
                cell.SetForeColor(new ThemableColor(systemColor));
                return;
            }
        }
        catch
        {
            // ignored
        }

        throw new Exception("Недопустимое значение свойства цвета");
    }

    public static void SetCellBgColor(this CellSelection cell, string colorString)
    {
        if (string.IsNullOrEmpty(colorString))
        {
            cell.ClearFill();
            return;
        }

        try
        {
            var color = ColorConverter.ConvertFromString(colorString);
            if (color is Color systemColor)
            {
                // The colour goes into the pattern-colour slot of a solid pattern fill, which is
                // where GetCellBgColor reads it back.
                var pattern = new PatternFill(PatternType.Solid, systemColor, Colors.Transparent);
                cell.SetFill(pattern);
                return;
            }
        }
        catch
        {
            // ignored
        }

        throw new Exception("Недопустимое значение свойства цвета");
    }

    public static void SetCellBorderColor(this CellSelection cell, string colorString)
    {
        if (string.IsNullOrEmpty(colorString))
        {
            cell.ClearBorders();
            return;
        }

        try
        {
            var color = ColorConverter.ConvertFromString(colorString);
            if (color is Color systemColor)
            {
                // The same thin border colour is applied to every outline side of the selection.
                var border = new CellBorder(CellBorderStyle.Thin, new ThemableColor(systemColor));
                var borders = CellBorders.CreateOutline(border);
                cell.SetBorders(borders);
                return;
            }
        }
        catch
        {
            // ignored
        }

        throw new Exception("Недопустимое значение свойства цвета");
    }

    public static string GetCellText(this CellSelection cell)
    {
        return cell.GetValue().Value.RawValue;
    }

    public static string GetCellIsBold(this CellSelection cell)
    {
        // The bool is formatted as "True" or "False", which SetCellIsBold parses back to the same
        // state.
        return cell.GetIsBold().Value.ToString();
    }

    public static string GetCellIsItalic(this CellSelection cell)
    {
        return cell.GetIsItalic().Value.ToString();
    }

    public static string GetCellColor(this CellSelection cell)
    {
        return cell.GetForeColor().Value.ToString();
    }

    public static string? GetCellBgColor(this CellSelection cell)
    {
        var fill = cell.GetFill().Value;

        if (fill is PatternFill pattern)
        {
            // The colour is read from PatternColor, the first colour, where SetCellBgColor puts
            // the fill colour. Non-pattern fills return null.
            return pattern.PatternColor.ToString();
        }

        return null;
    }

    public static string GetCellBorderColor(this CellSelection cell)
    {
        // Only the left border's colour is read, which is enough after SetCellBorderColor because
        // it writes one colour to all outline sides.
        return cell.GetBorders().Left.Color.ToString();
    }
}
