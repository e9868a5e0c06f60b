/*
 * A placard kind with a name, an action, a priority and optional icon bytes. The three Is flags
 * each compare Action, so at most one of them is true.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.DataServices
{
    public class PlacardType
    {
        /// <summary>
        /// Upper limits on icon size, kept as float constants.
        /// </summary>
        public const float MaxIconWidth = 200;
        public const float MaxIconHeight = 80;

        public int Id { get; set; }

        public string Name { get; set; }

        public PlacardAction Action { get; set; }

        public byte[] Icon { get; set; }

        public int Priority { get; set; }

        public bool IsGround => Action == PlacardAction.Ground;

        public bool IsGap => Action == PlacardAction.Gap;

        public bool IsGenerator => Action == PlacardAction.Generator;

        /// <summary>
        /// False for both a null array and a zero-length array.
        /// </summary>
        public bool HasIcon => Icon != null && Icon.Length > 0;
    }
}
