/*
 * Gives the two actions for a scheme active zone: open the scheme in the current tab (0) or in a
 * new tab (1).
 */
namespace AppBaseNs.DataServices
{
    public enum SchemeActiveZoneActionType
    {
        OpenSchemeInThisTab = 0,
        OpenSchemeInNewTab = 1
    }
}
