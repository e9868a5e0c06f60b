using Belbeno.Oik.Web.ClientX.Models;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Shared;

/// <summary>
/// Base for page components; relies on the cascading layout being present, since every member
/// dereferences Layout without a null check.
/// </summary>
public abstract class OikComponent : ComponentBase
{
    [CascadingParameter] protected OikLayout Layout { get; set; } = default!;

    /// <summary>
    /// Parameter was added to be used where component is used in an overview and does not want to set the title in the layout
    /// </summary>
    [CascadingParameter(Name = nameof(IsOverview))] protected bool IsOverview { get; set; } = false;

    protected bool IsStandaloneLayout => Layout.IsStandaloneLayout;

    protected void SetTitle(string title)
    {
        // Overview-embedded components skip this so the hosting page keeps its own title; toasts
        // below are not gated.
        if (!IsOverview)
            Layout.SetTitle(title);
    }

    protected void SetIcon(PageIcon icon)
    {
        if (!IsOverview)
            Layout.SetIcon(icon);
    }

    protected void SetTitleAndIcon(string title, PageIcon icon)
    {
        if (!IsOverview)
            Layout.SetTitleAndIcon(title, icon);
    }

    protected void ShowToast(string message)
    {
        Layout.ShowToast(message);
    }

    protected void ShowToastError(string message)
    {
        Layout.ShowToastError(message);
    }
}
