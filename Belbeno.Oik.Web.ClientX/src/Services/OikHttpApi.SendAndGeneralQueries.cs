/*
 * Sends POST requests to the web API and turns the responses into client-side models. Each public
 * getter creates an endpoint data object and passes it to a SendQuery overload. The overload is
 * chosen by the kind of data object: one sends a JSON body and reads text, one sends a JSON body
 * and reads bytes, and one sends no body. The getter then reads the parsed Response back off that
 * same object. CreateClient builds every client, setting Accept from the data's ResponseType and
 * adding a bearer token unless anonymous access applies.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Maps;
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Alerts;
using Belbeno.Oik.Web.Shared.EndpointModels.Maps;
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;
using Belbeno.Oik.Web.Shared.EndpointModels.Server;
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;
using Belbeno.Oik.Web.Shared.EndpointModels.User;
using Belbeno.Oik.Web.Shared.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.ClientX.Services
{
    public partial class OikHttpApi : IOikHttpApi
    {
        /// <summary>
        /// Each call gets a fresh client from the factory under the API client name. The early
        /// return skips the token lookup entirely when the global config or the caller allows
        /// anonymous access, so such requests carry no Authorization header.
        /// </summary>
        private async Task<HttpClient> CreateClient(
            string responseType,
            bool isAnonymousRequest = false
        )
        {
            var client = _httpClientFactory.CreateClient(Constants.HttpClientName_Api);
            client.DefaultRequestHeaders.Add("Accept", responseType);

            if (_securityConfig.AllowAnonymous || isAnonymousRequest)
            {
                return client;
            }

            // The token is fetched again for every request rather than cached on the client, so a
            // token renewed by the token service is picked up on the next call.
            var token = await _tokenService.GetToken();

            // An empty or null token does not stop the request: it is sent without an
            // Authorization header, and the server's status code decides the outcome.
            if (!string.IsNullOrEmpty(token))
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue(
                        "Bearer",
                        token
                    );
            }

            return client;
        }

        /// <summary>
        /// Posts a JSON body and hands the raw response text to the endpoint data for parsing. A
        /// non-success status code throws before the body is read, so an error body is never
        /// parsed as a normal response.
        /// </summary>
        private async Task SendQuery<TRequest, TResponse>(
            EndpointData<TRequest, TResponse> data
        )
            where TRequest : Belbeno.Oik.Web.Shared.EndpointModels.EndpointRequest
            where TResponse : Belbeno.Oik.Web.Shared.EndpointModels.EndpointResponse
        {
            var url = data.GetUrl();

            // The using block disposes the client after a single request and response. Nothing
            // from one call's client or headers carries into the next call.
            using (var client = await CreateClient(data.ResponseType))
            {
                // A null request content becomes "{}", so the POST body is never empty and the
                // server always receives a JSON object.
                var content = new StringContent((data.GetRequestContent() ?? "{}"));
                // The content type is set explicitly, replacing the text/plain type that
                // StringContent assigns by default.
                content.Headers.ContentType =
                    new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url)
                {
                    Content = content,
                };

                var response = await client.SendAsync(request);
                // EnsureSuccessStatusCode throws HttpRequestException for any non-2xx status. The
                // exception propagates to the public getter's caller, and the data object's
                // response is never set.
                response.EnsureSuccessStatusCode();

                var responseContent = await response.Content.ReadAsStringAsync();

                // The data object parses and stores the text itself. Callers must read its
                // Response only after this await completes.
                data.SetResponseContent(responseContent);
            }
        }
        
        /// <summary>
        /// Follows the same POST flow as the text overload, but hands the body over as raw bytes.
        /// The caller decides how to decode them.
        /// </summary>
        private async Task SendQuery<TRequest>(
            EndpointWithBytesResponseData<TRequest> data
        )
            where TRequest : Belbeno.Oik.Web.Shared.EndpointModels.EndpointRequest
        {
            var url = data.GetUrl();

            using (var client = await CreateClient(data.ResponseType))
            {
                var content = new StringContent((data.GetRequestContent() ?? "{}"));
                content.Headers.ContentType =
                    new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url)
                {
                    Content = content,
                };

                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();

                // The bytes are passed through unchanged, so no text encoding is assumed at this
                // point.
                var responseContent = await response.Content.ReadAsByteArrayAsync();

                data.SetResponseContent(responseContent);
            }
        }
        

        /// <summary>
        /// Serves endpoints with no request model. The POST is sent with no content at all, so no
        /// Content-Type header is attached.
        /// </summary>
        private async Task SendQuery<TResponse>(
            EndpointWithoutRequestData<TResponse> data
        )
            where TResponse : Belbeno.Oik.Web.Shared.EndpointModels.EndpointResponse
        {
            var url = data.GetUrl();

            using (var client = await CreateClient(data.ResponseType))
            {
                // The request object is built without a body. Only the URL and the client's
                // default headers identify the query.
                var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url);
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                var responseContent = await response.Content.ReadAsStringAsync();

                data.SetResponseContent(responseContent);
            }
        }

        /// <summary>
        /// Commands are fire-and-forget from the caller's view: the body is read, but nothing is
        /// returned or stored; a non-success status code throws to the caller.
        /// </summary>
        private async Task SendCommand<TRequest>(
            EndpointWithoutResponseData<TRequest> data
        )
            where TRequest : Belbeno.Oik.Web.Shared.EndpointModels.EndpointRequest
        {
            var url = data.GetUrl();

            using (var client = await CreateClient(data.ResponseType))
            {
                var content = new StringContent((data.GetRequestContent() ?? "{}"));
                content.Headers.ContentType =
                    new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url)
                {
                    Content = content,
                };

                var response = await client.SendAsync(request);

                response.EnsureSuccessStatusCode();

                var responseContent = await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// The response arrives as bytes and is decoded as UTF-8 JSON. Empty text yields a default
        /// DTO, and so does JSON that deserializes to null (the literal "null"). This getter
        /// therefore never returns null.
        /// </summary>
        public async Task<GlobalSettingsDto> GetGlobalSettings()
        {
            var d = new GlobalSettingsData();
            await SendQuery(d);

            var r = Encoding.UTF8.GetString(d.Response);

            return !string.IsNullOrEmpty(r)
                    ? JsonConvert.DeserializeObject<GlobalSettingsDto>(r) ?? new GlobalSettingsDto()
                    : new GlobalSettingsDto();
        }

        /// <summary>
        /// Uses the same decoding and fallbacks as GetGlobalSettings: empty text or a null
        /// deserialization result gives a new default UserSettingsDto.
        /// </summary>
        public async Task<UserSettingsDto> GetUserSettings()
        {
            var d = new UserSettingsData();
            await SendQuery(d);

            var r = Encoding.UTF8.GetString(d.Response);

            return !string.IsNullOrEmpty(r)
                ? JsonConvert.DeserializeObject<UserSettingsDto>(r) ?? new UserSettingsDto()
                : new UserSettingsDto();
        }

        public async Task<GridSettings> GetGridSettings()
        {
            var d = new GridSettingsData();
            await SendQuery(d);

            // The raw response object goes to GridSettings.Create unchanged. Any defaulting for
            // missing values happens there.
            return GridSettings.Create(d.Response);
        }

        public async Task<List<SchemeCustomization>> GetSchemeCustomizations()
        {
            var d = new SchemeCustomizationsData();
            await SendQuery(d);

            // Each customization DTO is converted in server order. An empty list on the server
            // gives an empty result.
            return d.Response.Customizations.Select(SchemeCustomization.CreateFromDto).ToList();
        }

        public async Task<AppConfig> GetAppConfig()
        {
            var d = new AppConfigData();
            await SendQuery(d);

            // The config starts from the defaults, and each server field overrides only its own
            // part. For example, a HomePageUri of "   " fails IsNullOrWhiteSpace, so the default
            // home page stays.
            var target = AppConfig.CreateDefault();

            if (!string.IsNullOrWhiteSpace(d.Response.HomePageUri))
            {
                target.HomePageUri = d.Response.HomePageUri;
            }

            if (d.Response.MainMenu is not null)
            {
                target.MainMenu = MainMenuConfig.CreateFromDto(d.Response.MainMenu);
            }

            if (d.Response.TopPanels is not null)
            {
                // A present TopPanels list replaces the default panels completely instead of
                // merging with them. A server list with zero panels therefore yields no top
                // panels.
                target.TopPanels = new();

                foreach (var panel in d.Response.TopPanels)
                {
                    // Each missing widget group (LeftWidgets, CenterWidgets or RightWidgets)
                    // becomes an empty list, so every panel built here has three non-null widget
                    // lists.
                    target.TopPanels.Add(
                        new PanelConfig
                        {
                            IsHiddenOnMobile = panel.IsHiddenOnMobile,
                            LeftWidgets = panel
                                        .LeftWidgets?.Select(i => WidgetConfig.CreateFromDto(i))
                                        .ToList()
                                    ?? new(),
                            CenterWidgets = panel.CenterWidgets
                                                ?.Select(i => WidgetConfig.CreateFromDto(i))
                                                .ToList()
                                            ?? new(),
                            RightWidgets = panel.RightWidgets
                                                ?.Select(i => WidgetConfig.CreateFromDto(i))
                                                .ToList()
                                        ?? new()
                        }
                    );
                }
            }

            return target;
        }

        public async Task<(bool IsOnline, string Host)> GetServer()
        {
            var d = new ServerData();
            await SendQuery(d);
            // Only two fields of the response are exposed, returned as a named tuple.
            return (d.Response.IsOnline, d.Response.Host);
        }

        public async Task<DateTime?> GetServerTime()
        {
            var d = new ServerTimeData();
            await SendQuery(d);
            // The time comes straight from the response and may be null, as the nullable return
            // type allows.
            return d.Response.Time;
        }

        public async Task<UserInfo> GetUserInfo()
        {
            var d = new UserData();
            await SendQuery(d);

            // The conversion of the user response into UserInfo is left entirely to
            // UserInfo.CreateFromDto.
            return UserInfo.CreateFromDto(d.Response);
        }

        public async Task<List<PlacardEntity>> GetPlacards()
        {
            var d = new PlacardsData();
            await SendQuery(d);

            // Placards are mapped one to one in response order, with no filtering.
            return d.Response.Placards.Select(i => PlacardEntity.CreateFromDto(i)).ToList();
        }

        public async Task<List<TmPlacardType>> GetPlacardTypes()
        {
            var d = new PlacardTypesData();
            await SendQuery(d);

            return d.Response.Placards.Select(i => TmPlacardType.CreateFromDto(i)).ToList();
        }

        public async Task<List<TmAlert>> GetAlerts()
        {
            var d = new AlertsData();
            await SendQuery(d);

            // Alerts are mapped one to one in response order. The digest query below follows the
            // same pattern with its own DTO type.
            return d.Response.Alerts.Select(i => TmAlert.CreateFromDto(i)).ToList();
        }

        public async Task<List<TmAlertDigest>> GetAlertsDigest()
        {
            var d = new AlertsDigestData();
            await SendQuery(d);

            return d.Response.Alerts.Select(i => TmAlertDigest.CreateFromDto(i)).ToList();
        }

        public async Task<List<MapEntity>> GetMapsList()
        {
            var d = new MapsData();
            await SendQuery(d);

            // The list contains one MapEntity per map in the response, in the order received.
            return d.Response.Maps.Select(i => MapEntity.CreateFromDto(i)).ToList();
        }

        public async Task<MapEntity> GetMap(int id)
        {
            // The requested id travels in the request body, not in the URL.
            var d = new MapData { Request = new() { Id = id } };
            await SendQuery(d);

            // Id is taken from the response's MapId, not from the id argument, so the entity
            // reflects whatever map the server actually returned.
            return new MapEntity
            {
                Id = d.Response.MapId,
                SourceId = d.Response.SourceId,
                ZoomMin = d.Response.ZoomMin,
                ZoomMax = d.Response.ZoomMax,
                Zoom = d.Response.Zoom,
                CenterLatitude = d.Response.CenterLatitude,
                CenterLongitude = d.Response.CenterLongitude
            };
        }
    }
}
