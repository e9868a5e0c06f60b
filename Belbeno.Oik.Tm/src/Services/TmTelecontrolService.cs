/*
 * Checks whether the current user may switch a status or regulate an analog and whether the
 * point's state allows it, runs the server-side script checks, and sends the commands through the
 * data API. Validate reads rights from the infrastructure's user info and flags from the point
 * itself, without calling the server. The Check methods and the command methods go to the API.
 * Each command method first overrides the telecontrol script when asked, and sends the command
 * only after that completes, so an override that throws keeps the command from being sent.
 */
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Services
{
  /// <summary>
  /// Telecontrol through the data API, checked against the user's rights and the point's state.
  /// </summary>
  public class TmTelecontrolService : ITmTelecontrolService
  {
    private readonly ICommonInfrastructure _infr;
    private readonly IOikDataApi _api;

    public TmTelecontrolService(ICommonInfrastructure infr, IOikDataApi api)
    {
      _infr = infr;
      _api = api;
    }

    /// <summary>
    /// Missing user info yields null, which the `== true` comparison turns into false, so with no
    /// user info every right check fails.
    /// </summary>
    private bool HasAccess(TmUserPermissions permissions) => _infr.TmUserInfo?.HasAccess(permissions) == true;

    /// <summary>
    /// A status can be switched when it has telecontrol, the user has the telecontrol right, and
    /// its position is known: reliable, valid, and neither break, malfunction nor intermediate.
    /// </summary>
    public TmTelecontrolValidationResult Validate(TmStatus status)
    {
      // The checks run in order and the first failure wins. A status without telecontrol reports
      // IsNotDefined even for a user without the right, and the right check comes before any
      // reliability flag.
      if (status == null || !status.HasTelecontrol) return TmTelecontrolValidationResult.IsNotDefined;
      if (!HasAccess(TmUserPermissions.Telecontrol)) return TmTelecontrolValidationResult.HasNoAccess;
      if (status.IsUnreliable || status.IsInvalid || status.IsBreak || status.IsMalfunction || status.IsIntermediate)
      {
        return TmTelecontrolValidationResult.ReliabilityIsBad;
      }
      return TmTelecontrolValidationResult.Ok;
    }

    public TmTeleregulateValidationResult Validate(TmAnalog analog)
    {
      if (analog == null || !analog.HasTeleregulation) return TmTeleregulateValidationResult.AnalogHasNoTeleregulation;
      if (!HasAccess(TmUserPermissions.Telecontrol)) return TmTeleregulateValidationResult.Forbidden;
      // Analogs are judged only by the unreliable and invalid flags, while statuses are also
      // judged by break, malfunction and intermediate. Teleregulation is guarded by the same
      // Telecontrol right as switching.
      if (analog.IsUnreliable || analog.IsInvalid) return TmTeleregulateValidationResult.AnalogIsUnreliable;
      return TmTeleregulateValidationResult.Ok;
    }

    /// <summary>
    /// Overriding a script needs a right of its own, separate from the Telecontrol right that
    /// Validate checks.
    /// </summary>
    public bool CanOverrideScript() => HasAccess(TmUserPermissions.ExecuteScriptTelecontrols);

    public async Task<TmScriptCheckResult> CheckScriptExplicitly(TmStatus status, int explicitNewStatus)
    {
      var (isMet, conditions) = await _api.TmsApi.CheckTelecontrolScriptExplicitly(status, explicitNewStatus).ConfigureAwait(false);
      return new TmScriptCheckResult(isMet, conditions);
    }

    public async Task<TmScriptCheckResult> CheckScript(TmAnalog analog)
    {
      var (isAllowed, conditions) = await _api.CheckTeleregulationScript(analog).ConfigureAwait(false);
      return new TmScriptCheckResult(isAllowed, conditions);
    }

    public async Task<TmTelecontrolResult> ExecuteExplicitly(TmStatus status, int explicitNewStatus, bool overrideScript = false)
    {
      await OverrideScriptIfAsked(overrideScript).ConfigureAwait(false);
      return await _api.TelecontrolExplicitly(status, explicitNewStatus).ConfigureAwait(false);
    }

    public async Task<TmTelecontrolResult> TeleregulateByStepUp(TmAnalog analog, bool overrideScript = false)
    {
      await OverrideScriptIfAsked(overrideScript).ConfigureAwait(false);
      return await _api.TeleregulateByStepUp(analog).ConfigureAwait(false);
    }

    public async Task<TmTelecontrolResult> TeleregulateByStepDown(TmAnalog analog, bool overrideScript = false)
    {
      await OverrideScriptIfAsked(overrideScript).ConfigureAwait(false);
      return await _api.TeleregulateByStepDown(analog).ConfigureAwait(false);
    }

    public async Task<TmTelecontrolResult> TeleregulateByCode(TmAnalog analog, int code, bool overrideScript = false)
    {
      await OverrideScriptIfAsked(overrideScript).ConfigureAwait(false);
      return await _api.TeleregulateByCode(analog, code).ConfigureAwait(false);
    }

    public async Task<TmTelecontrolResult> TeleregulateByValue(TmAnalog analog, float value, bool overrideScript = false)
    {
      await OverrideScriptIfAsked(overrideScript).ConfigureAwait(false);
      return await _api.TeleregulateByValue(analog, value).ConfigureAwait(false);
    }

    public Task InputTelecontrolPassword(string password) => _api.InputTelecontrolPassword(password);

    /// <summary>
    /// With false nothing goes to the server here, and the caller sends its command at once.
    /// </summary>
    private async Task OverrideScriptIfAsked(bool overrideScript)
    {
      if (overrideScript)
      {
        await _api.TmsApi.OverrideTelecontrolScript().ConfigureAwait(false);
      }
    }
  }
}
