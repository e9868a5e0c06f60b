/*
 * Holds the links for a vertical breadcrumb trail, supplied by the parent. If the parent passes
 * nothing, the list stays null.
 */
using System.Collections.Generic;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Components
{
    [Authorize]
    public partial class BreabcrumbsVertical
    {
        [Parameter]
        public List<LinkModel>? Breadcrumbs { get; set; }
    }
}
