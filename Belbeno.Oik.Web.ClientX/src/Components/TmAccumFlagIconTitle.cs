/*
 * Shows a TmAccumFlagIcon beside its text title in one flex row. The text is faded when IsInactive
 * is set.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components
{
  [Authorize]
  public class TmAccumFlagIconTitle : ComponentBase
  {
    [Parameter, EditorRequired]
    public TmFlags Flag { get; set; }

    [Parameter]
    public bool IsInactive { get; set; }

    /// <summary>
    /// This is the same lookup the icon uses when it gets no CustomName. Both empty checks
    /// therefore agree, and an empty title drops the whole row.
    /// </summary>
    private string Title => TmUtil.GetTmAccumFlagTitle(Flag);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      if (string.IsNullOrEmpty(Title)) return;

      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "flex items-center space-x-2");
      builder.OpenComponent<TmAccumFlagIcon>(2);
      builder.AddComponentParameter(3, "Flag", Flag);
      builder.AddComponentParameter(4, "IsInactive", IsInactive);
      builder.CloseComponent();
      builder.OpenElement(5, "span");
      // Active labels get just "text-sm "; inactive labels add a faded text-colour class to match
      // the Off icon.
      builder.AddAttribute(6, "class", "text-sm " + (IsInactive ? "text-text-color/20" : ""));
      builder.AddContent(7, Title);
      builder.CloseElement();
      builder.CloseElement();
    }
  }
}
