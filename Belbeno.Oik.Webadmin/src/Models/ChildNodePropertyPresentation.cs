/*
 * Adds a text PipeName field, with display order 11 and a localized label, to the MsTreeNode
 * presentation. Several other node presentations derive from it.
 */
using Microsoft.AspNetCore.Authorization;

using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Models;

[Authorize(Roles = "WriteConfig")]
public class ChildNodePropertyPresentation : MsTreeNodePropertyPresentation
{
    [System.ComponentModel.DataAnnotations.Display(Order = 11)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ChildNodePropertyPresentation__PipeName")]
    public String PipeName { get; set; } = string.Empty;
}
