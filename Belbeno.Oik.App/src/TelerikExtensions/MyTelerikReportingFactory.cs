using Telerik.Reporting.Processing.Data;

using System.Windows;


namespace AppNs.TelerikExtensions
{
    /// <summary>
    /// Registers 'Npgsql.NpgsqlFactory' as a data provider for Telerik Reporting.
    /// </summary>
    public static class MyTelerikReportingFactory
    {
        public static void Register()
        {
            // Reports must name the provider "OikNpgsql". The type string is resolved by assembly
            // name and public key token, so the loaded Npgsql assembly must match both.
            DbProviderFactories.RegisterFactory("OikNpgsql", "Npgsql.NpgsqlFactory, Npgsql, Culture=neutral, PublicKeyToken=5d8b90d52f46fda7");
        }
    }
}
