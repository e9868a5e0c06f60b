using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belbeno.Oik.Tm.Interfaces
{
  /// <summary>The outcome of a telecontrol script check: whether it holds, and its conditions.</summary>
  public record TmScriptCheckResult(bool CheckResult, IReadOnlyCollection<TmControlScriptCondition> Conditions);

  /// <summary>
  /// Telecontrol and teleregulation of one user: validation (defined, rights, reliable position),
  /// script checks and the commands.
  /// </summary>
  public interface ITmTelecontrolService
  {
    TmTelecontrolValidationResult Validate(TmStatus status);
    TmTeleregulateValidationResult Validate(TmAnalog analog);
    bool CanOverrideScript();
    Task<TmScriptCheckResult> CheckScriptExplicitly(TmStatus status, int explicitNewStatus);
    Task<TmScriptCheckResult> CheckScript(TmAnalog analog);
    Task<TmTelecontrolResult> ExecuteExplicitly(TmStatus status, int explicitNewStatus, bool overrideScript = false);
    Task<TmTelecontrolResult> TeleregulateByStepUp(TmAnalog analog, bool overrideScript = false);
    Task<TmTelecontrolResult> TeleregulateByStepDown(TmAnalog analog, bool overrideScript = false);
    Task<TmTelecontrolResult> TeleregulateByCode(TmAnalog analog, int code, bool overrideScript = false);
    Task<TmTelecontrolResult> TeleregulateByValue(TmAnalog analog, float value, bool overrideScript = false);
    Task InputTelecontrolPassword(string password);
  }
}
