namespace AppBaseNs.InfrastructureNs
{
    /// <summary>The login form's inputs whose history is kept (Infrastructure.TryGetInputList).</summary>
    public enum InputApplication
    {
        MainServer,
        BackupServer,
    }
}
