/*
 * Alert importance levels stored in reverse of their name digit: Imp3 is 0 and Imp0 is 3.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Alerts;

public enum TmAlertImportance
{
    Imp3 = 0,
    Imp2 = 1,
    Imp1 = 2,
    Imp0 = 3,
}
