/*
 * Draws one TmFlags value as a 20×20 inline image, using TmUtil's analog-flag lookups for the file
 * name and the alt/tooltip text. It renders nothing when that text is empty.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components
{
  [Authorize]
  public class TmAnalogFlagIcon : ComponentBase
  {
    [Parameter, EditorRequired]
    public TmFlags Flag { get; set; }

    [Parameter]
    public string? CustomName { get; set; }

    [Parameter]
    public bool IsInactive { get; set; }

    /// <summary>
    /// Appending "Off" selects the inactive variant: icon name "N" loads FlagN.png normally and
    /// FlagNOff.png when IsInactive is set.
    /// </summary>
    private string Icon => TmUtil.GetTmAnalogFlagIcon(Flag) + (IsInactive ? "Off" : "");
    /// <summary>
    /// Only a null CustomName falls back to the lookup. An empty string is kept, and the empty
    /// check then suppresses the image.
    /// </summary>
    private string Name => CustomName ?? TmUtil.GetTmAnalogFlagTitle(Flag);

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
