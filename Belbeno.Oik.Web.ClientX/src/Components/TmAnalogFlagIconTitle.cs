/*
 * Pairs a TmAnalogFlagIcon with the flag's analog title text in a horizontal flex row. Both the
 * icon and the text switch to their faded look when IsInactive is set.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Belbeno.Oik.Web.ClientX.Components
{
  [Authorize]
  public class TmAnalogFlagIconTitle : ComponentBase
  {
    [Parameter, EditorRequired]
    public TmFlags Flag { get; set; }

    [Parameter]
    public bool IsInactive { get; set; }

    /// <summary>
    /// The icon receives no CustomName, so it resolves this same title. An empty result therefore
    /// hides the row here before the icon would hide itself.
    /// </summary>
    private string Title => TmUtil.GetTmAnalogFlagTitle(Flag);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      if (string.IsNullOrEmpty(Title)) return;

      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "flex items-center space-x-2");
      builder.OpenComponent<TmAnalogFlagIcon>(2);
      builder.AddComponentParameter(3, "Flag", Flag);
      builder.AddComponentParameter(4, "IsInactive", IsInactive);
      builder.CloseComponent();
      builder.OpenElement(5, "span");
      // "text-sm" is always applied; the faded colour class is added only for inactive flags.
      builder.AddAttribute(6, "class", "text-sm " + (IsInactive ? "text-text-color/20" : ""));
      builder.AddContent(7, Title);
      builder.CloseElement();
      builder.CloseElement();
    }
  }
}
