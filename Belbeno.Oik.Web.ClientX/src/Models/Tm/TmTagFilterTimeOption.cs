/*
 * Two time-comparison options numbered from 1, so the default zero matches neither.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public enum TmTagFilterTimeOption
{
    IsLaterThan = 1,
    IsEarlierThan = 2
}
