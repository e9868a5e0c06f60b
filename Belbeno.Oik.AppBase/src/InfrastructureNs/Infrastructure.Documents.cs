/*
 * Reports whether this machine has any print queue and passes on the OIK database connection
 * string held by the SQL API.
 */
using System.Linq;
using System.Printing;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>The infrastructure members the documents module (020) calls.</summary>
    public abstract partial class Infrastructure
    {
        public bool IsPrintAvailable
        {
            get
            {
                // A print server object is opened and disposed on every read, so each read queries
                // the queues again.
                using var printServer = new LocalPrintServer();
                return printServer.GetPrintQueues().Any();
            }
        }

        public string GetOikSqlConnectionString() => OikSqlApi.ConnectionString;
    }
}
