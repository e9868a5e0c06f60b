/*
 * Client calls for creating and deleting named sets of TM tags, and for fetching a topology trace
 * of model equipment. All requests go through two shared helpers. SendCommand posts a request and
 * expects no body back. SendQuery always posts JSON and stores the deserialized reply in the
 * endpoint object's Response, where the caller reads it after awaiting. Both helpers turn HTTP 409
 * into an Exception and 428 into TelecontrolPasswordRequiredException, each carrying the server's
 * general error text. Other failures publish an auth or server-problem event on the event bus, or
 * are logged, and are then rethrown.
 */
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Charts;
using Belbeno.Oik.Web.ClientX.Models.RegionalPlanned;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Archive;
using Belbeno.Oik.Web.Shared.EndpointModels.Auth;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;
using Belbeno.Oik.Web.Shared.EndpointModels.Logging;
using Belbeno.Oik.Web.Shared.EndpointModels.Model;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.Shared.EndpointModels.REEs;
using Belbeno.Oik.Web.Shared.EndpointModels.Regional;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm.TelecontrolOperations;
using Belbeno.Oik.Web.Shared.EndpointModels.Tm.TelecontrolOperations.State;
using System.Net.Http.Json;
using System.Text.Json;

namespace Belbeno.Oik.Web.ClientX.Services
{
    public partial class OikHttpApi: IOikHttpApi
    {
        /// <summary>
        /// Builds a named-set create command and sends it without expecting a response body.
        /// </summary>
        public async Task CreateTmTagNamedSet(string name, TmType tmType, IReadOnlyCollection<TmTag> tmTags)
        {
            var data = new TmTagNamedSetCreateData
            {
                Request = new TmTagNamedSetCreateRequest
                {
                    Name = name,
                    TmType = tmType,
                    TmTags = string.Join(",", tmTags.Select(t => t.TmAddr.ToShortString())),
                },
            };
            await SendCommand(data);
        }

        /// <summary>
        /// The set to delete is identified only by the name and TM type pair, matching the values
        /// given at creation.
        /// </summary>
        public async Task DeleteTmTagNamedSet(string name, TmType tmType)
        {
            var data = new TmTagNamedSetDeleteData
            {
                Request = new TmTagNamedSetDeleteRequest
                {
                    Name = name,
                    TmType = tmType,
                },
            };
            await SendCommand(data);
        }


        /// <summary>
        /// Asks the server for the trace that starts at the object's CIM GUID and maps each
        /// returned trace to a client model.
        /// </summary>
        public async Task<List<CimEquipmentTrace>> GetCimEquipmentTraceList(Tob tob, TmTopologyTraceType type)
        {
            var data = new ModelTopologyTraceData
            {
                Request = new ModelTopologyTraceRequest
                {
                    Id = tob.CimGuid,
                    TraceType = type
                }
            };
            await SendQuery(data);
            // This relies on SendQuery having filled data.Response. The order of traces and of
            // equipment ids is kept, and each equipment entry carries only its Id.
            return data.Response.Traces
                .Select(trace => new CimEquipmentTrace
                {
                    Equipment = trace.EquipmentIds
                        .Select(id => new CimEquipmentInfo
                        {
                            Id = id,
                        })
                        .ToList()
                })
                .ToList();
        }


        #region Private methods

