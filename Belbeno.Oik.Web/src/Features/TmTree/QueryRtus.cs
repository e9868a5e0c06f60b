/*
 * Lists the RTUs of one channel together with that channel's name. The validator requires
 * ChannelId to be present and in range. The handler fetches the channel name first, then the RTU
 * list, and maps the RTUs to id/name DTOs.
 */
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.TmTree;

public class QueryRtus
{
    public class Request : IRequest<Response>
    {
        public int? ChannelId { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // The channel range 0–254 matches the analog query. NotNull guarantees that the
            // handler's ChannelId.Value reads cannot throw once validation has run.
            RuleFor(q => q.ChannelId).NotNull().InclusiveBetween(0, 254);
        }
    }

    public class Response
    {
        [JsonProperty("chId")]
        public int ChannelId { get; init; }
        [JsonProperty("chN")]
        public string ChannelName { get; init; }
        [JsonProperty("rtu")]
        public List<Dto> Rtus { get; init; }

        public class Dto
        {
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
            // The name and RTU list calls both go through this one infrastructure object and are
            // awaited one after the other, not in parallel.
            var infr = _userService.GetCurrentUserInfrastructure(false);
            string channelName = await infr.OikDataApi.GetChannelName(request.ChannelId.Value, PreferApi.No);
            IReadOnlyCollection<TmRtu> rtus = await infr.OikDataApi.GetTmTreeRtus(request.ChannelId.Value, PreferApi.No);
            // ChannelId is echoed back from the request rather than taken from the data, so the
            // response names the channel the client asked about.
            return new Response() { ChannelId = request.ChannelId.Value, ChannelName = channelName, Rtus = _mapper.Map<List<Response.Dto>>(rtus) };
        }
    }
}
