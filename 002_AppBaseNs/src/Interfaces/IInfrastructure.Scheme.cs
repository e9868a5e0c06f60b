namespace AppBaseNs.Interfaces
{
    /// <summary>The infrastructure members the scheme module (021) calls.</summary>
    public partial interface IInfrastructure
    {
        /// <summary>The user's directory for this connection (Infrastructure.UserDirPath).</summary>
        string UserDirPath { get; }
    }
}
