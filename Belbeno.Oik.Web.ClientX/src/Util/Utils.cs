/*
 * Small helpers for the client: degree-based trigonometry and angle normalising, random
 * identifiers, parsing of calculation-script calls, page paths for documents, and the CSS classes,
 * localized names and icon names of importance levels and tag flags. The classes hold no state.
 * Every method works only from its arguments, except the random string, which draws from the
 * shared Random. The flag lookups are layered. The status and analog methods answer their own
 * level and script-control flags and hand every other flag to the shared tag lookups. The
 * accumulator methods use the shared lookups directly.
 */
using System.Globalization;
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Util;

public static class MathUtil
{
    public static float DegreeToRad(float degree) => degree * MathF.PI / 180f;

    public static float RadToDegree(float rad) => rad * 180f / MathF.PI;

    /// <summary>Sine of an angle in degrees.</summary>
    public static float Sin(float degree) => MathF.Sin(DegreeToRad(degree));

    /// <summary>Cosine of an angle in degrees.</summary>
    public static float Cos(float degree) => MathF.Cos(DegreeToRad(degree));

    /// <summary>The angle brought into [0, 360).</summary>
    public static float NormalizeDegree(float degree)
    {
        // The C# remainder keeps the sign of the dividend, so -90 % 360 is -90, and adding 360
        // gives 270.
        var result = degree % 360f;
        return result < 0 ? result + 360f : result;
    }

    /// <summary>The clockwise sweep from <paramref name="start"/> to <paramref name="end"/>, in (0, 360].</summary>
    public static float GetSweepAngleDegrees(float start, float end)
    {
        // Start 350, end 10: NormalizeDegree(-340) gives 20, the short clockwise way across 0.
        var sweep = NormalizeDegree(end - start);
        // Equal angles give 0, which is taken as a full circle, so start 30 and end 30 sweep 360.
        return sweep == 0 ? 360f : sweep;
    }
}

public static class StringUtil
{
    /// <summary>
    /// Lowercase Latin letters and digits, 36 characters; each position is picked on its own and
    /// uniformly.
    /// </summary>
    private const string Chars = "abcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// Length 0 gives an empty string, and a negative length makes Enumerable.Range throw.
    /// </summary>
    public static string GenerateRandomString(int length) =>
        new(Enumerable.Range(0, length).Select(_ => Chars[Random.Shared.Next(Chars.Length)]).ToArray());
}

public static class CalcScriptUtil
{
    /// <summary>
    /// Splits "name(arg1, 'text', 2.5)" into the name and its arguments: quoted texts as strings,
    /// true/false as booleans, numbers as doubles, anything else as its text. No brackets: no
    /// arguments.
    /// </summary>
    public static (string, List<object>) SplitFunctionArguments(string functionInfo)
    {
        var args = new List<object>();
        // Null input is treated as empty, giving an empty name and no arguments.
        var text = functionInfo?.Trim() ?? string.Empty;
        var open = text.IndexOf('(');
        if (open < 0)
        {
            return (text, args);
        }
        var name = text[..open].Trim();
        // LastIndexOf keeps brackets nested in the arguments inside the inner text. A missing
        // closing bracket, or one before the opening bracket, makes the inner text run to the end.
        var close = text.LastIndexOf(')');
        var inner = close > open ? text[(open + 1)..close] : text[(open + 1)..];

        var current = new System.Text.StringBuilder();
        // While inside quoted text this holds the opening quote character, and only that same
        // character closes it, so an apostrophe inside double quotes is kept.
        char? quote = null;
        // Marks the current argument as quoted, so Flush adds it verbatim as a string, with its
        // spaces, and skips type parsing.
        var wasQuoted = false;
        void Flush()
        {
            var item = current.ToString();
            current.Clear();
            if (wasQuoted)
            {
                args.Add(item);
            }
            else
            {
                item = item.Trim();
                // Blank unquoted pieces, as in "f()" or "f(a,,b)", add nothing, while a quoted ''
                // still adds an empty argument.
                if (item.Length == 0) return;
                // bool.TryParse ignores case. Numbers use the invariant culture, so 2.5 needs a
                // dot whatever the locale, and 1e3 gives 1000.
                if (bool.TryParse(item, out var b)) args.Add(b);
                else if (double.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) args.Add(d);
                else args.Add(item);
            }
            wasQuoted = false;
        }
        // Commas inside quotes don't split: "f(a, 'x,y', 2.5, TRUE)" gives name f and arguments
        // "a", "x,y", 2.5 and true.
        foreach (var c in inner)
        {
            if (quote is not null)
            {
                if (c == quote) quote = null;
                else current.Append(c);
            }
            else if (c is '\'' or '"')
            {
                quote = c;
                wasQuoted = true;
                // Text before an opening quote is dropped: "x'ab'" yields just ab.
                current.Clear();
            }
            else if (c == ',')
            {
                Flush();
            }
            else if (!wasQuoted)
            {
                // After a closing quote, the characters up to the next comma are ignored, so 'ab'
                // c gives ab.
                current.Append(c);
            }
        }
        // The last argument has no comma after it, so this flush adds it. An unclosed quote still
        // yields its text so far: "f('ab" gives ab.
        Flush();
        return (name, args);
    }
}

