/*
 * Reserved node presentation with one extra PassiveMode flag at display order 31. Since the
 * inherited reserve fields use orders 41 to 49, PassiveMode sorts before all of them.
 */
using Microsoft.AspNetCore.Authorization;

using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Models;

[Authorize(Roles = "WriteConfig")]
public class NewTmsNodePropertyPresentation : ReservedNodePropertyPresentation
{
    [System.ComponentModel.DataAnnotations.Display(Order = 31)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "NewTmsNodePropertyPresentation__PassiveMode")]
    public Boolean PassiveMode { get; set; }
}
