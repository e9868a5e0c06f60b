/*
 * Node kinds, with Unknown first so that the default value reads as Unknown.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public enum MsNodeType
    {
        Unknown,
        MasterService,
        Tm,
        Rb,
        Delta,
        TmCalc,
        ExternalTask,
        AutoBackup,
    }
}