public static class DocumentUtil
{
    /// <summary>The client's page of a document; empty for a kind it has no page for.</summary>
    public static string GetUri(DocumentType type, Guid id) => type switch
    {
        DocumentType.Scheme => $"/scheme/{id}",
        DocumentType.CimScheme => $"/cim/{id}",
        DocumentType.Svg => $"/svg/{id}",
        DocumentType.Pdf => $"/pdf/{id}",
        DocumentType.Report => $"/report/{id}",
        DocumentType.ExcelDashboard => $"/excel/{id}",
        _ => string.Empty,
    };
}

public static class TmUtil
{
    /// <summary>The background class of an importance (0 least important, 3 most).</summary>
    public static string GetTmImportanceClass(int? importance) => importance switch
    {
        0 => "!bg-green-500",
        1 => "!bg-blue-500",
        2 => "!bg-yellow-500",
        3 => "!bg-red-500",
        _ => "",
    };

    /// <summary>
    /// Uses the same levels as the background class, one shade darker on hover. The ! prefix makes
    /// each Tailwind utility important.
    /// </summary>
    public static string GetTmImportanceHoverDarkerClass(int? importance) => importance switch
    {
        0 => "hover:!bg-green-600",
        1 => "hover:!bg-blue-600",
        2 => "hover:!bg-yellow-600",
        3 => "hover:!bg-red-600",
        _ => "",
    };

    /// <summary>
    /// Unlike the class lookups, this takes a non-null level; a level outside 0 to 3 gives an empty
    /// name.
    /// </summary>
    public static string ImportanceToName(int importance) => importance switch
    {
        0 => L.TmEventImp_0,
        1 => L.TmEventImp_1,
        2 => L.TmEventImp_2,
        3 => L.TmEventImp_3,
        _ => string.Empty,
    };

