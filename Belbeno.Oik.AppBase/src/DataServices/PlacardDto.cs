/*
 * One placard, with its type number, creation time, operator, comment, and the Tob triple it
 * refers to. It also holds how it is drawn, through scale, position and x and y offsets.
 */
using AppBaseNs.Interfaces;
using System;

namespace AppBaseNs.DataServices
{
    public class PlacardDto
    {
        public Guid Id { get; set; }

        public int TypeId { get; set; }

        public DateTime CreatedTime { get; set; }

        public string Operator { get; set; }

        /// <summary>
        /// Index is nullable, so a placard may have none.
        /// </summary>
        public int? Index { get; set; }

        public string Comment { get; set; }

        public int TobScheme { get; set; }

        public int TobType { get; set; }

        public int TobObject { get; set; }

        public float Scale { get; set; }

        public PlacardPosition Position { get; set; }

        public int OffsetX { get; set; }

        public int OffsetY { get; set; }

        public string EquipmentName { get; set; }
    }
}
