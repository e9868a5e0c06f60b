/*
 * Groups named integer constants that serve as database variable identifiers.
 */
namespace Belbeno.Oik.Utils;

public static class DbVarIds
{
    public const int SoundsTimestamp = 100;
    public const int CimNextId = 200;
    public const int CimImplementationVersion = 201;

}
