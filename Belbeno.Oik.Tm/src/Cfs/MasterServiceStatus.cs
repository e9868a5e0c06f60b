namespace Belbeno.Oik.Tm.Interfaces.CfsDefs
{
    /// <summary>Состояние главной службы. Run/Running и Srv - имена разных версий.</summary>
    public enum MasterServiceStatus
    {
        Stopped = 0,
        Running = 1,
        Run = Running,
        Srv = Running,
    }
}
