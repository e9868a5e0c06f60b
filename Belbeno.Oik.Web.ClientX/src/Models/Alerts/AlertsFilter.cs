/*
 * Holds the alert list's visibility filter: four importance flags plus two flags named for status
 * and analog, and all six are on after construction. AllowedToShowImp and ToggleAllowedToShow map
 * an importance value to its flag, and IsDefault reports whether the filter still lets everything
 * through.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Alerts;

public class AlertsFilter
{
    public bool Imp0 { get; set; }
    public bool Imp1 { get; set; }
    public bool Imp2 { get; set; }
    public bool Imp3 { get; set; }

    public bool ShowHasTmStatus { get; set; }
    public bool ShowHasTmAnalog { get; set; }

    /// <summary>
    /// True only while all six flags are set, as Clear leaves them; turning off any one flag makes
    /// it false.
    /// </summary>
    public bool IsDefault => Imp0 && Imp1 && Imp2 && Imp3 && ShowHasTmStatus && ShowHasTmAnalog;
    
    public AlertsFilter()
    {
        Clear();
    }
    
    public void Clear()
    {
        Imp0 = true;
        Imp1 = true;
        Imp2 = true;
        Imp3 = true;

        ShowHasTmStatus = true;
        ShowHasTmAnalog = true;
    }
    
    /// <summary>
    /// Any importance value outside the four handled cases is treated as hidden.
    /// </summary>
    public bool AllowedToShowImp(TmAlertImportance importance)
    {
        return importance switch
        {
            TmAlertImportance.Imp3 => Imp3,
            TmAlertImportance.Imp2 => Imp2,
            TmAlertImportance.Imp1 => Imp1,
            TmAlertImportance.Imp0 => Imp0,
            _ => false
        };
    }

    /// <summary>
    /// Any importance value outside the four handled cases falls through the switch and leaves
    /// every flag unchanged.
    /// </summary>
    public void ToggleAllowedToShow(TmAlertImportance importance)
    {
        switch (importance)
        {
            case TmAlertImportance.Imp3:
                Imp3 = !Imp3;
                break;
            case TmAlertImportance.Imp2:
                Imp2 = !Imp2;
                break;
            case TmAlertImportance.Imp1:
                Imp1 = !Imp1;
                break;
            case TmAlertImportance.Imp0:
                Imp0 = !Imp0;
                break;
        }
    }
}
