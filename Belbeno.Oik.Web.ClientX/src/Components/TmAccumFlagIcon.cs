/*
 * Renders one TmFlags value as a 20×20 inline image whose file name and tooltip come from TmUtil's
 * accum-flag lookups. Nothing is rendered when the tooltip text is empty.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components
{
  [Authorize]
  public class TmAccumFlagIcon : ComponentBase
  {
    [Parameter, EditorRequired]
    public TmFlags Flag { get; set; }

    [Parameter]
    public string? CustomName { get; set; }

    [Parameter]
    public bool IsInactive { get; set; }

    /// <summary>
    /// Inactive flags use a sibling image with "Off" appended. Icon name "N" maps to FlagN.png, or
    /// to FlagNOff.png when IsInactive is set.
    /// </summary>
    private string Icon => TmUtil.GetTmAccumFlagIcon(Flag) + (IsInactive ? "Off" : "");
    /// <summary>
    /// The ?? operator only replaces null, so an empty CustomName suppresses the image instead of
    /// falling back to the lookup.
    /// </summary>
    private string Name => CustomName ?? TmUtil.GetTmAccumFlagTitle(Flag);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      if (string.IsNullOrEmpty(Name)) return;

      builder.OpenElement(0, "img");
      builder.AddAttribute(1, "src", $"assets/images/flags/Flag{Icon}.png");
      builder.AddAttribute(2, "alt", Name);
      builder.AddAttribute(3, "title", Name);
      builder.AddAttribute(4, "class", "inline");
      builder.AddAttribute(5, "width", "20");
      builder.AddAttribute(6, "height", "20");
      builder.CloseElement();
    }
  }
}
