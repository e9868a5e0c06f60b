namespace Belbeno.Oik.Tm.Interfaces.CfsDefs;

/// <summary>
/// Constants of the configuration service (CFS) native API.
/// </summary>
public static class CFS_Native_Defs
{
}
