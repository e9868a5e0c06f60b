/*
 * Builds the Blazor authentication state from the token held by the token service, reading only
 * the JWT payload segment and turning each top-level JSON property into a claim. When the security
 * config allows anonymous access, every user gets a fixed identity whose permissions claim is
 * UInt64.MaxValue; without a token the identity is unauthenticated. NotifyStateChanged recomputes
 * the state from the current token and tells subscribers.
 */
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.JSInterop;

namespace Belbeno.Oik.Web.ClientX.Services;

public class OikAuthenticationStateProvider : AuthenticationStateProvider
{
    private readonly SecurityConfig _securityConfig;
    private readonly ITokenService _tokenService;

    public OikAuthenticationStateProvider(SecurityConfig securityConfig, ITokenService tokenService)
    {
        _securityConfig = securityConfig;
        _tokenService = tokenService;
    }


    public void NotifyStateChanged()
    {
        // The task is passed unawaited; the state is rebuilt from whatever token the service
        // returns at that moment.
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
    }


    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        return new AuthenticationState(new ClaimsPrincipal(await this.CreateUser()));
    }


    public async Task<bool> CheckIfValidTokenExists()
    {
        var token = await _tokenService.GetToken();
        if (string.IsNullOrEmpty(token))
        {
            return false;
        }
        // Only the audience is checked; if aud is a JSON array, its claim value is the raw array
        // text and never equals the audience.
        return ParseClaimsFromJwtToken(token).Any((claim) => claim.Type == "aud" && claim.Value == JwtTokenDefs.Audience);
    }


    private async Task<ClaimsIdentity> CreateUser()
    {
        if (_securityConfig.AllowAnonymous)
        {
            return CreateAnonymousUser();
        }

        var token = await _tokenService.GetToken();

        if (string.IsNullOrEmpty(token))
        {
            return CreateUnathorizedUser();
        }

        return CreateUser(ParseClaimsFromJwtToken(token));
    }

    private static ClaimsIdentity CreateUser(IEnumerable<Claim> claims)
    {
        // Supplying an authentication type makes IsAuthenticated true; the parameterless identity
        // in CreateUnathorizedUser has none, so it is not authenticated.
        return new ClaimsIdentity(claims, "Token");
    }


    private static ClaimsIdentity CreateAnonymousUser()
    {
        var claimsAnonymous = new[]
        {
            new Claim("permissions", UInt64.MaxValue.ToString()), // vsechna prava
        };

        return new ClaimsIdentity(claimsAnonymous, "Anonymous");
    }

    private static ClaimsIdentity CreateUnathorizedUser()
    {
        return new ClaimsIdentity();
    }


    private static IEnumerable<Claim> ParseClaimsFromJwtToken(string token)
    {
        // The second dot-separated segment is the payload; a token without a dot throws
        // IndexOutOfRangeException.
        var base64Payload = token.Split('.')[1];
        var jsonBytes = ParseBase64WithoutPadding(base64Payload);
        // Values are JsonElement, so strings give their text and other values their raw JSON, e.g.
        // a number 42 becomes "42".
        var values = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(jsonBytes) ?? [];
        return values.Select(kvp => new Claim(kvp.Key, kvp.Value.ToString() ?? string.Empty));
    }

    private static byte[] ParseBase64WithoutPadding(string base64)
    {
        // Maps base64url characters to standard base64 before restoring the padding.
        base64 = base64.Replace('-', '+').Replace('_', '/');
        // A 10-character input has remainder 2 and gets "==" to reach 12; remainder 0 is left as
        // is, and remainder 1 stays unpadded and makes FromBase64String throw.
        switch (base64.Length % 4)
        {
            case 2: base64 += "=="; break;
            case 3: base64 += "="; break;
        }

        return Convert.FromBase64String(base64);
    }
}
