/*
 * Renders a toolbar strip with the connection host, login name and page title. For authorized
 * users it adds a six-bar server status indicator and start/stop buttons for the master service.
 * The master service status is read from OikConn on every render. The reserve type and two reserve
 * flags are cached in fields: they are loaded at initialization, refreshed whenever the event bus
 * delivers MasterServiceStateChanged or TmServersChanged, and each refresh ends with a re-render.
 * Starting requires a role and, on a main server, CanStartServer, which may ask for confirmation
 * and override active reserve pipes first.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;
using CfsDefs = Belbeno.Oik.Tm.Interfaces.CfsDefs;
using Belbeno.Oik.Tm.Utils;
using Microsoft.Extensions.Logging;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;

namespace Belbeno.Oik.Webadmin.Components.ServiceControl
{
    public class ServiceControl : OikComponent
    {
        /// <summary>
        /// Raw markup inserted unchanged through AddMarkupContent, used as a vertical separator
        /// between toolbar sections.
        /// </summary>
        private const string DividerMarkup = "<span class=\"w-[1px] h-5 bg-main-toolbar-text-color mr-4.5\"></span>";
        private const string ActiveDotMarkup = "<span class=\"rounded-full w-[6px] h-[6px] bg-toggle-active-bg mr-2\"></span>";

        [Parameter]
        public string PageTitle { get; set; } = string.Empty;

        [Inject]
        public IEventBus EventBus { get; set; } = null!;

        [Inject]
        public ILogger<ServiceControl> Logger { get; set; } = null!;

        /// <summary>
        /// Set only by UpdateReserveState: _reserveConnected is true when any server in the
        /// flattened TmServers list has ResState ConnectedOverride, and _mainNotConnected is true
        /// when any has NotConnected.
        /// </summary>
        private bool _reserveConnected;
        private bool _mainNotConnected;
        /// <summary>
        /// Loaded from OikConn.GetReserveType at initialization and again on every
        /// MasterServiceStateChanged; until the first load it holds the enum's default value.
        /// </summary>
        private ReserveType _reserveType;

        /// <summary>
        /// Running and stopped are checked separately, so a status that is neither leaves both
        /// false and neither Start nor Stop renders as selected.
        /// </summary>
        private bool ServiceRunning => OikConn.MasterServiceStatus == CfsDefs.MasterServiceStatus.Running;
        private bool ServiceStopped => OikConn.MasterServiceStatus == CfsDefs.MasterServiceStatus.Stopped;

        /// <summary>
        /// Requires an authentication state whose user is in the ServersAccess role. The buttons
        /// are disabled without it, and both click handlers check it again before acting.
        /// </summary>
        private bool CanChangeMsState => AuthService?.AuthenticationState is not null
                                         && AuthService.AuthenticationState.User.IsInRole("ServersAccess");

        /// <summary>
        /// While the service runs, each bar gets an animation class; otherwise it gets a fixed
        /// height, rising from 5px to 14px to 21px across the three properties.
        /// </summary>
        private string ConnIconClass1 => !ServiceRunning ? "h-[5px] transition-300" : "animate-connection1";
        private string ConnIconClass2 => !ServiceRunning ? "h-[14px] transition-300" : "animate-connection2";
        private string ConnIconClass3 => !ServiceRunning ? "h-[21px] transition-300" : "animate-connection3";

        /// <summary>
        /// Colour of the three right-hand indicator bars: the inactive fill on a reserve server,
        /// the active colour in every other case.
        /// </summary>
        private string IndicatorColor =>
                    _reserveType == ReserveType.Reserve
                    ? "bg-global-toolbar-svg-fill"
                    : "bg-toggle-active-bg";

        /// <summary>
        /// Colour of the three left-hand bars. For example, a Reserve server with _reserveConnected
        /// true gets the active colour and without it the inactive fill. A Main server with
        /// _mainNotConnected true gets the inactive fill, and all remaining cases are active.
        /// </summary>
        private string IndicatorPrimarySideColor =>
            _reserveType switch
            {
                ReserveType.Main when _mainNotConnected => "bg-global-toolbar-svg-fill",
                ReserveType.Reserve when _reserveConnected => "bg-toggle-active-bg",
                ReserveType.Reserve => "bg-global-toolbar-svg-fill",
                _ => "bg-toggle-active-bg"
            };

        /// <summary>
        /// Indicator tooltip, with its parts joined by newlines. The arms are tested top to bottom,
        /// so the more specific conditions must stay above the plain running and stopped arms. For
        /// example, a running Main server with _mainNotConnected true yields three lines: main
        /// server, running, reserve not connected. A status that is neither running nor stopped
        /// falls to the last arm and reads as stopped.
        /// </summary>
        private string IndicatorTitle =>
            _reserveType switch
            {
                ReserveType.Reserve when _reserveConnected && ServiceRunning =>
                    $"{L.ServiceControl__ReserveServer}\n{L.ServiceControl__MainIsActive}\n{L.ServiceControl__ServerRunning}",
                ReserveType.Reserve when ServiceRunning =>
                    $"{L.ServiceControl__ReserveServer}" + "\n" + $"{L.ServiceControl__ServerRunning}",
                ReserveType.Reserve when ServiceStopped =>
                    $"{L.ServiceControl__ReserveServer}" + "\n" + $"{L.ServiceControl__ServerStopped}",
                ReserveType.Main when ServiceRunning && _mainNotConnected =>
                    $"{L.ServiceControl__MainServer}\n{L.ServiceControl__ServerRunning}\n{L.ServiceControl__ReserveNotConnected}",
                ReserveType.Main when ServiceRunning =>
                    $"{L.ServiceControl__MainServer}" + "\n" + $"{L.ServiceControl__ServerRunning}",
                ReserveType.Main when ServiceStopped =>
                    $"{L.ServiceControl__MainServer}" + "\n" + $"{L.ServiceControl__ServerStopped}",
                ReserveType.NoReserve when ServiceRunning => L.ServiceControl__ServerRunning ?? "",
                _ => L.ServiceControl__ServerStopped ?? ""
            };

        /// <summary>
        /// Text shown in ServiceControlGroup's tooltip; set on mouseover of a service button and
        /// cleared on mouseout.
        /// </summary>
        private string _tooltip = string.Empty;

        /// <summary>
        /// The left block holds the authorized-only content, then host, login and page title; the
        /// logout button sits at the right. Sequence numbers are fixed literals so the renderer can
        /// match nodes between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-grow relative items-center group justify-between mr-6");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex items-center text-main-toolbar-text-color text-sm");

            builder.OpenComponent<AuthorizeView>(4);
            // The fragment ignores its authentication state argument and renders
            // BuildAuthorizedContent, so users who are not authorized see neither the indicator
            // nor the service buttons.
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(_ => BuildAuthorizedContent));
            builder.CloseComponent();

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "mr-4.5");
            // L.ServiceControl__Host is a format string that receives the host as its {0}
            // argument.
            builder.AddContent(8, string.Format(L.ServiceControl__Host, OikConn.Host));
            builder.CloseElement();

            builder.AddMarkupContent(9, DividerMarkup);

            builder.OpenComponent<BelbenoSvgIcon>(10);
            builder.AddComponentParameter(11, "Icon", BelbenoSvgIcons.User);
            builder.AddComponentParameter(12, "class", "fill-global-toolbar-svg-fill h-[14px] w-[10px] mr-2");
            builder.CloseComponent();

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "mr-4.5");
            builder.AddContent(15, OikConn.Login);
            builder.CloseElement();

            builder.AddMarkupContent(16, DividerMarkup);
            builder.AddMarkupContent(17, ActiveDotMarkup);

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "text-toggle-active-bg uppercase");
            builder.AddContent(20, PageTitle);
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenComponent<ButtonServiceControlLogout>(21);
            builder.AddComponentParameter(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildAuthorizedContent(RenderTreeBuilder builder)
        {
            // The six bars form a symmetric shape: the left side runs short to tall in the
            // primary-side colour, the right side tall to short in IndicatorColor.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex items-center space-x-0.5 mr-4.5");
            builder.AddAttribute(2, "title", IndicatorTitle);
            AddIndicatorBar(builder, 3, IndicatorPrimarySideColor, ConnIconClass1);
            AddIndicatorBar(builder, 4, IndicatorPrimarySideColor, ConnIconClass2);
            AddIndicatorBar(builder, 5, IndicatorPrimarySideColor, ConnIconClass3);
            AddIndicatorBar(builder, 6, IndicatorColor, ConnIconClass3);
            AddIndicatorBar(builder, 7, IndicatorColor, ConnIconClass2);
            AddIndicatorBar(builder, 8, IndicatorColor, ConnIconClass1);
            builder.CloseElement();

            builder.AddMarkupContent(9, DividerMarkup);

            // Tooltip is bound to _tooltip, so hovering a button re-renders the group with that
            // button's label; the class value reaches the group through its captured unmatched
            // attributes.
            builder.OpenComponent<ServiceControlGroup>(10);
            builder.AddComponentParameter(11, "Tooltip", _tooltip);
            builder.AddComponentParameter(12, "class", "mr-4.5");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)BuildServiceButtons);
            builder.CloseComponent();
        }

        private static void AddIndicatorBar(RenderTreeBuilder builder, int sequence, string color, string heightClass)
        {
            // Each bar is wrapped in its own region, so the inner sequence numbers can repeat
            // across calls without clashing; the outer sequence number tells the bars apart.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", color + " rounded w-[3px] " + heightClass);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildServiceButtons(RenderTreeBuilder builder)
        {
            // Start is shown as selected while the service runs, and Stop while it is stopped.
            AddServiceButton(builder, 0, L.Button__Start, "ml-[1px] mr-5", ServiceRunning,
                             EventCallback.Factory.Create<MouseEventArgs>(this, StartClick), BelbenoSvgIcons.RoundedPlay);
            AddServiceButton(builder, 1, L.Button__Stop, "mr-1", ServiceStopped,
                             EventCallback.Factory.Create<MouseEventArgs>(this, StopClick), BelbenoSvgIcons.Pause);
        }

        private void AddServiceButton(RenderTreeBuilder builder,
                                      int sequence,
                                      string tooltip,
                                      string cssClass,
                                      bool isSelected,
                                      EventCallback<MouseEventArgs> onClick,
                                      IBelbenoSvgIcon icon)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // The callbacks are created with this component as receiver, so each tooltip
            // assignment is followed by a re-render of ServiceControl.
            builder.AddAttribute(1, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => _tooltip = tooltip));
            builder.AddAttribute(2, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, () => _tooltip = string.Empty));
            builder.OpenComponent<ButtonServiceControlRadioIcon>(3);
            builder.AddComponentParameter(4, "class", cssClass);
            builder.AddComponentParameter(5, "IsSelected", isSelected);
            builder.AddComponentParameter(6, "Disabled", !CanChangeMsState);
            builder.AddComponentParameter(7, "onclick", onClick);
            builder.AddComponentParameter(8, "Icon", icon);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // The handlers are registered first; then the reserve type and flags are loaded and a
            // re-render is requested.
            EventBus.Subscribe<MasterServiceStateChanged>(Handler);
            EventBus.Subscribe<TmServersChanged>(HandleTmServesChange);

            _reserveType = await OikConn.GetReserveType();
            await UpdateReserveState();
        }

        private async Task Handler(MasterServiceStateChanged message)
        {
            // Only the reserve type is refreshed here, since the running or stopped status is read
            // at render time. InvokeAsync runs StateHasChanged on the renderer's dispatcher,
            // because the bus callback may not be on it.
            _reserveType = await OikConn.GetReserveType();
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleTmServesChange(TmServersChanged c)
        {
            await UpdateReserveState();
        }

        private async Task UpdateReserveState()
        {
            // Both flags are recomputed from the current server list on every call, so each
            // returns to false once no server reports that state.
            _reserveConnected = OikConn.TmServers.Flatten().Any(x => x.ResState == ReserveState.ConnectedOverride);
            _mainNotConnected = OikConn.TmServers.Flatten().Any(x => x.ResState == ReserveState.NotConnected);

            await InvokeAsync(StateHasChanged);
        }

        private async void StartClick()
        {
            // Checks short-circuit in order: permission, then an already running service, and only
            // then CanStartServer, which may open a dialog or override reserve pipes.
            if(!CanChangeMsState
               || ServiceRunning
               || !await CanStartServer())
            {
                return;
            }

            await OikConn.StartMasterService();
        }

        private async Task StopClick()
        {
            // Stopping has no reserve check; it requires only the role.
            if(!CanChangeMsState) return;

            await OikConn.StopMasterService();
        }

        /// <summary>
        /// Перед запуском главного сервера, в случае, если резервы переведены в прием/передачу, запрашивает
        /// подтверждение и возвращает их в синхронизацию
        /// </summary>
        private async Task<bool> CanStartServer()
        {
            // Reserve and NoReserve servers start without any check.
            if (_reserveType is not ReserveType.Main)
            {
                return true;
            }

            var activeReserveServers = await OikConn.GetActiveReserveServers();

            // An empty list means no reserve has taken over, so the start goes ahead.
            if (!activeReserveServers.Any())
            {
                return true;
            }

            // More than one active reserve is treated as inconsistent: the start is aborted with a
            // toast and the pipe names are logged.
            if (activeReserveServers.Count > 1)
            {
                PopupService.ShowToastError(L.ServiceControl__Error_FailedToOverrideReserve);
                Logger.LogError($"CanStartServer: Wrong numbers of reserve servers active.\nActive servers: {string.Join(", ", activeReserveServers.Select(x=>x.RemotePipeName))}");
                return false;
            }

            // Exactly one active reserve reaches this point. The user must confirm, and declining
            // aborts the start.
            ConfirmDialogModel dialogModel = new(L.ServiceControl__Message_SwitchReserveToSync, L.Button__Start, "");
            var confirm = await PopupService.ConfirmAsync(dialogModel);
            if(!confirm) return false;

            foreach (var server in activeReserveServers)
            {
                // Each active reserve pipe is overridden using its local pipe name and signature
                // before the master service is started.
                await OikConn.CfsApi.OverrideReservePipe(server.LocalPipeName, server.Signature);
            }

            return true;
        }

        private async Task Logout()
        {
            await OikConn.DoLogoutAsync();
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the same handler delegates that OnInitializedAsync registered.
            EventBus.Unsubscribe<MasterServiceStateChanged>(Handler);
            EventBus.Unsubscribe<TmServersChanged>(HandleTmServesChange);
        }

        private string GetServerActivityTitle()
        {
            // Returns the reserve-active title only when an overriding reserve is connected and
            // the service runs; otherwise any status other than stopped is reported as running.
            if (_reserveConnected && ServiceRunning)
            {
                return L.ServiceControl__ReserveActive;
            }
            return !ServiceStopped
                ? L.ServiceControl__ServerRunning : L.ServiceControl__ServerStopped;
        }

        protected override ValueTask DisposeAsyncCore()
        {
            // There are no asynchronous resources to release, so this completes at once.
            return ValueTask.CompletedTask;
        }
    }
}
