/*
 * Checked when the byte at ByteIndex in the user's extended rights array is non-zero. ByteIndex
 * must lie within that array.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public class ExtendedAccessRightItem : IAccessRightsItem
    {
        public SecurityDataExtended SecurityData { get; set; } = null!;

        public required string Text { get; init; } = string.Empty;

        public int ByteIndex { get; set; }

        public List<IAccessRightsItem>? Children { get; set; }

        public bool IsChecked => SecurityData.ExtendedUserData.Rights[ByteIndex] != 0;
    }
}
