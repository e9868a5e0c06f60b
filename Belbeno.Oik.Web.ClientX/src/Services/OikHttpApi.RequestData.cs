/*
 * Sends endpoint requests through a client from CreateClient and stores the decoded body in the
 * endpoint object's Response. Callers read the result from that object after the await, because
 * nothing is returned. All three overloads follow the same steps: build the request, send it,
 * check the status, read the body, then store it. An HttpRequestException is sorted by status code
 * into an event bus publish or a log entry, and is then rethrown to the caller. Plain Exceptions
 * thrown inside the try skip that handling.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http.Json;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Migrations;
using Belbeno.Oik.Web.ClientX.Models.Oj;
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Redaction;
using Belbeno.Oik.Web.ClientX.Models.SchemeInfo;
using Belbeno.Oik.Web.ClientX.Models.Security;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Models.Tob;
using Belbeno.Oik.Web.ClientX.Services.SchemeInfo;
using Belbeno.Oik.Web.ClientX.Services.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.Models.Dto.Contracts;
using Belbeno.Oik.Web.Shared.Models.Dto.History;
using Belbeno.Oik.Web.Shared.Models.Dto.OrganizationChart;
using Belbeno.Oik.Web.Shared.Models.Dto.Scheme;
using Belbeno.Oik.Web.Shared.Models.Dto.Security;
using Belbeno.Oik.Web.Shared.Models.Dto.State;
using Belbeno.Oik.Web.Shared.Models.Dto.Tob;
using Belbeno.Oik.Web.Shared.Models.Equipment;
using Belbeno.Oik.Web.Shared.Models.FederalCatalogAttributes;
using Serilog;

namespace Belbeno.Oik.Web.ClientX.Services;

public partial class OikHttpApi : IOikHttpApi
{
    #region Request operations

    /// <summary>
    /// Handles typed JSON requests and responses. CreateClient gets an anonymous flag that is true
    /// only when the request object is an AnonymousEndpointRequest.
    /// </summary>
    private async Task RequestData<TRequest, TResponse>(EndpointData<TRequest, TResponse> data)
        where TRequest : EndpointRequest
        where TResponse : EndpointResponse
    {
        HttpClient httpClient = await CreateClient(data.ContentType, data.Request is AnonymousEndpointRequest);

        try
        {
            HttpRequestMessage httpRequest = new(data.HttpMethod, data.RequestUri);
            // Only POST gets a body. For any other method the request object is not serialized,
            // and only RequestUri reaches the server.
            if (data.HttpMethod.Equals(HttpMethod.Post))
                httpRequest.Content = JsonContent.Create(data.Request);

            using HttpResponseMessage response = await httpClient.SendAsync(httpRequest);

            // A 504 is checked before EnsureSuccessStatusCode so that the server's error text from
            // the JSON body becomes the Exception message. If that body deserializes to null, the
            // message is empty. This is a plain Exception, not an HttpRequestException, so the
            // catch below neither publishes nor logs it.
            if (response.StatusCode == HttpStatusCode.GatewayTimeout)
            {
                EndpointErrorResponseData? responseModel =
                    (await response.Content.ReadFromJsonAsync<EndpointErrorResponseData>());
                throw new Exception(responseModel != null ? responseModel.GetGeneralErrorValue() : string.Empty);
            }
            
            response.EnsureSuccessStatusCode();

            TResponse? result = await response.Content.ReadFromJsonAsync<TResponse>();

            // A body holding the JSON literal null deserializes to null. It is rejected here with
            // a plain Exception, which also bypasses the catch handlers.
            if (result is null) throw new Exception();
            data.Response = result;
        }
        catch (HttpRequestException e)
        {
            // StatusCode is null when no response arrived, for example on a connection failure.
            // That case is treated the same as 502, as a server problem.
            switch (e.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    _eventBus.Publish<AuthorizationProblemEvent>(new AuthorizationProblemEvent());
                    break;
                case null:
                case HttpStatusCode.BadGateway:
                    _eventBus.Publish<ServerProblemEvent>(new ServerProblemEvent());
                    break;
                default:
                    Log.Error(e, "HttpRequestException, uri {Uri}", data.RequestUri);
                    break;
            }

            // The bare throw keeps the original stack trace. Subscribers and logs are notified
            // first, but the caller still sees the failure.
            throw;
        }
    }

    /// <summary>
    /// Handles GET-style calls that have no request object. CreateClient is called without the
    /// anonymous flag, so its default applies. There is no 504 branch here: a 504 fails
    /// EnsureSuccessStatusCode and reaches the default case, where it is logged.
    /// </summary>
    public async Task RequestData<TResponse>(EndpointWithoutRequestData<TResponse> data)
        where TResponse : EndpointResponse
    {
        HttpClient httpClient = await CreateClient(data.ContentType);

        try
        {
            using HttpResponseMessage response =
                await httpClient.SendAsync(new(data.HttpMethod, data.RequestUri));
            response.EnsureSuccessStatusCode();

            TResponse? result = await response.Content.ReadFromJsonAsync<TResponse>();

            if (result is null) throw new Exception();
            data.Response = result;
        }
        catch (HttpRequestException e)
        {
            switch (e.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    _eventBus.Publish<AuthorizationProblemEvent>(new AuthorizationProblemEvent());
                    break;
                case null:
                case HttpStatusCode.BadGateway:
                    _eventBus.Publish<ServerProblemEvent>(new ServerProblemEvent());
                    break;
                default:
                    Log.Error(e, "HttpRequestException, uri {Uri}", data.RequestUri);
                    break;
            }

            throw;
        }
    }

    /// <summary>
    /// Handles the same request shape as the typed overload, but the response is kept as raw bytes
    /// with no JSON decoding. As in the typed overload, a 504 is not special-cased here.
    /// </summary>
    public async Task RequestData<TRequest>(EndpointWithBytesResponseData<TRequest> data)
        where TRequest : EndpointRequest
    {
        HttpClient httpClient = await CreateClient(data.ContentType, data.Request is AnonymousEndpointRequest);

        try
        {
            HttpRequestMessage httpRequest = new(data.HttpMethod, data.RequestUri);
            if (data.HttpMethod.Equals(HttpMethod.Post))
                httpRequest.Content = JsonContent.Create(data.Request);

            using HttpResponseMessage response = await httpClient.SendAsync(httpRequest);
            response.EnsureSuccessStatusCode();

            byte []? convertedByteArray= await response.Content.ReadAsByteArrayAsync();
            
            if (convertedByteArray is null) throw new Exception();
            data.Response = convertedByteArray;
        }
        catch (HttpRequestException e)
        {
            switch (e.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    _eventBus.Publish<AuthorizationProblemEvent>(new AuthorizationProblemEvent());
                    break;
                case null:
                case HttpStatusCode.BadGateway:
                    _eventBus.Publish<ServerProblemEvent>(new ServerProblemEvent());
                    break;
                default:
                    Log.Error(e, "HttpRequestException, uri {Uri}", data.RequestUri);
                    break;
            }

            throw;
        }
    }
    #endregion
}
