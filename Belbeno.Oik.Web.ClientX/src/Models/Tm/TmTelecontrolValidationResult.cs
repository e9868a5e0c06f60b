/*
 * Telecontrol check outcomes; Ok is zero, so an unset result equals Ok.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public enum TmTelecontrolValidationResult
{
    Ok,
    StatusHasNoTelecontrol,
    Forbidden,
    StatusIsUnreliable
}
