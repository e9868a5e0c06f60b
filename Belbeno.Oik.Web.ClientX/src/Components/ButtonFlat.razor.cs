/*
 * Backs a flat button that wraps child content and captures every attribute the parent passes that
 * matches no parameter. A caller-supplied "class" value is read out as text.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components
{
    [Authorize]
    public partial class ButtonFlat
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; } = null!;

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        /// <summary>
        /// Returns empty when no attributes were captured or none is keyed "class". Otherwise the
        /// value's ToString is used, so class="wide" yields "wide".
        /// </summary>
        private string ExtraClasses
        {
            get
            {
                if (!(AdditionalAttributes?.TryGetValue("class", out var extraClass) ?? false))
                {
                    return string.Empty;
                }

                return extraClass.ToString() ?? string.Empty;
            }
        }
    }
}
