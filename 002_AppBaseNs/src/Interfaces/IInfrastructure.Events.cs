namespace AppBaseNs.Interfaces
{
    public partial interface IInfrastructure
    {
        void ShowDocumentForLiveEventMonitor(string monitorId = null, bool useSingleton = true, IWorkspaceHolder preferredHolder = null);
    }
}
