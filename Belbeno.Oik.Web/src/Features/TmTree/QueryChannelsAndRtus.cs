/*
 * Returns every channel and every remote unit as two flat lists; the client builds the tree from
 * the channel id on each unit. The handler reads the channel list once, then asks for each
 * channel's units in turn and joins them into one list. AutoMapper maps both lists to DTOs. Every
 * data API call passes PreferApi.No.
 */
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.TmTree;

/// <summary>
/// Every channel and every remote unit, as two lists (the tree browser builds the tree itself).
/// </summary>
public class QueryChannelsAndRtus
{
    public class Request : IRequest<Response>
    {
    }

    public class Response
    {
        /// <summary>
        /// Reuses the channel DTO from QueryChannels, so channel entries look the same in both
        /// answers.
        /// </summary>
        [JsonProperty("ch")]
        public List<QueryChannels.Response.Dto> Channels { get; init; }

        [JsonProperty("rtu")]
        public List<RtuDto> Rtus { get; init; }

        /// <summary>
        /// ChannelId is what links a unit to its channel in the client's tree.
        /// </summary>
        public class RtuDto
        {
            [JsonProperty("chId")]
            public int ChannelId { get; init; }
            [JsonProperty("id")]
            public int RtuId { get; init; }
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
            var api = _userService.GetCurrentUserInfrastructure(false).OikDataApi;
            var channels = await api.GetTmTreeChannels(PreferApi.No);
            var rtus = new List<TmRtu>();
            // One awaited call per channel, run in sequence, so N channels cost N + 1 calls in
            // all. Units appear grouped in channel order.
            foreach (var channel in channels)
            {
                rtus.AddRange(await api.GetTmTreeRtus(channel.ChannelId, PreferApi.No));
            }
            // A result with no channels gives two empty lists.
            return new Response
            {
                Channels = _mapper.Map<List<QueryChannels.Response.Dto>>(channels),
                Rtus = _mapper.Map<List<Response.RtuDto>>(rtus)
            };
        }
    }
}
