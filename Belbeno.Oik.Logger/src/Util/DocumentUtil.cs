/*
 * Maps ownership codes 1 to 3 to public, group and personal labels. Any other value gives an empty
 * string.
 */
namespace Belbeno.Oik.Logger.Util;

public static class DocumentUtil
{
    public static string GetOwnershipDescription(int ownership)
    {
        return ownership switch
        {
            1 => "Общедоступный",
            2 => "Групповой",
            3 => "Личный",
            _ => string.Empty
        };
    }
}
