using System.Buffers.Binary;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Pending: TmStatus.UpdateValueFromDatagram, which the topology service's TmWorker calls on each
    /// status relay datagram. TmStatus is not partial, so it stands here until it moves into TmStatus.
    /// </summary>
    public static class TmStatusDatagramExtensions
    {
        /// <summary>
        /// Takes the value from a "CM" status datagram (type 0x8100): "CM", int32 index, uint16 type,
        /// uint16 ch, rtu, point, uint16 status, uint16 s2, uint32 flags.
        /// </summary>
        public static void UpdateValueFromDatagram(this TmStatus tmStatus, ReadOnlySpan<byte> datagram)
        {
            tmStatus.Status = BinaryPrimitives.ReadUInt16LittleEndian(datagram[14..]);
            tmStatus.S2Flags = (TmS2Flags)BinaryPrimitives.ReadUInt16LittleEndian(datagram[16..]);
            tmStatus.Flags = (TmFlags)BinaryPrimitives.ReadUInt32LittleEndian(datagram[18..]);
            tmStatus.IsInit = true;
        }
    }
}
