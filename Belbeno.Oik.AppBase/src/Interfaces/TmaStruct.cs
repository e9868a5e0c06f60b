using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    /// <summary>The kind of a TM address; the same numbers as Tm's TmType.</summary>
    public enum TmaType
    {
        Unknown = 0,
        None = 0,
        Status = 1,
        Analog = 2,
        Accum = 3,
        Tm = Status,
        A = Analog,
        Pa = Analog,
        Tit = Analog,
        Ts = Status,
        AnaRealValue = Analog,
    }

    /// <summary>
    /// A TM address (channel:RTU:point) with its kind, as a value: what the address editors,
    /// the clipboard and the widget keys carry. The text form is Tm's ("ТС #1:2:3" style with the
    /// kind's prefix, or plain "1:2:3"); the SQL form is the encoded integer.
    /// </summary>
    public partial struct TmaStruct
    {
        public TmaStruct(TmaType type) : this(type, 0, 0, 0) { }

        public TmaStruct(TmaType type, int ch, int rtu, int point)
        {
            Type = type;
            Ch = ch;
            Rtu = rtu;
            Point = point;
        }

        public TmaType Type { get; set; }
        public int Ch { get; set; }
        public int Rtu { get; set; }
        public int Point { get; set; }

        /// <summary>A real address: the RTU and the point are counted from 1.</summary>
        public bool IsValid() =>
            Ch >= 0 && Ch <= TmAddr.MaxCh && Rtu >= 1 && Rtu <= TmAddr.MaxRtu && Point >= 1 && Point <= TmAddr.MaxPoint;

        public TmAddr ToTmAddr() => new TmAddr((TmType)(int)Type, Ch, Rtu, Point);

        public int ToSqlTma() => ToTmAddr().ToSqlTma();

        public static TmaStruct FromTmAddr(TmAddr tmAddr) =>
            tmAddr == null ? new TmaStruct(TmaType.None) : new TmaStruct((TmaType)(int)tmAddr.Type, tmAddr.Ch, tmAddr.Rtu, tmAddr.Point);

        /// <summary>The address from its SQL (encoded integer) form.</summary>
        public static TmaStruct CreateFromSqlValue(TmaType type, int value) => FromTmAddr(new TmAddr((TmType)(int)type, value));

        public static TmaStruct CreateFromSqlValue(TmaType type, uint value) => FromTmAddr(new TmAddr((TmType)(int)type, value));

        /// <summary>The text form: with the kind's prefix when includeTmAddr, else channel:RTU:point; empty for an invalid address.</summary>
        public string ToStringCore(bool includeTmAddr = false)
        {
            if (!IsValid()) return string.Empty;
            return includeTmAddr ? ToTmAddr().ToString() : $"{Ch}:{Rtu}:{Point}";
        }

        public override string ToString() => ToStringCore(true);

        /// <summary>Reads a text address; a kind in the text must agree with type unless type is None.</summary>
        public static bool TryParse(TmaType type, string text, out TmaStruct result)
        {
            result = new TmaStruct(type);
            if (string.IsNullOrWhiteSpace(text) || !TmAddr.TryParse(text.Trim(), out var tmAddr, (TmType)(int)type)) return false;
            var parsed = FromTmAddr(tmAddr);
            if (type != TmaType.None)
            {
                if (parsed.Type != TmaType.None && parsed.Type != type) return false;
                parsed.Type = type;
            }
            if (!parsed.IsValid()) return false;
            result = parsed;
            return true;
        }

        /// <summary>A text address of any kind.</summary>
        public static bool TryParse(string text, out TmaStruct result) => TryParse(TmaType.None, text, out result);

        /// <summary>What the user typed in an address box: as TryParse.</summary>
        public static bool TryParseInput(TmaType type, string text, out TmaStruct result) => TryParse(type, text, out result);

        public static bool ValidateText(TmaType type, string text) => TryParse(type, text, out _);
    }
}
