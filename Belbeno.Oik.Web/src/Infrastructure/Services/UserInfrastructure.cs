using System;
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Web.Infrastructure.Hubs;
using TmTopic = Belbeno.Oik.Tm.Interfaces.MqttKnownTopic;

namespace Belbeno.Oik.Web.Infrastructure.Services
{
    /// <summary>
    /// One signed-in user's own link to the TM server (through the Tm library, logged in as that user),
    /// the data API over it and the database connections the server hands out to it.
    /// </summary>
    public sealed class UserInfrastructure : ICommonInfrastructure, IDisposable
    {
        private static readonly object ConnectLock = new();

        private readonly OikDataApi _oikDataApi = new();
        private readonly OikSqlApi _oikSqlApi = new() { ApplicationName = ApplicationName };
        private int _cid;

        public const string ApplicationName = "Belbeno.Oik.Web";

        public string SessionId { get; } = Guid.NewGuid().ToString("N");

        public IOikDataApi OikDataApi => _oikDataApi;

        public TmUserInfo TmUserInfo { get; private set; }

        public UserInfo UserInfo { get; private set; }

        public bool IsConnected => _cid != 0 && Tms.IsConnected(_cid);

        public ICommonOikSqlConnection CreateOikSqlConnection() => _oikSqlApi.CreateConnection();

        /// <summary>
        /// Logs in to the TM server as the user (no user: as the web's own task); the server's refusal
        /// text when it refuses.
        /// </summary>
        public string Connect(string host, string server, string user, string password, TmSecurityAccessFlags accessFlags)
        {
            lock (ConnectLock)
            {
                // The library takes the credentials of the next connection globally.
                Tms.SetUserCredentials(user, password);
                _cid = Tms.Connect(host, server, ApplicationName, _oikDataApi.TmCallback);
            }
            if (!Tms.IsConnected(_cid))
            {
                var error = Tms.GetConnectionErrorText(_cid);
                Tms.Disconnect(_cid);
                _cid = 0;
                return string.IsNullOrEmpty(error) ? "Нет связи с сервером" : error;
            }
            _oikDataApi.SetCid(_cid);
            _oikSqlApi.UseTmServerCredentials(_cid, server);
            _oikDataApi.SetCreateOikSqlConnection(_oikSqlApi.CreateConnection);
            TmUserInfo = Tms.GetUserInfo(_cid, server);
            var permissions = Util.UserPermissionsUtil.PrepareUserPermissions(accessFlags, TmUserInfo);
            UserInfo = new UserInfo(true, TmUserInfo.Id, TmUserInfo.GroupId, TmUserInfo.Name, TmUserInfo.Category, permissions);
            return null;
        }

        /// <summary>
        /// A session without sign-in (anonymous access): every permission, as the client assumes.
        /// </summary>
        public void MarkAnonymous()
        {
            UserInfo = new UserInfo(false, permissions: (UserPermissions)ulong.MaxValue);
        }

        /// <summary>
        /// Relays the TM server's notices the web client reacts to.
        /// </summary>
        public async Task SubscribeMqtt(Action<TmTopic> onTopic)
        {
            _oikDataApi.MqttMessageReceived += (_, message) => onTopic((TmTopic)message.SubscriptionId);
            foreach (var topic in MqttRelay.RelayedTopics)
            {
                await _oikDataApi.MqttSubscribe(topic);
            }
        }

        public void Dispose()
        {
            var cid = Interlocked.Exchange(ref _cid, 0);
            if (cid != 0) Tms.Disconnect(cid);
        }
    }
}
