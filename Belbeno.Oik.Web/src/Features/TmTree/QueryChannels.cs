/*
 * Returns every channel the current user's data API lists for the telemetry tree as id/name pairs
 * under the JSON key "ch". The request carries no parameters, so no validator is needed. The
 * handler makes a single data call and converts the resulting channels to DTOs with the injected
 * mapper.
 */
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.TmTree;

public class QueryChannels
{
    public class Request : IRequest<Response>
    {
    }

    public class Response
    {
        [JsonProperty("ch")]
        public List<Dto> Channels { get; init; }

        public class Dto
        {
            [JsonProperty("id")]
            public int ChannelId { get; init; }
            [JsonProperty("n")]
            public string Name { get; init; }
        }
    }

    public class Handler : IRequestHandler<Request, Response>
    {
        readonly IUserService _userService;
        readonly IMapper _mapper;
        public Handler(IUserService userService, IMapper mapper)
        {
            _userService = userService;
            _mapper = mapper;
        }

        public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
        {
            // One awaited call produces the whole channel list; AutoMapper builds the DTO list
            // from it, so a channel's id and name reach the client only through that map.
            IReadOnlyCollection<TmChannel> channels = await  _userService.GetCurrentUserInfrastructure(false).OikDataApi.GetTmTreeChannels(PreferApi.No);
            return new Response() { Channels = _mapper.Map<List<Response.Dto>>(channels) };
        }
    }
}
