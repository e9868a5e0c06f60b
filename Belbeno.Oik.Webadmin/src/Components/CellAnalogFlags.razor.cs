/*
 * Renders the flag icons for an analog value's grid cell. An always-active TM-provider pseudo-flag
 * icon comes first when HasTmProvider is set. It is followed by one TmAnalogFlagIcon for each flag
 * in a fixed list that is also set in Flags, in list order.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Components
{
    public class CellAnalogFlags : ComponentBase
    {
        // Флаги флаги к выводу
        private static readonly List<TmFlags> FlagsToDisplay = new() {
            TmFlags.SigAlarm,
            TmFlags.Quest,
            TmFlags.EntryAdded,
            TmFlags.ParamEdited,
            TmFlags.Blocked,
            TmFlags.NotTransmitted,
            TmFlags.Manual,
            TmFlags.DspControl,
            TmFlags.DispFrz,
            TmFlags.LimitDev,
            TmFlags.ArchiveFrz
        };


        #region Parameters
        /// <summary>
        /// Флаги
        /// </summary>
        [Parameter, EditorRequired]
        public TmFlags Flags { get; set; }

        /// <summary>
        /// Признак наличия ТМ-провайдера
        /// </summary>
        [Parameter, EditorRequired]
        public bool HasTmProvider { get; set; } = false;
        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "space-x-1");

            if (HasTmProvider)
            {
                builder.OpenComponent<PseudoFlagIcon>(2);
                builder.AddAttribute(3, "Flag", PseudoFlags.HasTmProviders);
                builder.AddAttribute(4, "IsActive", true);
                builder.CloseComponent();
            }

            // HasFlag is true only when all bits of f are set in Flags. For example, Flags =
            // Manual | Blocked renders Blocked then Manual, following the list and not the bit
            // order.
            foreach (var flag in FlagsToDisplay.Where(f => Flags.HasFlag(f)))
            {
                // The sequence numbers repeat on each pass of the loop, so without keys the icons
                // are matched by position between renders.
                builder.OpenComponent<TmAnalogFlagIcon>(5);
                builder.AddAttribute(6, "Flag", flag);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
