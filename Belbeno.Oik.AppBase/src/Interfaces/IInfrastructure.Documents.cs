namespace AppBaseNs.Interfaces
{
    /// <summary>The infrastructure members the documents module (020) calls.</summary>
    public partial interface IInfrastructure
    {
        /// <summary>A printer is installed, so the documents offer printing.</summary>
        bool IsPrintAvailable { get; }

        string UserDirPath { get; }

        string EnsureReportsPath();

        /// <summary>The connection string of the OIK database that report data sources use.</summary>
        string GetOikSqlConnectionString();
    }
}
