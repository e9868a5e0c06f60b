using System;
using System.Globalization;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Address of a TM point: type, channel, RTU and point. Printed as "#TC1:2:3" (status),
  /// "#TT1:2:3" (analog), "#TI1:2:3" (accum), "1:2:3" when the type is unknown.
  /// TMA packs channel, RTU and point into one int: ch &lt;&lt; 24 | rtu &lt;&lt; 16 | point.
  /// </summary>
  public partial class TmAddr : IEquatable<TmAddr>
  {
    public const int MaxCh = 255;
    public const int MaxRtu = 255;
    public const int MaxPoint = 65535;

    public TmType Type { get; set; }
    public int Ch { get; set; }
    public int Rtu { get; set; }
    public int Point { get; set; }

    public TmAddr()
    {
    }

    public TmAddr(int ch, int rtu, int point)
      : this(TmType.Unknown, ch, rtu, point)
    {
    }

    public TmAddr(TmType type, int ch, int rtu, int point)
    {
      Type = type;
      Ch = ch;
      Rtu = rtu;
      Point = point;
    }

    public TmAddr(TmType type, int tma)
    {
      Type = type;
      DecodeTma(tma, out int ch, out int rtu, out int point);
      Ch = ch;
      Rtu = rtu;
      Point = point;
    }

    public TmAddr(TmType type, uint tma)
      : this(type, unchecked((int)tma))
    {
    }

    public static int EncodeTma(int ch, int rtu, int point)
    {
      return unchecked((ch << 24) | ((rtu & 0xFF) << 16) | (point & 0xFFFF));
    }

    public static void DecodeTma(int tma, out int ch, out int rtu, out int point)
    {
      ch = (tma >> 24) & 0xFF;
      rtu = (tma >> 16) & 0xFF;
      point = tma & 0xFFFF;
    }

    public static void DecodeTma(int tma, out ushort ch, out ushort rtu, out ushort point)
    {
      DecodeTma(tma, out int c, out int r, out int p);
      ch = (ushort)c;
      rtu = (ushort)r;
      point = (ushort)p;
    }

    public static TmAddr CreateFromTma(TmType tmType, int tma) => new TmAddr(tmType, tma);

    public static TmAddr CreateFromTma(TmType tmType, uint tma) => new TmAddr(tmType, tma);

    public static TmAddr CreateFromTma(TmType tmType, long tma) => new TmAddr(tmType, unchecked((int)tma));

    /// <summary>
    /// Builds an address from its three numeric parts as text; null when one does not parse or
    /// is out of range.
    /// </summary>
    public static TmAddr Create(TmType type, string ch, string rtu, string point)
    {
      if (!int.TryParse(ch, NumberStyles.None, CultureInfo.InvariantCulture, out var c) ||
          !int.TryParse(rtu, NumberStyles.None, CultureInfo.InvariantCulture, out var r) ||
          !int.TryParse(point, NumberStyles.None, CultureInfo.InvariantCulture, out var p) ||
          !IsInRange(c, r, p))
      {
        return null;
      }
      return new TmAddr(type, c, r, p);
    }

    public int ToTma() => EncodeTma(Ch, Rtu, Point);

    public int ToSqlTma() => ToTma();

    public uint ToInteger() => unchecked((uint)ToTma());

    /// <summary>TMA with the type in the upper 32 bits.</summary>
    public long ToFullTma() => ((long)(int)Type << 32) | (uint)ToTma();

    public (int, int, int) GetTuple() => (Ch, Rtu, Point);

    public (short, short, short) GetTupleShort() => ((short)Ch, (short)Rtu, unchecked((short)Point));

    public bool Equals(int ch, int rtu, int point) => Ch == ch && Rtu == rtu && Point == point;

    public bool Equals(TmAddr other)
    {
      if (other is null) return false;
      return Type == other.Type && Ch == other.Ch && Rtu == other.Rtu && Point == other.Point;
    }

    public override bool Equals(object obj) => Equals(obj as TmAddr);

    public override int GetHashCode() => HashCode.Combine((int)Type, ToTma());

    public static bool operator ==(TmAddr a, TmAddr b) => a is null ? b is null : a.Equals(b);

    public static bool operator !=(TmAddr a, TmAddr b) => !(a == b);

    public static string TypePrefix(TmType type) => type switch
    {
      TmType.Status => "#TC",
      TmType.Analog => "#TT",
      TmType.Accum => "#TI",
      _ => "",
    };

    public override string ToString() => $"{TypePrefix(Type)}{Ch}:{Rtu}:{Point}";

    /// <summary>The address without the type prefix, "ch:rtu:point".</summary>
    public string ToShortString() => $"{Ch}:{Rtu}:{Point}";

    public static TmAddr Parse(string s, TmType type = TmType.Unknown)
    {
      if (!TryParse(s, out var tmAddr, type))
      {
        throw new FormatException($"Неверный ТМ-адрес: {s}");
      }
      return tmAddr;
    }

    /// <summary>
    /// Reads "#TC1:2:3", "#TT1:2:3", "#TI1:2:3" (also "TC1.2.3", "#TT:1:2:3", "1:2:3"). A prefix
    /// sets the type; when a type is asked for, a prefix of another type is rejected. Without a
    /// prefix the asked type is taken.
    /// </summary>
    public static bool TryParse(string s, out TmAddr tmAddr, TmType type = TmType.Unknown)
    {
      tmAddr = null;
      if (string.IsNullOrWhiteSpace(s))
      {
        return false;
      }
      var text = s.Trim();
      if (text.StartsWith('#'))
      {
        text = text.Substring(1);
      }
      var parsedType = TmType.Unknown;
      if (text.Length >= 2 && char.IsLetter(text[0]))
      {
        var prefix = text.Substring(0, 2).ToUpperInvariant();
        parsedType = prefix switch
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
        text = text.Substring(2).TrimStart(':');
      }
      if (parsedType != TmType.Unknown && type != TmType.Unknown && parsedType != type)
      {
        return false;
      }
      var parts = text.Split(':', '.');
      if (parts.Length != 3)
      {
        return false;
      }
      tmAddr = Create(parsedType != TmType.Unknown ? parsedType : type, parts[0].Trim(), parts[1].Trim(), parts[2].Trim());
      return tmAddr != null;
    }

    private static bool IsInRange(int ch, int rtu, int point)
    {
      return ch >= 0 && ch <= MaxCh && rtu >= 0 && rtu <= MaxRtu && point >= 0 && point <= MaxPoint;
    }
  }
}
