/*
 * Answers a request for the analog points of one RTU on one channel. The validator requires both
 * ids and bounds their ranges. The handler then reads the analogs, the channel name and the RTU
 * name from the current user's data API, in that order. It returns them under short JSON keys,
 * with the analogs converted by the injected mapper.
 */
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.TmTree;

public class QueryAnalogs
{
    public class Request : IRequest<Response>
    {
        public int? ChannelId { get; init; }
        public int? RtuId { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // Channel ids are allowed from 0 to 254 and RTU ids from 1 to 255, and nulls are
            // rejected. The handler relies on this when it reads ChannelId.Value and RtuId.Value,
            // which throw if the value is null.
            RuleFor(q => q.ChannelId).NotNull().InclusiveBetween(0, 254);
            RuleFor(q => q.RtuId).NotNull().InclusiveBetween(1, 255);
        }
    }

    public class Response
    {
        [JsonProperty("chId")]
        public int ChannelId { get; init; }
        [JsonProperty("chN")]
        public string ChannelName { get; init; }
        [JsonProperty("rtuId")]
        public int RtuId { get; init; }
        [JsonProperty("rtuN")]
        public string RtuName { get; init; }

        [JsonProperty("a")]
        public List<Dto> Analogs { get; init; }

        public class Dto
        {
            [JsonProperty("id")]
            public int TmAddrPoint { get; init; }
            [JsonProperty("n")]
            public string Name { get; init; }
            [JsonProperty("v")]
            public float Value { get; init; }
            [JsonProperty("u")]
            public string Unit { get; init; }
            [JsonProperty("pr")]
            public int Precision { get; init; }
            /// <summary>
            /// With DefaultValueHandling.Ignore, "f" is left out of the JSON whenever Flags has its
            /// default value 0.
            /// </summary>
            [JsonProperty("f", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public TmFlags Flags { get; init; }
            [JsonProperty("dispV")]
            public string ValueToDisplay { get; init; }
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

        /// <summary>
        /// All three data calls are awaited one after another: the analog list first, then the
        /// channel name, then the RTU name, with the names fetched inside the object initializer.
        /// </summary>
        public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
        {
            var infr = _userService.GetCurrentUserInfrastructure(false);
            IReadOnlyCollection<TmAnalog> analogs = await infr.OikDataApi.GetTmTreeAnalogs(request.ChannelId.Value, request.RtuId.Value, PreferApi.No);

            return new Response()
            {
                ChannelId = request.ChannelId.Value,
                ChannelName = await infr.OikDataApi.GetChannelName(request.ChannelId.Value, PreferApi.No),
                RtuId = request.RtuId.Value,
                RtuName = await infr.OikDataApi.GetRtuName(request.ChannelId.Value, request.RtuId.Value, PreferApi.No),
                Analogs = _mapper.Map<List<Response.Dto>>(analogs)
            };
        }
    }
}
