using System;
using System.Collections.Concurrent;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Hubs;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;

namespace Belbeno.Oik.Web.Infrastructure.Services
{
    /// <summary>
    /// The live sessions by the id their token carries: each holds its user's infrastructure until
    /// sign-out (or the host stops). A token whose session is gone is refused.
    /// </summary>
    public sealed class UserSessions : IDisposable
    {
        private readonly ConcurrentDictionary<string, UserInfrastructure> _sessions = new();
        private readonly IHubContext<MqttHub> _hub;

        public string Host { get; }
        public string Server { get; }
        public TmSecurityAccessFlags AccessFlags { get; }

        public UserSessions(IConfiguration configuration, IHubContext<MqttHub> hub)
        {
            _hub = hub;
            Host = configuration["Tm:Host"] ?? ".";
            Server = configuration["Tm:Server"] ?? "TMS";
            AccessFlags = Enum.TryParse<TmSecurityAccessFlags>(configuration["Tm:AccessFlags"], out var flags)
                ? flags
                : TmSecurityAccessFlags.None;
        }

        /// <summary>
        /// Opens a session logged in as the user; the refusal text when the server refuses.
        /// </summary>
        public (UserInfrastructure, string) SignIn(string user, string password, bool anonymous)
        {
            var infrastructure = new UserInfrastructure();
            var error = infrastructure.Connect(Host, Server, anonymous ? string.Empty : user, anonymous ? string.Empty : password, AccessFlags);
            if (error != null)
            {
                infrastructure.Dispose();
                return (null, error);
            }
            if (anonymous) infrastructure.MarkAnonymous();
            _sessions[infrastructure.SessionId] = infrastructure;
            _ = infrastructure.SubscribeMqtt(topic => MqttRelay.Relay(_hub, infrastructure.SessionId, topic));
            return (infrastructure, null);
        }

        private readonly object _anonymousLock = new();
        private UserInfrastructure _anonymous;

        /// <summary>
        /// The one session that requests without a token share when anonymous access is allowed;
        /// null when the server refuses it.
        /// </summary>
        public UserInfrastructure GetAnonymous()
        {
            lock (_anonymousLock)
            {
                if (_anonymous == null || Find(_anonymous.SessionId) == null)
                    _anonymous = SignIn(null, null, true).Item1;
                return _anonymous;
            }
        }

        public UserInfrastructure Find(string sessionId)
            => sessionId != null && _sessions.TryGetValue(sessionId, out var infrastructure) ? infrastructure : null;

        public void SignOut(string sessionId)
        {
            if (sessionId != null && _sessions.TryRemove(sessionId, out var infrastructure))
                infrastructure.Dispose();
        }

        public void Dispose()
        {
            foreach (var infrastructure in _sessions.Values) infrastructure.Dispose();
            _sessions.Clear();
        }
    }
}
