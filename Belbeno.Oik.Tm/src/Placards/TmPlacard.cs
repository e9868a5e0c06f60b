/*
 * Data classes for placard types and for placards placed on objects of a scheme; a placard names
 * its type both by TypeId and by an optional Type object, and the type's Action alone drives the
 * IsGround and IsGap checks.
 */
using System;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Тип плаката (oik_placards_types).
    /// </summary>
    public class TmPlacardType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public TmPlacardAction Action { get; set; }
        public byte[] Icon { get; set; }

        /// <summary>
        /// IsGround and IsGap only compare Action, so at most one of them is true, and both are
        /// false for any other action.
        /// </summary>
        public bool IsGround => Action == TmPlacardAction.Ground;
        public bool IsGap => Action == TmPlacardAction.Gap;
    }

    /// <summary>
    /// Плакат, установленный на объект схемы (oik_placards_active).
    /// </summary>
    public class TmPlacard
    {
        public Guid Id { get; set; }
        public int TypeId { get; set; }
        /// <summary>
        /// Type is a separate settable reference, so nothing here keeps it matching TypeId.
        /// </summary>
        public TmPlacardType Type { get; set; }
        public DateTime CreatedTime { get; set; }
        public string Operator { get; set; }
        public int? Index { get; set; }
        public string Comment { get; set; }
        public Tob Tob { get; set; }
        public float Scale { get; set; }
        public TmPlacardPosition Position { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public string EquipmentName { get; set; }
        /// <summary>Не плакат, а разрешённое место установки ПЗ.</summary>
        public bool IsPseudoPlacardPermittedGround { get; set; }
    }
}
