/*
 * Summarises active alerts with tma above zero into a digest of presence and unacknowledged flags
 * for discrete and analog values. One grouped query returns, per telemetry type, whether any
 * matching alert is unacknowledged (bool_or). The loop folds these rows into four flags, and the
 * method returns AlertsDigest.Empty when neither kind has an alert.
 */
using System.Threading.Tasks;
using AppBaseNs.TmServices;
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Utils;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        public async Task<AlertsDigest> GetAlertsDigest()
        {
            using var cn = _infr.CreateOikSqlConnection();
            await cn.OpenAsync().ConfigureAwait(false);
            // Each row is one distinct tm_type, so a type appears at most once, and unack is true
            // when at least one of its alerts is unacknowledged.
            var stateDigestResult = (await cn.DbConnection
                    .QueryAsync<(short tmType, bool unack)>(
                        @"SELECT tm_type, bool_or(unack) 
                            FROM oik_alerts 
                            WHERE active = true AND tma > 0
                            GROUP BY tm_type")
                    .ConfigureAwait(false))
                .AsList();
            var discreteHasAlert = false;
            var discreteUnackedAlert = false;
            var analogHasAlert = false;
            var analogUnackedAlert = false;
            foreach (var (tmType, unack) in stateDigestResult)
            {
                // Rows whose type maps to anything other than Status or Analog are skipped and do
                // not affect the flags.
                switch (((TmNativeDefs.TmDataTypes)tmType).ToTmType())
                {
                    case TmType.Status:
                        discreteHasAlert = true;
                        if (unack)
                            discreteUnackedAlert = true;
                        break;
                    case TmType.Analog:
                        analogHasAlert = true;
                        if (unack)
                            analogUnackedAlert = true;
                        break;
                }
            }

            // If rows exist only for other types, the result is still Empty.
            if (!analogHasAlert && !discreteHasAlert)
                return AlertsDigest.Empty;
            // The first sub-digest carries presence and the second carries unacknowledged state,
            // each given in discrete, analog order.
            return new AlertsDigest(new AlertsSubDigest(discreteHasAlert, analogHasAlert),
                new AlertsSubDigest(discreteUnackedAlert, analogUnackedAlert));
        }
    }
}
