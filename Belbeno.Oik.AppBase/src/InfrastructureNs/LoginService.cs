using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>
    /// One login attempt cycle of the login window: the login settings last saved, the
    /// connection to the TM server through the Tm library (with the data API's callback), a test
    /// connection to the archive server, the user's info, the server's SQL redirector and a test
    /// connection to the OIK database. Ok
    /// hands the connection to the infrastructure; otherwise disposing disconnects it.
    /// </summary>
    internal sealed class LoginService : IDisposable
    {
        private const string ApplicationName = "Belbeno.Oik.App";

        private readonly Infrastructure _infr;
        private TmUserInfo _userInfo;
        private bool _isHandedOver;

        public LoginService(Infrastructure infr)
        {
            _infr = infr;
            var settings = infr.LocalSettings;
            LoginInfo = new LoginInfo
            {
                MainServerInput = settings.MainServerInput,
                BackupServerInput = settings.BackupServerInput,
                User = settings.User,
                IsSmartCardMode = settings.IsSmartCardMode,
                SqlUser = settings.SqlUser,
                SqlDbname = settings.SqlDbname,
                SqlConnectTimeoutInSec = settings.SqlConnectTimeoutInSec,
            };
            LoginInfo.Coerce();
        }

        public LoginInfo LoginInfo { get; }

        public int TmCid { get; private set; }

        public void SetUserCredentials(string password) => Tms.SetUserCredentials(LoginInfo.User, password);

        /// <summary>
        /// Connects in the order the results tell: server input, TM server, archive server (a test
        /// connection), user info, the server's licence for this client, SQL redirector, database.
        /// </summary>
        public async Task<(LoginResult Result, string Message)> TryConnect()
        {
            try
            {
                if (!LoginInfo.BuildTmConnectionString())
                    return (LoginResult.MissingMainServerInput, null);

                var host = LoginInfo.MainMachineTms;
                var tmServer = LoginInfo.MainTms;
                TmCid = await Task.Run(() => Tms.Connect(host, tmServer, ApplicationName, _infr.OikDataApi.TmCallback));
                if (TmCid == 0 || !Tms.IsConnected(TmCid))
                    return (LoginResult.TmsConnectFailed, TmCid == 0 ? null : Tms.GetConnectionErrorText(TmCid));

                var rbsCid = await Task.Run(() => Tms.Connect(LoginInfo.MainMachineRbs, LoginInfo.MainRbs, ApplicationName));
                var isRbsConnected = rbsCid != 0 && Tms.IsConnected(rbsCid);
                var rbsError = rbsCid == 0 || isRbsConnected ? null : Tms.GetConnectionErrorText(rbsCid);
                if (rbsCid != 0) Tms.Disconnect(rbsCid);
                if (!isRbsConnected)
                    return (LoginResult.RbsConnectFailed, rbsError);

                _userInfo = Tms.GetUserInfo(TmCid, tmServer);
                if (_userInfo == null)
                    return (LoginResult.NoUserInfo, null);

                if (!Tms.IsClientLicensed(TmCid))
                    return (LoginResult.Client10LicenseMissing, null);

                if (!_infr.OikSqlApi.UseTmServerCredentials(TmCid, tmServer))
                    return (LoginResult.NoSqlRedirector, null);
                LoginInfo.SqlRedirectorPort = _infr.OikSqlApi.Port;

                using (var sql = _infr.OikSqlApi.CreateConnection())
                {
                    await sql.OpenAsync();
                }
            }
            catch (Npgsql.NpgsqlException e)
            {
                return (LoginResult.NoSqlConnection, e.Message);
            }
            catch (Exception e)
            {
                return (LoginResult.Exception, e.Message);
            }
            return (LoginResult.Ok, null);
        }

        /// <summary>The login is done: the infrastructure takes over the connection.</summary>
        public void Ok()
        {
            LoginInfo.IsLoginDone = true;
            _infr.OnLoginSucceeded(LoginInfo, TmCid, _userInfo);
            _isHandedOver = true;
        }

        public void Disconnect()
        {
            if (TmCid != 0 && !_isHandedOver)
                Tms.Disconnect(TmCid);
            TmCid = 0;
            _userInfo = null;
        }

        public void Dispose()
        {
            if (!_isHandedOver)
                Disconnect();
        }
    }
}
