/*
 * A presentation item whose integer Id packs a pair of WPF alignments, with static helpers that
 * pack and unpack them and properties that read them back from Id.
 */
using System.Windows;

using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Map.Misc {
    internal class BoxSpot : PresentationItemWithId {
        public static int GenerateId(HorizontalAlignment ha, VerticalAlignment va) {
            // Horizontal goes into bits 8 to 15 and vertical into bits 0 to 7. For example, Center
            // (1) with Bottom (2) gives (1<<8)|2 = 258, and decoding 258 yields Center and Bottom
            // again.
            return ((ushort)ha << 0x08) | ((ushort)va << 0x00);
        }

        public static HorizontalAlignment ToHorizontalAlignment(int id) {
            return (HorizontalAlignment)((id >> 0x08) & 0xFF);
        }

        public static VerticalAlignment ToVerticalAlignment(int id) {
            return (VerticalAlignment)((id >> 0x00) & 0xFF);
        }

        public HorizontalAlignment HorizontalAlignment {
            get { return ToHorizontalAlignment(Id); }
        }

        public VerticalAlignment VerticalAlignment {
            get { return ToVerticalAlignment(Id); }
        }

        public BoxSpot(int id)
            : base(id) {
        }
    }
}
