using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Settings;

/// <summary>
/// The columns of the alerts and events-archive grids. The database keeps no grid layout for the
/// web client, so none is set and the client keeps its default columns.
/// </summary>
public class QueryGridSettings
{
    public class Request : IRequest<Response>
    {
    }

    public class Response
    {
        [JsonProperty("al")]
        public List<Dto> Alerts { get; init; } = new();
        [JsonProperty("ev")]
        public List<Dto> EventsArchive { get; init; } = new();

        public class Dto
        {
            [JsonProperty("un")]
            public string UniqueName { get; init; }
            [JsonProperty("v")]
            public bool IsVisible { get; init; }
            [JsonProperty("ix")]
            public int DisplayIndex { get; init; }
        }
    }

    public class Handler : IRequestHandler<Request, Response>
    {
        public Task<Response> Handle(Request request, CancellationToken cancellationToken)
            => Task.FromResult(new Response());
    }
}
