/*
 * Models a TM point address and converts it between the packed TMA integer, the display forms and
 * the URL form. TryParse accepts three text shapes and hands the three numbers to TryCreate for
 * the range checks. Parse wraps TryParse and throws on failure. Equality and hashing use the kind,
 * channel, RTU and point.
 */
using System.Globalization;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// The address of a TM point: its kind, channel, RTU and point. Short form "ch:rtu:point"; full
/// form with the kind's prefix ("#TC", "#TT", "#TI"), as the API reads and writes them.
/// </summary>
public class TmAddr : IEquatable<TmAddr>
{
    public TmType Type { get; }
    public int Ch { get; }
    public int Rtu { get; }
    public int Point { get; }

    public TmAddr(TmType type, int ch, int rtu, int point)
    {
        Type = type;
        Ch = ch;
        Rtu = rtu;
        Point = point;
    }

    /// <summary>
    /// Packs the channel into bits 24-31, the RTU into 16-23 and the point into 0-15: 1:2:3 gives
    /// 0x01020003 (16908291). The channel is not masked, so only 0..255 survives intact, and a
    /// channel of 128 or more makes the result negative.
    /// </summary>
    public static int EncodeTma(int ch, int rtu, int point) => unchecked((ch << 24) | ((rtu & 0xFF) << 16) | (point & 0xFFFF));

    /// <summary>
    /// Masks after each shift so the sign extension of a negative TMA is dropped: a channel of 200
    /// comes back as 200.
    /// </summary>
    public static TmAddr CreateFromTma(TmType type, int tma) =>
        new(type, (tma >> 24) & 0xFF, (tma >> 16) & 0xFF, tma & 0xFFFF);

    public int ToTma() => EncodeTma(Ch, Rtu, Point);

    /// <summary>
    /// Kinds other than status, analog and accum get no prefix, so ToString then gives the short
    /// form.
    /// </summary>
    public static string TypePrefix(TmType type) => type switch
    {
        TmType.Status => "#TC",
        TmType.Analog => "#TT",
        TmType.Accum => "#TI",
        _ => "",
    };

    public override string ToString() => $"{TypePrefix(Type)}{Ch}:{Rtu}:{Point}";

    public string ToShortString() => $"{Ch}:{Rtu}:{Point}";

    /// <summary>The form the client's own routes carry (/chart/{tmString}).</summary>
    public string ToUrlString() => $"{(int)Type}-{Ch}-{Rtu}-{Point}";

    /// <summary>The form the report parameters take: the TMA number.</summary>
    public string ToSqlTmaStr() => ToTma().ToString(CultureInfo.InvariantCulture);

    public static TmAddr Parse(string s, TmType type = TmType.Unknown)
    {
        if (!TryParse(s, out var tmAddr, type))
        {
            throw new FormatException($"Неверный ТМ-адрес: {s}");
        }
        return tmAddr;
    }

    /// <summary>
    /// Reads the full form, the short form (the kind then comes from <paramref name="type"/>) and
    /// the URL form "type-ch-rtu-point".
    /// </summary>
    public static bool TryParse(string s, out TmAddr tmAddr, TmType type = TmType.Unknown)
    {
        tmAddr = null;
        if (string.IsNullOrWhiteSpace(s))
        {
            return false;
        }
        var text = s.Trim();
        // Exactly four '-' parts means the URL form. Its own kind is used and the type argument is
        // not compared. NumberStyles.None accepts digits only, so a sign makes the parse fail.
        var urlParts = text.Split('-');
        if (urlParts.Length == 4)
        {
            if (!int.TryParse(urlParts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var t)) return false;
            return TryCreate((TmType)t, urlParts[1], urlParts[2], urlParts[3], out tmAddr);
        }
        if (text.StartsWith('#'))
        {
            text = text[1..];
        }
        var parsedType = TmType.Unknown;
        // A leading letter starts a two-letter kind prefix, matched case-insensitively; unknown
        // letters fail rather than fall through. A colon right after the prefix is dropped, so
        // "#TT1:2:3" and "TT:1:2:3" both read.
        if (text.Length >= 2 && char.IsLetter(text[0]))
        {
            parsedType = text[..2].ToUpperInvariant() switch
            {
                "TC" => TmType.Status,
                "TT" => TmType.Analog,
                "TI" => TmType.Accum,
                _ => TmType.Unknown,
            };
            if (parsedType == TmType.Unknown)
            {
                return false;
            }
            text = text[2..].TrimStart(':');
        }
        // A prefix that contradicts the requested kind fails; with no prefix the requested kind is
        // used, and it may be Unknown.
        if (parsedType != TmType.Unknown && type != TmType.Unknown && parsedType != type)
        {
            return false;
        }
        // ':' and '.' both separate, so "1.2.3" is accepted too.
        var parts = text.Split(':', '.');
        if (parts.Length != 3)
        {
            return false;
        }
        return TryCreate(parsedType != TmType.Unknown ? parsedType : type, parts[0], parts[1], parts[2], out tmAddr);
    }

    private static bool TryCreate(TmType type, string ch, string rtu, string point, out TmAddr tmAddr)
    {
        tmAddr = null;
        // Each part is trimmed, then must be plain digits within the widths EncodeTma packs (255,
        // 255, 65535), so every parsed address round-trips through the TMA.
        if (!int.TryParse(ch.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var c) || c > 255 ||
            !int.TryParse(rtu.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var r) || r > 255 ||
            !int.TryParse(point.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var p) || p > 65535)
        {
            return false;
        }
        tmAddr = new TmAddr(type, c, r, p);
        return true;
    }

    public bool Equals(TmAddr other) =>
        other is not null && Type == other.Type && Ch == other.Ch && Rtu == other.Rtu && Point == other.Point;

    public override bool Equals(object obj) => Equals(obj as TmAddr);

    /// <summary>
    /// Equal addresses share the kind and the TMA, so their hashes agree.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine((int)Type, ToTma());

    /// <summary>
    /// Two nulls are equal; a null and an address are not.
    /// </summary>
    public static bool operator ==(TmAddr a, TmAddr b) => a is null ? b is null : a.Equals(b);

    public static bool operator !=(TmAddr a, TmAddr b) => !(a == b);
}
