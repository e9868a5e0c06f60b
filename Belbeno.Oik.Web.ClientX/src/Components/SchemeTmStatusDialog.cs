/*
 * Shows one status's name, its state caption, a fixed row of flag indicators, any lock bindings
 * from ModelBindings with their own states, and a set of command buttons. It redraws whenever the
 * status raises PropertyChanged. The buttons depend on the status's telecontrol ability, the
 * user's rights from Infrastructure and a scheme setting, and telecontrol and manual switching
 * also pass the optional Tob to the TM service. Each button awaits its command and then asks the
 * parent to close.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// A status of the scheme: its name, state and flags, its oper-lock bindings, and the commands the
/// user may give (telecontrol, switching or blocking it by hand, a value back in time), through
/// the TM service, which asks for confirmation and the telecontrol password itself.
/// </summary>
[Authorize]
public class SchemeTmStatusDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// Unlike the analog dialog's list, this one includes Abnormal and has no level flags;
    /// indicators render in this order.
    /// </summary>
    private static readonly List<TmFlags> FlagsToDisplay = new()
    {
        TmFlags.Unreliable,
        TmFlags.Invalid,
        TmFlags.Abnormal,
        TmFlags.ResChannel,
        TmFlags.Requested,
        TmFlags.ManuallyBlocked,
        TmFlags.ManuallySet,
    };

    [Parameter, EditorRequired]
    public TmStatus TmStatus { get; set; } = null!;

    /// <summary>
    /// May be null; it is only passed on to the telecontrol and manual-switch calls.
    /// </summary>
    [Parameter]
    public Tob? Tob { get; set; }

    [Parameter]
    public List<TobBinding>? ModelBindings { get; set; }

    [Parameter]
    public EventCallback OnCloseRequested { get; set; }

    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject] private ITmService TmService { get; set; } = null!;

    /// <summary>
    /// Pairs with Dispose, which unsubscribes so the status stops holding and re-rendering a
    /// component that is gone.
    /// </summary>
    protected override void OnInitialized() => TmStatus.PropertyChanged += Refresh;

    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's context when the event comes from
    /// elsewhere.
    /// </summary>
    private void Refresh(object? sender, EventArgs e) => InvokeAsync(StateHasChanged);

    public void Dispose() => TmStatus.PropertyChanged -= Refresh;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4 space-y-4");

        builder.OpenElement(2, "div");
        builder.AddContent(3, TmStatus.Name);
        builder.CloseElement();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "px-4 py-2 font-bold");
        builder.AddAttribute(6, "style", "background-color: #202020; color: #FFBE00");
        builder.AddContent(7, TmStatus.StatusCaption);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "space-y-2");
        foreach (var flag in FlagsToDisplay)
        {
            builder.OpenComponent<TmStatusFlagIconTitle>(10);
            builder.AddComponentParameter(11, "Flag", flag);
            // An indicator is active only when all bits of its flag are set on the status.
            builder.AddComponentParameter(12, "IsInactive", !TmStatus.Flags.HasFlag(flag));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The bindings that lock or free the device's operation, with their own states.
        var locks = ModelBindings?.Where(b => (b.IsOperLock || b.IsGroundOperLock || b.IsEmergencyDelock) &&
                                              b.TmTag is TmStatus).ToList() ?? new List<TobBinding>();
        // A binding counts when it has any of the three lock roles and its tag is a status. A null
        // ModelBindings yields an empty list, and with no match the whole section, header
        // included, is left out.
        if (locks.Count > 0)
        {
            builder.OpenElement(13, "div");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "text-xs");
            builder.AddContent(16, L.Scheme__TmStatus_OperLockHeader);
            builder.CloseElement();
            foreach (var binding in locks)
            {
                // The cast holds because the filter kept only bindings whose tag is a TmStatus.
                var status = (TmStatus)binding.TmTag!;
                builder.OpenElement(17, "div");
                // Emergency delock bindings get their own label, and the other two roles share the
                // control label. Either label is followed by the tag's name and its current
                // caption.
                builder.AddContent(18, $"{(binding.IsEmergencyDelock ? L.Scheme__TmStatus_OperLockEmergencyDelock : L.Scheme__TmStatus_OperLockControl)}: {status.Name} — {status.StatusCaption}");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "flex flex-wrap gap-2");
        // Telecontrol needs both the status's ability and the control-execution right.
        if (TmStatus.HasTelecontrol && Infrastructure.CanUser(UserPermissions.TmTagControlExecution))
            RenderCommand(builder, 21, L.Scheme__TmStatus_TelecontrolHeader, () => TmService.Telecontrol(TmStatus, Tob));
        if (Infrastructure.CanUser(UserPermissions.TmTagManualSet))
        {
            RenderCommand(builder, 22, L.Scheme__TmStatus_SwitchManually, () => TmService.SwitchStatusManually(TmStatus, Tob));
            // The label follows the current blocked state, and the click toggles ManuallyBlocked.
            RenderCommand(builder, 23, TmStatus.IsManuallyBlocked ? L.Scheme__TmStatus_UnblockManually : L.Scheme__TmStatus_BlockManually,
                () => TmService.ToggleStatusFlags(TmStatus, TmFlags.ManuallyBlocked));
            // Shown only with both the manual-set right and the scheme setting.
            if (Infrastructure.SchemeSettings.IsSetTmTagBackdateVisible)
                RenderCommand(builder, 24, L.Scheme__TmStatus_SetBackdate, () => TmService.SetStatusBackdateManually(TmStatus));
        }
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "flex justify-between text-xs text-button-color");
        builder.OpenElement(27, "div");
        // Both footer divs always render, which keeps the change time at the right edge when the
        // address is hidden; a null change time leaves its div empty.
        if (Infrastructure.UserSettings.IsSchemeTmAddrVisible) builder.AddContent(28, TmStatus.TmAddr.ToString());
        builder.CloseElement();
        builder.OpenElement(29, "div");
        if (Infrastructure.UserSettings.IsSchemeTmChangeTimeVisible) builder.AddContent(30, TmStatus.ChangeTime?.ToString("dd.MM.yyyy HH:mm:ss"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderCommand(RenderTreeBuilder builder, int sequence, string title, Func<Task> command)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "k-button k-button-solid k-rounded-md k-button-md");
        // If the command throws, the await stops here and the close request is skipped, so the
        // dialog stays open.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            await command();
            await OnCloseRequested.InvokeAsync();
        }));
        builder.AddContent(4, title);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
