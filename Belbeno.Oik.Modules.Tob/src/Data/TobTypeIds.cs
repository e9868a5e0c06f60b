/*
 * Fixed integer codes for tob_type values; XsdeParser writes VirtualConnectivityNode as the type
 * of every virtual node row.
 */
namespace Belbeno.Oik.Modules.Tob.Data;

public static class TobTypeIds
{
    public const int SchemeInterfacePoint = 28;

    public const int VirtualConnectivityNode = 65001;

    public const int Link = 65002;

    public const int Source = 65010;

    public const int PointNode = 65020;

    public const int PinNode = 65021;
}
