/*
 * Calc node presentation that adds two boolean flags to the inherited child node fields: FUnr at
 * display order 31 and SRel at order 32. Both start as false, and both sort after PipeName (11)
 * and NoStart (19).
 */
using Microsoft.AspNetCore.Authorization;

using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Models;

[Authorize(Roles = "WriteConfig")]
public class TmCalcNodePropertyPresentation : ChildNodePropertyPresentation
{
    [System.ComponentModel.DataAnnotations.Display(Order = 31)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "TmCalcNodePropertyPresentation__FUnr")]
    public Boolean FUnr { get; set; }

    [System.ComponentModel.DataAnnotations.Display(Order = 32)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "TmCalcNodePropertyPresentation__SRel")]
    public Boolean SRel { get; set; }
}
