/*
 * Empty root of the node property presentation classes. It implements IPropertyGridModel and
 * carries an Authorize attribute for the WriteConfig role.
 */
using Microsoft.AspNetCore.Authorization;

using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Models;

[Authorize(Roles = "WriteConfig")]
public class BaseNodePropertyPresentation : IPropertyGridModel
{
    
}
