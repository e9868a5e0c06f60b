/*
 * Shows one analog's name, its value with unit, a fixed row of flag indicators and a set of
 * command buttons, and redraws whenever the analog raises PropertyChanged. Which buttons appear
 * depends on the analog's teleregulation kind, the user's rights from Infrastructure and a scheme
 * setting. Each button runs its TM service call and then asks the parent to close. The footer
 * shows the address and change time only when the user's settings allow.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Belbeno.Oik.Web.ClientX.Components;

/// <summary>
/// An analog of the scheme: its name, value and flags, and the commands the user may give
/// (teleregulation as the analog allows it, a value set or blocked by hand, a value back in time),
/// through the TM service.
/// </summary>
[Authorize]
public class SchemeTmAnalogDialog : ComponentBase, IDisposable
{
    /// <summary>
    /// Indicators render in this order, and a flag left out of the list is never shown, whether it
    /// is set or not.
    /// </summary>
    private static readonly List<TmFlags> FlagsToDisplay = new()
    {
        TmFlags.Unreliable,
        TmFlags.Invalid,
        TmFlags.ResChannel,
        TmFlags.Requested,
        TmFlags.ManuallyBlocked,
        TmFlags.ManuallySet,
        TmFlags.LevelA,
        TmFlags.LevelB,
        TmFlags.LevelC,
        TmFlags.LevelD,
    };

    [Parameter, EditorRequired]
    public TmAnalog TmAnalog { get; set; } = null!;

    [Parameter]
    public EventCallback OnCloseRequested { get; set; }

    [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
    [Inject] private ITmService TmService { get; set; } = null!;

    /// <summary>
    /// Pairs with Dispose, which removes the handler so the analog no longer holds and re-renders a
    /// disposed component.
    /// </summary>
    protected override void OnInitialized() => TmAnalog.PropertyChanged += Refresh;

    /// <summary>
    /// The event may come from outside the renderer's context, so InvokeAsync moves StateHasChanged
    /// onto it.
    /// </summary>
    private void Refresh(object? sender, EventArgs e) => InvokeAsync(StateHasChanged);

    public void Dispose() => TmAnalog.PropertyChanged -= Refresh;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-4 space-y-4");

        builder.OpenElement(2, "div");
        builder.AddContent(3, TmAnalog.Name);
        builder.CloseElement();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "px-4 py-2 font-bold");
        builder.AddAttribute(6, "style", "background-color: #202020; color: #FFBE00");
        builder.AddContent(7, TmAnalog.ValueWithUnitString);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "space-y-2");
        foreach (var flag in FlagsToDisplay)
        {
            builder.OpenComponent<TmAnalogFlagIconTitle>(10);
            builder.AddComponentParameter(11, "Flag", flag);
            // An indicator is active only when every bit of its flag is set on the analog.
            builder.AddComponentParameter(12, "IsInactive", !TmAnalog.Flags.HasFlag(flag));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "flex flex-wrap gap-2");
        // Teleregulation needs both the analog's capability and the control-execution right;
        // without either, no teleregulation button renders.
        if (TmAnalog.HasTeleregulation && Infrastructure.CanUser(UserPermissions.TmTagControlExecution))
        {
            switch (TmAnalog.Teleregulation)
            {
                // Step gives separate up and down buttons, Code a single command by code, and any
                // other kind a command by value.
                case TmTeleregulation.Step:
                    RenderCommand(builder, 15, L.Scheme__TmAnalog_TeleregulateUpDescription, () => TmService.TeleregulateByStepUp(TmAnalog));
                    RenderCommand(builder, 16, L.Scheme__TmAnalog_TeleregulateDownDescription, () => TmService.TeleregulateByStepDown(TmAnalog));
                    break;
                case TmTeleregulation.Code:
                    RenderCommand(builder, 17, L.Scheme__TmAnalog_TeleregulateCommand, () => TmService.TeleregulateByCode(TmAnalog));
                    break;
                default:
                    RenderCommand(builder, 18, L.Scheme__TmAnalog_TeleregulateCommand, () => TmService.TeleregulateByValue(TmAnalog));
                    break;
            }
        }
        if (Infrastructure.CanUser(UserPermissions.TmTagManualSet))
        {
            RenderCommand(builder, 19, L.Scheme__TmAnalog_SetManually, () => TmService.SetAnalogManually(TmAnalog));
            // The label follows the current blocked state, and the click flips the ManuallyBlocked
            // flag.
            RenderCommand(builder, 20, TmAnalog.IsManuallyBlocked ? L.Scheme__TmAnalog_UnblockManually : L.Scheme__TmAnalog_BlockManually,
                () => TmService.ToggleAnalogFlags(TmAnalog, TmFlags.ManuallyBlocked));
            // The backdate command needs both the manual-set right and the scheme setting.
            if (Infrastructure.SchemeSettings.IsSetTmTagBackdateVisible)
                RenderCommand(builder, 21, L.Scheme__TmAnalog_SetBackdate, () => TmService.SetAnalogBackdateManually(TmAnalog));
        }
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "flex justify-between text-xs text-button-color");
        builder.OpenElement(24, "div");
        // Both footer divs always render, so with justify-between the time stays at the right even
        // when the address is hidden.
        if (Infrastructure.UserSettings.IsSchemeTmAddrVisible) builder.AddContent(25, TmAnalog.TmAddr.ToString());
        builder.CloseElement();
        builder.OpenElement(26, "div");
        // A null change time gives null content, which leaves the div empty.
        if (Infrastructure.UserSettings.IsSchemeTmChangeTimeVisible) builder.AddContent(27, TmAnalog.ChangeTime?.ToString("dd.MM.yyyy HH:mm:ss"));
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
        // The close request runs only after the command's task completes; if the command throws,
        // the dialog stays open.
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
