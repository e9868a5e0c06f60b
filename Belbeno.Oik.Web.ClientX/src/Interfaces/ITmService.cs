/*
 * Asynchronous contract for commands on TmStatus and TmAnalog objects. It covers telecontrol,
 * regulation by code, value or step, and manual or backdated setting of values. It also covers
 * normal-status commands, flag toggles and acknowledgement.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.ClientX.Interfaces;

public interface ITmService
{
    Task Telecontrol(TmStatus tmStatus, Tob tob = null);
    Task TeleregulateByCode(TmAnalog tmAnalog);
    Task TeleregulateByValue(TmAnalog tmAnalog);
    Task TeleregulateByStepDown(TmAnalog tmAnalog);
    Task TeleregulateByStepUp(TmAnalog tmAnalog);
    Task SetNormalStatus(TmStatus tmStatus, TmCommandNormalStatus command);
    Task SwitchStatusManually(TmStatus tmStatus, Tob tob = null);
    Task SetStatusBackdateManually(TmStatus tmStatus);
    Task SetAnalogManually(TmAnalog tmAnalog);
    Task SetAnalogBackdateManually(TmAnalog tmAnalog);
    /// <summary>
    /// When no command is passed, both flag-toggle methods use TmToggleFlagCommand.Leave.
    /// </summary>
    Task ToggleStatusFlags(TmStatus tmStatus, TmFlags flags, TmToggleFlagCommand command = TmToggleFlagCommand.Leave);
    Task ToggleAnalogFlags(TmAnalog tmAnalog, TmFlags flags, TmToggleFlagCommand command = TmToggleFlagCommand.Leave);
    Task Ack(TmTag tmTag);
    /// <summary>
    /// This overload acknowledges several status and analog items in one call, while Ack(TmTag)
    /// takes a single tag.
    /// </summary>
    Task Ack(List<TmStatus> tmStatuses, List<TmAnalog> tmAnalogs);
}
