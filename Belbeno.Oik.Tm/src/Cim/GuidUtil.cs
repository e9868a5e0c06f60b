/*
 * Packs a scheme number and an object number into a Guid and unpacks them, so that scheme objects
 * and whole schemes can serve as CIM identifiers. Decoding accepts only Guids that carry the
 * marker byte, the expected scope and a zero tail.
 */
using System;

namespace Belbeno.Oik.Tm.Utils
{
    /// <summary>
    /// Идентификаторы объектов модели CIM, построенные из адреса объекта схемы.
    /// Байты идентификатора: 0..3 - схема, 4..7 - объект, 8 - метка, 9 - область (CimGuidScope),
    /// остальные нулевые. Оборудование - область 7, подстанция (схема целиком) - область 3.
    /// </summary>
    public static class GuidUtil
    {
        private const byte Marker = 0xC1;
        private const byte ScopeSubstation = 3;
        private const byte ScopeEquipment = 7;

        public static Guid EncodeCimEquipment(int scheme, int obj) => Encode(ScopeEquipment, (uint)scheme, obj);

        /// <summary>
        /// The object bytes stay zero for a whole scheme.
        /// </summary>
        public static Guid EncodeCimSubstation(int scheme) => Encode(ScopeSubstation, (uint)scheme, 0);

        public static bool TryDecodeCimEquipment(Guid id, out uint scheme, out int obj) =>
            TryDecode(id, ScopeEquipment, out scheme, out obj);

        /// <summary>
        /// The object bytes are read here but not checked.
        /// </summary>
        public static bool TryDecodeCimSubstation(Guid id, out uint scheme) =>
            TryDecode(id, ScopeSubstation, out scheme, out _);

        private static Guid Encode(byte scope, uint scheme, int obj)
        {
            var bytes = new byte[16];
            // BitConverter writes in machine byte order, and new Guid(byte[]) with ToByteArray
            // gives back the same bytes, so encoding and decoding on one machine round-trip:
            // EncodeCimEquipment(5, 12) decodes to scheme 5, object 12.
            BitConverter.TryWriteBytes(bytes.AsSpan(0, 4), scheme);
            BitConverter.TryWriteBytes(bytes.AsSpan(4, 4), obj);
            bytes[8] = Marker;
            bytes[9] = scope;
            return new Guid(bytes);
        }

        private static bool TryDecode(Guid id, byte scope, out uint scheme, out int obj)
        {
            var bytes = id.ToByteArray();
            // The outputs are zeroed first so that they are defined on every failure path.
            scheme = 0;
            obj = 0;
            if (bytes[8] != Marker || bytes[9] != scope)
            {
                return false;
            }
            // Any non-zero byte after the scope byte rejects the Guid. A Guid that matches bytes 8
            // and 9 by chance is still refused unless its last six bytes are zero.
            for (var i = 10; i < 16; i++)
            {
                if (bytes[i] != 0)
                {
                    return false;
                }
            }
            scheme = BitConverter.ToUInt32(bytes, 0);
            obj = BitConverter.ToInt32(bytes, 4);
            return true;
        }
    }
}