        /// <summary>
        /// Отправка команды на сервер
        /// </summary>
        /// <typeparam name="TRequest"></typeparam>
        /// <param name="data"></param>
        private async Task SendCommand<TRequest>(EndpointWithoutResponseData<TRequest> data) where TRequest : EndpointRequest
        {
            var client = await CreateClient(data.ContentType, false);
            try
            {
                var httpRequest = new HttpRequestMessage(data.HttpMethod, data.RequestUri);
                // Only POST gets a JSON body. For other methods data.Request is not sent at all.
                if (data.HttpMethod.Equals(HttpMethod.Post))
                {
                    httpRequest.Content = JsonContent.Create(data.Request);
                }

                using (var response = await client.SendAsync(httpRequest))
                {
                    // A 409 body is read as EndpointErrorResponseData. If it deserializes to null,
                    // the thrown message is an empty string. This plain Exception is not an
                    // HttpRequestException, so the catch below does not see it.
                    if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        var errorResult = await response.Content.ReadFromJsonAsync<EndpointErrorResponseData>();
                        var resErr = errorResult != null ? errorResult.GetGeneralErrorValue() : string.Empty;
                        throw new Exception(resErr);
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.PreconditionRequired)
                    {
                        // A 428 reply is turned into its own exception type, so callers can tell a
                        // missing telecontrol password apart from other errors.
                        var errorResult = await response.Content.ReadFromJsonAsync<EndpointErrorResponseData>();
                        var resErr = errorResult != null ? errorResult.GetGeneralErrorValue() : string.Empty;
                        throw new TelecontrolPasswordRequiredException(resErr);
                    }
                    // Any other non-success status throws HttpRequestException with StatusCode
                    // set, which the catch below handles.
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (HttpRequestException httpException)
            {
                // A 401 is reported as an authorization problem. A null status, meaning no HTTP
                // response was received, or a 502 is reported as a server problem. Other statuses
                // are only logged.
                if (httpException.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    _eventBus.Publish(new AuthorizationProblemEvent());
                }
                else if (httpException.StatusCode == null || httpException.StatusCode == System.Net.HttpStatusCode.BadGateway)
                {
                    _eventBus.Publish(new ServerProblemEvent());
                }
                else
                {
                    Serilog.Log.Error(httpException, "HttpRequestException, uri {Uri}", data.RequestUri);
                }

                // The events are notifications only. Rethrowing keeps the original stack, so the
                // caller still sees the failure.
                throw;
            }
        }

        private async Task SendQuery<TRequest, TResponse>(EndpointData<TRequest, TResponse> data) where TRequest : EndpointRequest where TResponse : EndpointResponse
        {
            // Unlike SendCommand, this client is disposed once the query completes.
            using (var client = await CreateClient(data.ContentType))
            {
                try
                {
                    // Each query is sent as POST with data.Request serialized as the JSON body.
                    var uri = data.RequestUri;
                    HttpRequestMessage httpRequest = null;
                    if (data.HttpMethod.Equals(HttpMethod.Get))
                    {
                        httpRequest = new HttpRequestMessage(HttpMethod.Post, uri);
                        httpRequest.Content = JsonContent.Create(data.Request);
                    }
                    else
                    {
                        httpRequest = new HttpRequestMessage(HttpMethod.Post, uri); 
                        httpRequest.Content = JsonContent.Create(data.Request);
                    }
                    using (var response = await client.SendAsync(httpRequest))
                    {
                        // The 409 and 428 handling matches SendCommand, with an empty message when
                        // the error body is null.
                        if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            var errorResult = await response.Content.ReadFromJsonAsync<EndpointErrorResponseData>();
                            var resErr = errorResult != null ? errorResult.GetGeneralErrorValue() : string.Empty;
                            throw new Exception(resErr);
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.PreconditionRequired)
                        {
                            var errorResult = await response.Content.ReadFromJsonAsync<EndpointErrorResponseData>();
                            var resErr = errorResult != null ? errorResult.GetGeneralErrorValue() : string.Empty;
                            throw new TelecontrolPasswordRequiredException(resErr);
                        }
                        response.EnsureSuccessStatusCode();
                        // The result is written into data.Response instead of being returned.
                        // Callers must await this method before reading it. A successful reply
                        // with a JSON null body leaves Response null.
                        data.Response = await response.Content.ReadFromJsonAsync<TResponse>();
                    }
                }
                catch (HttpRequestException httpException)
                {
                    // As in SendCommand, a 401 raises AuthorizationProblemEvent, and a null status
                    // code (no response at all) raises ServerProblemEvent.
                    if (httpException.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        _eventBus.Publish(new AuthorizationProblemEvent());
                    }
                    else if (httpException.StatusCode == null || httpException.StatusCode == System.Net.HttpStatusCode.BadGateway)
                    {
                        _eventBus.Publish(new ServerProblemEvent());
                    }
                    else
                    {
                        Serilog.Log.Error(httpException, "HttpRequestException, uri {Uri}", data.RequestUri);
                    }

                    // Rethrown after the event or log, so the caller's await fails and
                    // data.Response is left unset.
                    throw;
                }
            }
        }

        #endregion
    }
}
