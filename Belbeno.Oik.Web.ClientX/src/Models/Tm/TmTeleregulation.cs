/*
 * Four teleregulation kinds; None is zero, so an unset value equals None.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public enum TmTeleregulation
{
    None,
    Step,
    Code,
    Value
}
