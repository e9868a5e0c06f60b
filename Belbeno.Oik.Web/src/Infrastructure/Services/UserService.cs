/*
 * Finds the request's user by the session id in the authenticated principal's "sid" claim. Both
 * TokenIssuer and the anonymous handler set that claim. The session's UserInfrastructure comes
 * from the singleton UserSessions, and the document read rights follow from its permission flags.
 * The service is scoped to the request, while the sessions outlive it.
 */
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Http;

namespace Belbeno.Oik.Web.Infrastructure.Services
{
    /// <summary>
    /// The user of the current request, found by the session id of its token.
    /// </summary>
    public class UserService : IUserService
    {
        /// <summary>The token's claim holding the session id.</summary>
        public const string SessionClaim = "sid";

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly UserSessions _sessions;

        public UserService(IHttpContextAccessor httpContextAccessor, UserSessions sessions)
        {
            _httpContextAccessor = httpContextAccessor;
            _sessions = sessions;
        }

        /// <summary>
        /// Null without an HttpContext or a sid claim. UserSessions.Find returns null for null, so
        /// the lookup below then throws TokenException.
        /// </summary>
        public string CurrentSessionId => _httpContextAccessor.HttpContext?.User.FindFirst(SessionClaim)?.Value;

        public UserInfrastructure GetCurrentUserInfrastructure(bool requireConnection = true)
        {
            var infrastructure = _sessions.Find(CurrentSessionId) ?? throw new TokenException();
            // With requireConnection false, the user query and the report resolver still get the
            // session while its TM link is down.
            if (requireConnection && !infrastructure.IsConnected)
                throw new ServerNotConnectedException();
            return infrastructure;
        }

        public UserInfo GetCurrentUserInfo() => GetCurrentUserInfrastructure(false).UserInfo;

        public bool CanReadAllDocuments(UserInfo user) => user.Permissions.HasFlag(UserPermissions.ReadAllDocuments);

        public bool CanReadCollectiveDocuments(UserInfo user) => user.Permissions.HasFlag(UserPermissions.ReadCollectiveDocuments);

        public bool CanReadGroupDocuments(UserInfo user) => user.Permissions.HasFlag(UserPermissions.ReadGroupDocuments);

        public bool CanReadDocument(int? userId, int? groupId, UserInfo user = null)
        {
            user ??= GetCurrentUserInfo();
            // Take a user with Id 5, GroupId 2 and only ReadGroupDocuments. A document (7, 2) is
            // readable through its group, and (5, 3) because it is the user's own. A collective
            // (null, null) is not readable: the user lacks the collective flag, and null matches
            // neither 2 nor 5.
            return CanReadAllDocuments(user) ||
                   (CanReadCollectiveDocuments(user) && userId == null && groupId == null) ||
                   (CanReadGroupDocuments(user) && groupId == user.GroupId) ||
                   userId == user.Id;
        }
    }
}
