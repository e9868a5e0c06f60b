/*
 * Toolbar of Start, Stop and Logout buttons, shown only to authorized users and acting on OikConn.
 * Start is enabled only when the master service status is Stopped and Stop only when it is
 * Running, so any other status disables both. The buttons only change after a re-render, which is
 * driven by MasterServiceStateChanged messages from EventBus. The component subscribes in
 * OnInitialized and unsubscribes in Dispose.
 */
using Belbeno.Oik.Tm.Interfaces.CfsDefs;
using Belbeno.Oik.Webadmin.Channels;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Managers;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using Telerik.Blazor.Components;
using Telerik.FontIcons;

namespace Belbeno.Oik.Webadmin.Components;

public class ServiceControl : OikComponent {

    #region Properties

    // Injected services

    [Inject] public IEventBus EventBus { get; set; }

    #endregion

    #region Privates

    [Inject] IStringLocalizer<ServiceControl> i_L10n { get; set; }

    /// <summary>
    /// Evaluated only while rendering, which is why Handler forces a re-render whenever the service
    /// state changes.
    /// </summary>
    bool StartEnabled => OikConn.MasterServiceStatus == MasterServiceStatus.Stopped;
    bool StopEnabled => OikConn.MasterServiceStatus == MasterServiceStatus.Running;

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<AuthorizeView>(0);
        // This fragment is rendered only for an authenticated user. context supplies the name
        // shown on the logout button.
        builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => panel => {
            panel.OpenElement(2, "div");

            panel.OpenComponent<TelerikButton>(3);
            panel.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartClick));
            panel.AddAttribute(5, "Icon", (object)FontIcon.Play);
            panel.AddAttribute(6, "Enabled", StartEnabled);
            panel.AddAttribute(7, "ChildContent", (RenderFragment)(label => label.AddContent(8, i_L10n["start"].Value)));
            panel.CloseComponent();
            panel.AddMarkupContent(9, "\n\n            ");

            panel.OpenComponent<TelerikButton>(10);
            panel.AddAttribute(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StopClick));
            panel.AddAttribute(12, "Icon", (object)FontIcon.Stop);
            panel.AddAttribute(13, "Enabled", StopEnabled);
            panel.AddAttribute(14, "Class", "mr-8");
            panel.AddAttribute(15, "ChildContent", (RenderFragment)(label => label.AddContent(16, i_L10n["stop"].Value)));
            panel.CloseComponent();
            panel.AddMarkupContent(17, "\n\n            ");

            panel.OpenComponent<TelerikButton>(18);
            panel.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
            panel.AddAttribute(20, "Icon", (object)FontIcon.Logout);
            // The logout button is labelled with the signed-in user's identity name instead of a
            // localized string.
            panel.AddAttribute(21, "ChildContent", (RenderFragment)(label => label.AddContent(22, context.User.Identity.Name)));
            panel.CloseComponent();

            panel.CloseElement();
        }));
        builder.CloseComponent();
    }

    #endregion

    #region Lifecycle

    protected override void OnInitialized() => EventBus.Subscribe<MasterServiceStateChanged>(Handler);

    /// <summary>
    /// The message may arrive on a thread that is not the renderer's, so StateHasChanged goes
    /// through InvokeAsync.
    /// </summary>
    async Task Handler(MasterServiceStateChanged message) {
        await InvokeAsync(() => StateHasChanged());
    }

    /// <summary>
    /// These handlers only call OikConn. The enabled state of the buttons is refreshed later
    /// through the state-changed event.
    /// </summary>
    async void StartClick() => await OikConn.StartMasterService();
    async Task StopClick() => await OikConn.StopMasterService();
    async Task Logout() => await OikConn.DoLogoutAsync();

    /// <summary>
    /// Unsubscribing stops the bus from asking a disposed component to render.
    /// </summary>
    protected override void Dispose(bool disposing) => EventBus.Unsubscribe<MasterServiceStateChanged>(Handler);

    /// <summary>
    /// There are no asynchronous resources to release.
    /// </summary>
    protected override ValueTask DisposeAsyncCore() {
        return ValueTask.CompletedTask;
    }

    #endregion
}
