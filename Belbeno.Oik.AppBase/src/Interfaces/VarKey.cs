using System.Globalization;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    public enum VarKeyType { Empty, UInt32, Guid, String, Tma,
        Uuid = Guid,
    }

    /// <summary>
    /// The key of a document factory, a document, an image...: a number, a Guid or a text. Its
    /// text form (SerializeToString) is read back by Deserialize: digits are a number, a Guid
    /// is a Guid, a TM address (channel:RTU:point, with its kind's prefix) is an address, anything
    /// else is a text.
    /// </summary>
    public sealed class VarKey : IEquatable<VarKey>
    {
        public static VarKey Empty { get; } = new VarKey();

        public VarKeyType Type { get; }
        public uint UInt32Value { get; }
        public Guid GuidValue { get; }
        public string StringValue { get; }
        public TmaStruct TmaValue { get; }

        private VarKey() { Type = VarKeyType.Empty; }

        public VarKey(uint value) { Type = VarKeyType.UInt32; UInt32Value = value; }
        public VarKey(int value) : this(checked((uint)value)) { }
        public VarKey(Guid value) { Type = VarKeyType.Guid; GuidValue = value; }

        public VarKey(TmaStruct value) { Type = VarKeyType.Tma; TmaValue = value; }
        public VarKey(TmAddr value) : this(TmaStruct.FromTmAddr(value)) { }

        public VarKey(string value)
        {
            if (string.IsNullOrEmpty(value)) { Type = VarKeyType.Empty; return; }
            Type = VarKeyType.String;
            StringValue = value;
        }

        public bool IsEmpty => Type == VarKeyType.Empty;

        public static VarKey NewGuid() => new VarKey(Guid.NewGuid());

        public static bool IsNull(VarKey key) => key == null || key.IsEmpty;

        public static bool Equals(VarKey a, VarKey b) => IsNull(a) ? IsNull(b) : a.Equals(b);

        /// <summary>A key from a number, a Guid, a text (its text form) or a key; false for anything else or null.</summary>
        public static bool TryCreate(object value, out VarKey result)
        {
            switch (value)
            {
                case VarKey key: result = key; return true;
                case uint u: result = new VarKey(u); return true;
                case int i when i >= 0: result = new VarKey(i); return true;
                case Guid g: result = new VarKey(g); return true;
                case string s: return TryDeserialize(s, out result, false);
                default: result = null; return false;
            }
        }

        /// <summary>Reads the text form; an empty text gives null when nullIfEmpty, else the empty key.</summary>
        public static VarKey Deserialize(string text, bool nullIfEmpty = false)
        {
            if (!TryDeserialize(text, out var result, nullIfEmpty)) throw new FormatException($"Not a key: '{text}'");
            return result;
        }

        public static bool TryDeserialize(string text, out VarKey result, bool nullIfEmpty)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                result = nullIfEmpty ? null : Empty;
                return text != null || nullIfEmpty;
            }
            text = text.Trim();
            if (uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var u)) result = new VarKey(u);
            else if (Guid.TryParse(text, out var g)) result = new VarKey(g);
            else if (TmaStruct.TryParse(TmaType.None, text, out var tma)) result = new VarKey(tma);
            else result = new VarKey(text);
            return true;
        }

        public string SerializeToString() => ToStringCore();

        public string AsString() => ToStringCore();

        /// <summary>The text form; withType puts the kind of the key and the separator before the value.</summary>
        public string ToStringCore(bool withType = false, char separator = ':')
        {
            string value;
            switch (Type)
            {
                case VarKeyType.UInt32: value = UInt32Value.ToString(CultureInfo.InvariantCulture); break;
                case VarKeyType.Guid: value = GuidValue.ToString("D"); break;
                case VarKeyType.String: value = StringValue; break;
                case VarKeyType.Tma: value = TmaValue.ToStringCore(true); break;
                default: value = ""; break;
            }
            return withType ? Type.ToString() + separator + value : value;
        }

        public override string ToString() => ToStringCore();

        /// <summary>The TM address this key holds; false for a key of another kind.</summary>
        public bool TryAsTma(out TmaStruct tma)
        {
            tma = TmaValue;
            return Type == VarKeyType.Tma;
        }


        public bool Equals(VarKey other) =>
            other is not null && Type == other.Type && UInt32Value == other.UInt32Value &&
            GuidValue == other.GuidValue && TmaValue.Equals(other.TmaValue) && string.Equals(StringValue, other.StringValue, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as VarKey);

        public override int GetHashCode() => HashCode.Combine(Type, UInt32Value, GuidValue, StringValue, TmaValue);
    }
}
