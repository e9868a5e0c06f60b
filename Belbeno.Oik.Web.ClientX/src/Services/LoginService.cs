/*
 * Signs users in and out against the server's user endpoints and keeps the token store and the
 * authentication state provider in step. TryLogin posts the credentials and turns each kind of
 * failure into a localized message; on success it stores the returned token before notifying the
 * provider. Logout asks the server to end the session, then clears the token and notifies the
 * provider. The relative endpoint paths only work if the default HttpClient has a base address.
 */
using System.Net.Http.Json;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.Shared.EndpointModels.User;
using System.Net;
using Belbeno.Oik.Web.Shared.EndpointModels;

namespace Belbeno.Oik.Web.ClientX.Services;

public class LoginService(IHttpClientFactory httpClientFactory,
    ITokenService tokenService,
    OikAuthenticationStateProvider authStateProvider)
    : ILoginService
{
    public async Task<(bool success, string errorMessage)> TryLogin(string username, string password)
    {
        var httpClient = httpClientFactory.CreateClient();

        var loginRequest = new LoginRequest { Username = username, Password = password };

        var httpResponse = await httpClient.PostAsJsonAsync("/api/user/login", loginRequest);

        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
        {
            var responseData = await httpResponse.Content.ReadFromJsonAsync<EndpointErrorResponseData>();
            // A missing body and a missing general error value both put an empty string into the
            // localized template.
            string errorMessage = responseData?.GetGeneralErrorValue() ?? string.Empty;
            return (false, string.Format(L.Login_ErrorWithMessage, errorMessage));
        }

        // Reached only for statuses other than 401; for example, a 500 gives the generic
        // invalid-code message without reading the body.
        if (!httpResponse.IsSuccessStatusCode)
        {
            return (false, L.Login_ErrorInvalidResponseCode);
        }

        var responseContent = await httpResponse.Content.ReadFromJsonAsync<LoginResponse>();

        if (responseContent == null)
        {
            return (false, L.Login_ErrorInvalidResponse);
        }

        await tokenService.SetToken(responseContent.Token);
        authStateProvider.NotifyStateChanged();

        return (true, string.Empty);
    }

    public async Task Logout()
    {
        // The server ends the token's session, so the old token is refused from now on.
        using var request = new HttpRequestMessage(HttpMethod.Post, "/api/user/logout");
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", await tokenService.GetToken());
        try
        {
            await httpClientFactory.CreateClient().SendAsync(request);
        }
        catch (HttpRequestException)
        {
            // An unreachable server still lets the user sign out here.
        }
        // Runs whatever status the logout call returned, so the local token is dropped even if the
        // server rejected the request.
        await tokenService.ClearToken();
        authStateProvider.NotifyStateChanged();
    }

    public async Task CheckIfAlreadyLoggedIn()
    {
        if (await authStateProvider.CheckIfValidTokenExists())
        {
            authStateProvider.NotifyStateChanged();
        }
    }
}