    /// <summary>Splits comma-joined addresses into the statuses' and analogs' short forms.</summary>
    public static (List<string>, List<string>) TmAddrListStringToArrays(string? tmAddrList)
    {
        var statuses = new List<string>();
        var analogs = new List<string>();
        // Entries are trimmed and blank ones dropped. Entries that don't parse, or whose type is
        // neither status nor analog, are skipped silently. Order and duplicates are kept.
        foreach (var item in (tmAddrList ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (!TmAddr.TryParse(item, out var tmAddr)) continue;
            switch (tmAddr.Type)
            {
                case TmType.Status:
                    statuses.Add(tmAddr.ToShortString());
                    break;
                case TmType.Analog:
                    analogs.Add(tmAddr.ToShortString());
                    break;
            }
        }
        return (statuses, analogs);
    }

    /// <summary>
    /// Titles shared by all tag kinds; any value not listed here gives an empty string.
    /// </summary>
    private static string GetTmTagFlagTitle(TmFlags flag) => flag switch
    {
        TmFlags.Unreliable => L.TmTag_Flag_Unreliable,
        TmFlags.Invalid => L.TmTag_Flag_Invalid,
        TmFlags.Abnormal => L.TmTag_Flag_Abnormal,
        TmFlags.ManuallyBlocked => L.TmTag_Flag_ManuallyBlocked,
        TmFlags.ManuallySet => L.TmTag_Flag_ManuallySet,
        TmFlags.Requested => L.TmTag_Flag_Requested,
        TmFlags.ResChannel => L.TmTag_Flag_ResChannel,
        TmFlags.Unacked => L.TmTag_Flag_Unacked,
        TmFlags.TmCtrlPresent => L.TmTag_Flag_TmCtrlPresent,
        _ => string.Empty,
    };

    /// <summary>
    /// TmCtrlPresent has a title above but no icon here, so it gives an empty string.
    /// </summary>
    private static string GetTmTagFlagIcon(TmFlags flag) => flag switch
    {
        TmFlags.Unreliable => "Nt",
        TmFlags.Invalid => "Iv",
        TmFlags.Abnormal => "Abnormal",
        TmFlags.ManuallyBlocked => "ManuallyBlocked",
        TmFlags.ManuallySet => "ManuallySet",
        TmFlags.Requested => "Requested",
        TmFlags.ResChannel => "ResChannel",
        _ => string.Empty,
    };

    /// <summary>
    /// Levels and StatusAps get status-specific titles, and every other flag falls through to the
    /// shared titles.
    /// </summary>
    public static string GetTmStatusFlagTitle(TmFlags flag) => flag switch
    {
        TmFlags.LevelA => L.TmTag_Flag_LevelA,
        TmFlags.LevelB => L.TmTag_Flag_LevelB,
        TmFlags.LevelC => L.TmTag_Flag_LevelC,
        TmFlags.LevelD => L.TmTag_Flag_LevelD,
        TmFlags.StatusAps => L.TmTag_Flag_StatusAps,
        _ => GetTmTagFlagTitle(flag),
    };

    public static string GetTmStatusFlagIcon(TmFlags flag) => flag switch
    {
        TmFlags.LevelA => "Status1",
        TmFlags.LevelB => "Status2",
        TmFlags.LevelC => "Status3",
        TmFlags.LevelD => "Status4",
        _ => GetTmTagFlagIcon(flag),
    };

    /// <summary>
    /// The same flag values read differently for an analog: StatusAps is titled as having
    /// teleregulation.
    /// </summary>
    public static string GetTmAnalogFlagTitle(TmFlags flag) => flag switch
    {
        TmFlags.LevelA => L.TmAnalog_Flag_LevelA,
        TmFlags.LevelB => L.TmAnalog_Flag_LevelB,
        TmFlags.LevelC => L.TmAnalog_Flag_LevelC,
        TmFlags.LevelD => L.TmAnalog_Flag_LevelD,
        TmFlags.StatusAps => L.TmTag_Flag_HasTeleregulation,
        _ => GetTmTagFlagTitle(flag),
    };

    public static string GetTmAnalogFlagIcon(TmFlags flag) => flag switch
    {
        TmFlags.LevelA => "Analog1",
        TmFlags.LevelB => "Analog2",
        TmFlags.LevelC => "Analog3",
        TmFlags.LevelD => "Analog4",
        _ => GetTmTagFlagIcon(flag),
    };

    /// <summary>
    /// Accumulators get no level titles or icons of their own, so a level flag gives an empty
    /// string for them.
    /// </summary>
    public static string GetTmAccumFlagTitle(TmFlags flag) => GetTmTagFlagTitle(flag);

    public static string GetTmAccumFlagIcon(TmFlags flag) => GetTmTagFlagIcon(flag);
}
