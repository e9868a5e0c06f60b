/*
 * Adds reserve fields on top of the child node fields: a ReserveType, BindAddr and Addr strings,
 * the Int16 values Port, BPort, AbortTo and RetakeTo, and two boolean flags. Display orders run
 * from 41 to 49 and differ from the declaration order. The Order values, not the member order,
 * decide where each field appears in an order-sorted grid.
 */
using Microsoft.AspNetCore.Authorization;

using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Models;

[Authorize(Roles = "WriteConfig")]
public class ReservedNodePropertyPresentation : ChildNodePropertyPresentation
{
    [System.ComponentModel.DataAnnotations.Display(Order = 41)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__Type")]
    public ReserveType Type { get; set; }

    /// <summary>
    /// Int16 limits this to the range −32768 to 32767. A grid value outside that range cannot be
    /// assigned to Port or BPort.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Order = 44)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__Port")]
    public Int16 Port { get; set; }

    [System.ComponentModel.DataAnnotations.Display(Order = 45)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__BPort")]
    public Int16 BPort { get; set; }

    [System.ComponentModel.DataAnnotations.Display(Order = 48)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__CopyConfig")]
    public Boolean CopyConfig { get; set; }

    [System.ComponentModel.DataAnnotations.Display(Order = 49)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__StopInactive")]
    public Boolean StopInactive { get; set; }

    /// <summary>
    /// Declared after the ports but ordered 42, so BindAddr shows between Type (41) and Addr (43),
    /// and both addresses come before Port (44).
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Order = 42)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__BindAddr")]
    public String BindAddr { get; set; } = string.Empty;

    [System.ComponentModel.DataAnnotations.Display(Order = 43)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__Addr")]
    public String Addr { get; set; } = string.Empty;

    /// <summary>
    /// AbortTo and RetakeTo start at 20 on a new instance, unlike Port and BPort, which start at 0.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Display(Order = 46)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__AbortTo")]
    public Int16 AbortTo { get; set; } = 20;
    
    [System.ComponentModel.DataAnnotations.Display(Order = 47)]
    [Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes.LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__RetakeTo")]
    public Int16 RetakeTo { get; set; } = 20;
}
