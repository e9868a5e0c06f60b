using System;
using System.Threading.Tasks;
using Belbeno.Oik.Web.Infrastructure.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using SharedTopic = Belbeno.Oik.Web.Shared.Models.MqttKnownTopic;
using TmTopic = Belbeno.Oik.Tm.Interfaces.MqttKnownTopic;

namespace Belbeno.Oik.Web.Infrastructure.Hubs
{
    /// <summary>
    /// The hub at HubDefs.MqttHubRoute: a browser joins the group of its session, and receives the
    /// TM server's notices that its session's connection gets (HubDefs.MqttHubMethod).
    /// </summary>
    [Authorize]
    public class MqttHub : Hub
    {
        public override async Task OnConnectedAsync()
        {
            var sessionId = Context.User?.FindFirst(UserService.SessionClaim)?.Value;
            if (sessionId != null)
                await Groups.AddToGroupAsync(Context.ConnectionId, sessionId);
            await base.OnConnectedAsync();
        }
    }

    public static class MqttRelay
    {
        /// <summary>The topics the web client reacts to.</summary>
        public static readonly TmTopic[] RelayedTopics =
        {
            TmTopic.TopologyChangeAll, TmTopic.TopologyChangeSome,
            TmTopic.PlacardAdd, TmTopic.PlacardEdit, TmTopic.PlacardRemove,
            TmTopic.PortableGroundPermit, TmTopic.PortableGroundForbid,
            TmTopic.TmAlertAdd, TmTopic.TmAlertRemove, TmTopic.TmAlertChange,
            TmTopic.TmTagBlockEventsTemporarily, TmTopic.TmTagUnblockEvents,
            TmTopic.ServerProblem, TmTopic.ServerReconnect,
        };

        /// <summary>The client's topic of the same name; Unknown for a topic it does not know.</summary>
        public static SharedTopic ToSharedTopic(TmTopic topic)
        {
            foreach (var name in Enum.GetNames<TmTopic>())
            {
                if (Enum.Parse<TmTopic>(name) == topic && Enum.TryParse<SharedTopic>(name, out var shared))
                    return shared;
            }
            return SharedTopic.Unknown;
        }

        public static Task Relay(IHubContext<MqttHub> hub, string sessionId, TmTopic topic)
        {
            var shared = ToSharedTopic(topic);
            return shared == SharedTopic.Unknown
                ? Task.CompletedTask
                : hub.Clients.Group(sessionId).SendAsync(Shared.Models.HubDefs.MqttHubMethod, shared);
        }
    }
}
