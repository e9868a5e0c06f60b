/*
 * Checked when Mask and the effective mask share a set bit. For example, Mask 0x4 and
 * EffectiveMask 0x6 give 0x4, which is checked. A null Mask gives unchecked.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public class BasicAccessRightItem : IAccessRightsItem
    {
        public required string Text { get; init; } = string.Empty;

        public SecurityData SecurityData { get; set; } = null!;

        public uint? Mask { get; set; }

        public List<IAccessRightsItem>? Children { get; set; }

        public bool IsChecked => ((Mask & SecurityData.EffectiveMask) ?? 0) != 0;
    }
}
