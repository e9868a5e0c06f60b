/*
 * Provides a single scheme identifier as a shared compile-time constant.
 */
namespace Belbeno.Oik.Modules.Tob.Data;

public static class TobConsts
{
    public const int GeneralSchemeId = 65535;    
}
