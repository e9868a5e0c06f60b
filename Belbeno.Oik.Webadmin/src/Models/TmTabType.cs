/*
 * Tab kinds, with Unknown as the zero default ahead of Tms and Delta.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public enum TmTabType
    {
        Unknown,
        Tms,
        Delta,
    }
}
