namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>
/// User action categories with explicit values 0 to 7, None being zero.
/// </summary>
public enum TmUserActionCategory
{
    None = 0,
    Audit = 1,
    Documents = 2,
    Placards = 3,
    Bindings = 4,
    Settings = 5,
    Message = 6,
    Tm = 7,
}
