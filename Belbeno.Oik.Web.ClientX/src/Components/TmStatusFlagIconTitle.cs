/*
 * Renders a TmStatusFlagIcon followed by the flag's status title in one flex row. The label is
 * faded when IsInactive is set, matching the icon's Off image.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components
{
  [Authorize]
  public class TmStatusFlagIconTitle : ComponentBase
  {
    [Parameter, EditorRequired]
    public TmFlags Flag { get; set; }

    [Parameter]
    public bool IsInactive { get; set; }

    /// <summary>
    /// The child icon falls back to this same title lookup because no CustomName is passed. An
    /// empty title thus removes both the icon and the label.
    /// </summary>
    private string Title => TmUtil.GetTmStatusFlagTitle(Flag);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      if (string.IsNullOrEmpty(Title)) return;

      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "flex items-center space-x-2");
      builder.OpenComponent<TmStatusFlagIcon>(2);
      builder.AddComponentParameter(3, "Flag", Flag);
      builder.AddComponentParameter(4, "IsInactive", IsInactive);
      builder.CloseComponent();
      builder.OpenElement(5, "span");
      // Active labels carry only "text-sm "; inactive labels also get the faded text-colour class.
      builder.AddAttribute(6, "class", "text-sm " + (IsInactive ? "text-text-color/20" : ""));
      builder.AddContent(7, Title);
      builder.CloseElement();
      builder.CloseElement();
    }
  }
}
