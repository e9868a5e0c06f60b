/*
 * Outputs a 20×20 inline image for one TmFlags value, built from TmUtil's status-flag icon name
 * and title. When the title (or a supplied CustomName) is empty, no element is produced.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components
{
  [Authorize]
  public class TmStatusFlagIcon : ComponentBase
  {
    [Parameter, EditorRequired]
    public TmFlags Flag { get; set; }

    [Parameter]
    public string? CustomName { get; set; }

    [Parameter]
    public bool IsInactive { get; set; }

    /// <summary>
    /// The inactive variant is the same name plus "Off": icon "N" gives FlagN.png, or FlagNOff.png
    /// when IsInactive is set.
    /// </summary>
    private string Icon => TmUtil.GetTmStatusFlagIcon(Flag) + (IsInactive ? "Off" : "");
    /// <summary>
    /// CustomName wins whenever it is non-null, even when empty, and an empty value makes
    /// BuildRenderTree emit nothing.
    /// </summary>
    private string Title => CustomName ?? TmUtil.GetTmStatusFlagTitle(Flag);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      if (string.IsNullOrEmpty(Title)) return;

      builder.OpenElement(0, "img");
      builder.AddAttribute(1, "src", $"assets/images/flags/Flag{Icon}.png");
      builder.AddAttribute(2, "alt", Title);
      builder.AddAttribute(3, "title", Title);
      builder.AddAttribute(4, "class", "inline");
      builder.AddAttribute(5, "width", "20");
      builder.AddAttribute(6, "height", "20");
      builder.CloseElement();
    }
  }
}
