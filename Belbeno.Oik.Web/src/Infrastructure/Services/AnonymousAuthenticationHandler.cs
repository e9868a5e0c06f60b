/*
 * Authenticates the requests that Program's policy scheme forwards here, those with neither an
 * Authorization header nor an access_token. With anonymous access off it returns NoResult, so
 * [Authorize] refuses the request. With it on, it builds a principal from the shared anonymous
 * session. That principal has the same session id and permission claims a token carries, so
 * UserService and the permission policies treat it like a signed-in session.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Belbeno.Oik.Web.Infrastructure.Services
{
    /// <summary>
    /// With anonymous access allowed (SecurityConfig.AllowAnonymous), a request without a token is
    /// the shared anonymous session, which has every permission, as the client assumes.
    /// </summary>
    public class AnonymousAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        /// <summary>
        /// Both the scheme registration and the policy scheme's forward selector use this name.
        /// </summary>
        public const string SchemeName = "Anonymous";

        private readonly SecurityConfig _securityConfig;
        private readonly UserSessions _sessions;

        public AnonymousAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger,
            UrlEncoder encoder, SecurityConfig securityConfig, UserSessions sessions)
            : base(options, logger, encoder)
        {
            _securityConfig = securityConfig;
            _sessions = sessions;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (!_securityConfig.AllowAnonymous)
                return Task.FromResult(AuthenticateResult.NoResult());
            var session = _sessions.GetAnonymous();
            // GetAnonymous returns null when the TM server refuses the anonymous sign-in; Fail
            // leaves the request unauthenticated with the no-connection text.
            if (session == null)
                return Task.FromResult(AuthenticateResult.Fail("Нет связи с сервером"));
            var identity = new ClaimsIdentity(new[]
            {
                new Claim(UserService.SessionClaim, session.SessionId),
                new Claim(TokenIssuer.PermissionsClaim, ((ulong)session.UserInfo.Permissions).ToString()),
            }, SchemeName);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
        }
    }
}
