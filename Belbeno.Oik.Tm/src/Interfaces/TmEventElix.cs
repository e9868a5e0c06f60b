using System;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>
  /// Position of an event in the server's event log: R (record) and M (marker). Ordered by M,
  /// then by R. Sent as 16 bytes: R then M, little-endian.
  /// </summary>
  public class TmEventElix : IEquatable<TmEventElix>, IComparable<TmEventElix>
  {
    public ulong R { get; }
    public ulong M { get; }

    public TmEventElix(ulong r, ulong m)
    {
      R = r;
      M = m;
    }

    public static TmEventElix CreateFromByteArray(byte[] bytes)
    {
      if (bytes == null || bytes.Length < 16)
      {
        return null;
      }
      return new TmEventElix(BitConverter.ToUInt64(bytes, 0), BitConverter.ToUInt64(bytes, 8));
    }

    public byte[] ToByteArray()
    {
      var bytes = new byte[16];
      BitConverter.TryWriteBytes(bytes.AsSpan(0, 8), R);
      BitConverter.TryWriteBytes(bytes.AsSpan(8, 8), M);
      return bytes;
    }

    public int CompareTo(TmEventElix other)
    {
      if (other is null) return 1;
      var byM = M.CompareTo(other.M);
      return byM != 0 ? byM : R.CompareTo(other.R);
    }

    public bool Equals(TmEventElix other) => other is not null && R == other.R && M == other.M;

    public override bool Equals(object obj) => Equals(obj as TmEventElix);

    public override int GetHashCode() => HashCode.Combine(R, M);

    public override string ToString() => $"{R:X16}{M:X16}";
  }
}
