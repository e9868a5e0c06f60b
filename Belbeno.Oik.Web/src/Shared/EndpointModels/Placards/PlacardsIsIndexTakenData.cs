/*
 * Defines an endpoint by pairing PlacardsIsIndexTakenRequest with PlacardsIsIndexTakenResponse and
 * giving its route and request URI.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;
using System.Net.Http.Json;

namespace Belbeno.Oik.Web.Shared.EndpointModels.Placards;

public class PlacardsIsIndexTakenData() : EndpointData<PlacardsIsIndexTakenRequest, PlacardsIsIndexTakenResponse>
{
    public override string Route => "/api/placards/is-index-taken";
    /// <summary>
    /// The request's query string is appended to the route, so its values travel in the URI.
    /// </summary>
    public override string RequestUri => Route + Request.ToQueryString();
}
