/*
 * Renders the flag icons for a status (telesignal) value's grid cell. An always-active TM-provider
 * pseudo-flag icon comes first when HasTmProvider is set. It is followed by one TmStatusFlagIcon
 * per listed flag that is set in Flags. Four of those flags also get a custom name looked up on
 * the TmStatus parameter.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Components
{
    public class CellStatusFlags : ComponentBase
    {
        // Флаги флаги к выводу
        private static readonly List<TmFlags> FlagsToDisplay = new() {
            TmFlags.NaN, 
            TmFlags.SigAlarm,
            TmFlags.Quest,
            TmFlags.EntryAdded, 
            TmFlags.ParamEdited,
            TmFlags.Blocked,
            TmFlags.NotTransmitted,
            TmFlags.CustomFlag1,
            TmFlags.DspControl,
            TmFlags.DispFrz,
            TmFlags.LimitDev,
            TmFlags.ArchiveFrz
        };


        #region Parameters
        /// <summary>
        /// Статус телесигнала
        /// </summary>
        [Parameter, EditorRequired]
        public TmStatus TmStatus { get; set; }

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

            foreach (var flag in FlagsToDisplay.Where(f => Flags.HasFlag(f)))
            {
                builder.OpenComponent<TmStatusFlagIcon>(5);
                builder.AddAttribute(6, "Flag", flag);
                // CustomName is null for every flag except the four handled by GetCustomName.
                builder.AddAttribute(7, "CustomName", GetCustomName(flag));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Only DspControl, DispFrz, LimitDev and ArchiveFrz are resolved through
        /// TmStatus.GetCustomFlagName. For example, DispFrz asks TmStatus for its name, while
        /// Blocked returns null without touching TmStatus.
        /// </summary>
        private string? GetCustomName(TmFlags flag)
        {
            switch (flag)
            {
                case TmFlags.DspControl:
                case TmFlags.DispFrz:
                case TmFlags.LimitDev:
                case TmFlags.ArchiveFrz:
                    return TmStatus.GetCustomFlagName(flag);
            }

            return null;
        }
    }
}
