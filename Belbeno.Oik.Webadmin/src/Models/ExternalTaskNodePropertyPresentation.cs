/*
 * Presentation of an external task node. It extends the child node fields with a task path, task
 * arguments and a configuration file path. All three are text fields that start empty.
 */
using Microsoft.AspNetCore.Authorization;

using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Models;

[Authorize(Roles = "WriteConfig")]
public class ExternalTaskNodePropertyPresentation : ChildNodePropertyPresentation
{
    /// <summary>
    /// Orders 31 to 33 are higher than the inherited PipeName (11) and NoStart (19), so a grid
    /// sorted by Order lists these three after them.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Order = 31)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ExternalTaskNodePropertyPresentation__TaskPath")]
    public String TaskPath { get; set; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Order = 32)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ExternalTaskNodePropertyPresentation__TaskArguments")]
    public String TaskArguments { get; set; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Order = 33)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ExternalTaskNodePropertyPresentation__ConfigurationFilePath")]
    public String ConfigurationFilePath { get; set; } = string.Empty;
}
