/*
 * Builds the Blazor Server authentication state from the shared OIK connection. A logged-in user
 * becomes an identity named by login, with @host added unless the host is local, plus one role
 * claim for each access-right flag set in the computer's access mask. The state is rebuilt
 * whenever an AuthStateChanged message arrives on the event bus. Every 10 seconds the base
 * provider's revalidation either reloads connection info or logs in again, and it always reports
 * the state as still valid. The subscription made in the constructor is removed in Dispose.
 */
using System.Security.Claims;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;

namespace Belbeno.Oik.Webadmin.Services;

public class OikAuthenticationService : RevalidatingServerAuthenticationStateProvider
{
    private readonly ILogger<OikAuthenticationService> _logger;
    private readonly ProtectedSessionStorage _protectedSessionStore;
    private readonly IEventBus _eventBus;
    private readonly IOikConnection _oikConnection;
    protected override TimeSpan RevalidationInterval { get; }
    public AuthenticationState AuthenticationState { get; private set; }

    public OikAuthenticationService(ILoggerFactory loggerFactory, ProtectedSessionStorage protectedSessionStore,
        IEventBus eventBus, IOikConnection oikConnection) : base(loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<OikAuthenticationService>();
        _protectedSessionStore = protectedSessionStore;
        _eventBus = eventBus;
        _oikConnection = oikConnection;
        _eventBus.Subscribe<AuthStateChanged>(HandleLoginStatusChange);
        RevalidationInterval = TimeSpan.FromSeconds(10);
    }

    public void HandleLoginStatusChange(AuthStateChanged c)
    {
        // GetAuthenticationStateAsync completes synchronously, so the task passed here already
        // holds the new state.
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
    }

    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        List<Claim> claims = new();
        if (_oikConnection.IsLoggedIn)
        {
            claims.Add(_oikConnection.Host.Equals("127.0.0.1")
                ? new Claim(ClaimTypes.Name, _oikConnection.Login ?? "")
                : new Claim(ClaimTypes.Name, _oikConnection.Login + "@" + _oikConnection.Host));

            if (_oikConnection.ComputerInfo != null)
            {
                // Each enum value whose bits are all set in the mask adds a role named after that
                // value; a mask with two such flags yields two role claims.
                MS_AccessRights mask = (MS_AccessRights)_oikConnection.ComputerInfo.AccessMask;
                foreach (MS_AccessRights ar in Enum.GetValues(typeof(MS_AccessRights)))
                    if (mask.HasFlag(ar))
                        claims.Add(new Claim(ClaimTypes.Role, ar.ToString()));
            }

            // Giving an authentication type makes the identity authenticated; the identity without
            // one in the else branch is anonymous.
            AuthenticationState =
                new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "Belbeno.Oik.Webadmin")));
        }
        else
            AuthenticationState = new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        return Task.FromResult(AuthenticationState);
    }

    protected override async Task<bool> ValidateAuthenticationStateAsync(
        AuthenticationState authenticationState, CancellationToken cancellationToken)
    {
        _logger.LogTrace("ValidateAuthenticationStateAsync {0} user {1} isConnected={2}",
            _oikConnection.Host,
            _oikConnection.Login, _oikConnection.IsConnected);
        // Returning true keeps the current state, which is refreshed separately through
        // AuthStateChanged messages.
        if (_oikConnection.IsConnected)
            await _oikConnection.ReloadInfo(true, false, true).ConfigureAwait(false);
        else
            await _oikConnection.ReLoginAsync().ConfigureAwait(false);
        return true;
    }


    protected override void Dispose(bool disposing)
    {
        _eventBus.Unsubscribe<AuthStateChanged>(HandleLoginStatusChange);
        base.Dispose(true);
    }
}
