/*
 * Status line with a connection icon and a markup summary: computer name, CFS version,
 * server-adjusted clock, clock offset and any license error. Refresh rebuilds both from OikConn,
 * and setting EnableRefreshes in OnInitialized turns refreshes on.
 */
using System.Text;

using Belbeno.Oik.Tm;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Telerik.Blazor.Components;
using Telerik.FontIcons;

namespace Belbeno.Oik.Webadmin.Components;

public class ShortInfo : OikPage {

    #region Privates

    // State

    MarkupString info = (MarkupString)""; // Live information displayed

    FontIcon ConnectedIcon;
    bool isConnected;

    #endregion

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<TelerikFontIcon>(0);
        builder.AddAttribute(1, "Icon", (FontIcon?)ConnectedIcon);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\n");
        builder.AddContent(3, info);
    }

    #endregion

    #region Lifecycle

    protected override void OnInitialized() {
        EnableRefreshes = true;
    }

    protected override async Task Refresh() {
        info = (MarkupString)"";

        // With no connection object, or a zero CfId, the state counts as disconnected and info
        // stays empty.
        if(OikConn == null || OikConn.CfsApi.CfId == IntPtr.Zero) {
            isConnected = false;
        } else {
            isConnected = OikConn.IsConnected;

            if(OikConn.ComputerInfo != null) {
                StringBuilder sb = new StringBuilder();
                sb.Append($" <b>{OikConn.ComputerInfo.ComputerName} v{OikConn.ComputerInfo.CfsVersion}</b>");

                // Adding ClockDiff to local time shows the server's time.
                DateTime t = DateTime.Now + OikConn.ClockDiff;
                sb.Append($" {t}");

                // Check time
                if(Math.Abs(Math.Truncate(OikConn.ClockDiff.TotalSeconds)) > 0) {
                    // Only offsets of at least one whole second are shown. For example, ClockDiff
                    // = -1.5 s truncates to -1, so "(-" plus the readable 1.5 s is appended. The
                    // magnitude and the sign are handled separately.
                    TimeSpan diff = TimeSpan.FromMilliseconds(Math.Abs(OikConn.ClockDiff.TotalMilliseconds));

                    if(OikConn.ClockDiff.TotalMilliseconds < 0)
                        sb.Append("(-");
                    else
                        sb.Append("(+");

                    sb.Append($"{diff.HumanReadableTimeSpan(true)})");
                }

                if(OikConn.LicenseInfo is not null && !OikConn.LicenseInfo.Error.IsEmpty)
                    sb.Append($" <b>{OikConn.LicenseInfo.Error.Value}<b>");

                // Cast to MarkupString so the <b> tags render as HTML, not as text.
                info = (MarkupString)sb.ToString();
            }
        }

        // Disconnected shows BoltSlash. Connected alternates between FlashNotification (odd
        // TickCount) and Flash on each refresh, so the icon blinks.
        ConnectedIcon = !isConnected ? FontIcon.BoltSlash : (TickCount & 1) == 1 ? FontIcon.FlashNotification : FontIcon.Flash;
    }

    #endregion
}
