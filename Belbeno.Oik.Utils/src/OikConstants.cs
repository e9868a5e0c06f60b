/*
 * Holds a single shared integer constant, 500.
 */
namespace Belbeno.Oik.Utils;

public static class OikConstants
{
    public const int CimNextIdCustomBegin = 500;
}
