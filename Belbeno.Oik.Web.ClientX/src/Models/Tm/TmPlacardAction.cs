/*
 * Three placard actions, with None at zero so an unset value equals None.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public enum TmPlacardAction
{
    None,
    Ground,
    Gap,
}
