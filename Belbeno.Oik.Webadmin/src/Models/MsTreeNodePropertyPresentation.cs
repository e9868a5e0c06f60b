/*
 * Adds a single NoStart flag, with display order 19 and a localized label, to the base
 * presentation. The child node presentations inherit it.
 */
using Microsoft.AspNetCore.Authorization;

using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Models;

[Authorize(Roles = "WriteConfig")]
public class MsTreeNodePropertyPresentation : BaseNodePropertyPresentation
{
    [System.ComponentModel.DataAnnotations.Display(Order = 19)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "MsTreeNodePropertyPresentation__NoStart")]
    public Boolean NoStart { get; set; }

}
