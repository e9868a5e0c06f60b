using System.Timers;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Model;
using Belbeno.Oik.Tm.Records;

namespace AppNs.Ui.Aaa {
    public sealed class DirectSqlConnection : CommonOikSqlConnection {
        #region Construction and destruction

        public DirectSqlConnection() {
        }

        #endregion

        #region Overriden CommonOikSqlConnection members

        /// <summary>
        /// The connection string is fixed here: the host, port, database and credentials cannot be
        /// changed without rebuilding.
        /// </summary>
        protected override string BuildConnectionString()
        {
            return
                @"Host=10.0.1.12;
                Port=5432;
                Database=oikdb;
                Username=postgres;
                Password=YOUR_DB_PASSWORD";
        }

        #endregion
    }
}
