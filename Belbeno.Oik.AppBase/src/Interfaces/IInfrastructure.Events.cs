namespace AppBaseNs.Interfaces
{
    public partial interface IInfrastructure
    {
        /// <summary>What the TM server of this session offers (read at login).</summary>
        TmServerFeatures TmServerFeatures { get; }

        void ShowDocumentForLiveEventMonitor(string monitorId = null, bool useSingleton = true, IWorkspaceHolder preferredHolder = null);
    }
}
