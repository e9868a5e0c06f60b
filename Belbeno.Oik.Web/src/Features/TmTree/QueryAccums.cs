/*
 * Returns the accumulators of one remote unit on one channel, together with the channel's and
 * unit's names. The validator makes sure both ids are present and in range before the handler
 * reads them with .Value. The handler then makes three calls to the data API, all with
 * PreferApi.No: the accumulators, then the channel name, then the unit name. AutoMapper turns the
 * accumulators into DTOs.
 */
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.TmTree;

/// <summary>
/// Query for the accumulators of one remote unit on one channel, with the channel and unit names.
/// </summary>
public class QueryAccums
{
    public class Request : IRequest<Response>
    {
        /// <summary>
        /// These properties have no binding attribute, so the property names decide how they are
        /// bound.
        /// </summary>
        public int? ChannelId { get; init; }
        public int? RtuId { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // Channels run from 0 to 254 and units from 1 to 255, so channel 0 is valid but unit 0
            // is not.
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

        [JsonProperty("i")]
        public List<Dto> Accums { get; init; }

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
            /// <summary>
            /// Flags equal to the enum's default value, 0, are left out of the JSON, so a record
            /// with no flags has no "f".
            /// </summary>
            [JsonProperty("f", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public TmFlags Flags { get; init; }
            /// <summary>
            /// A string for display; AutoMapper fills it, as with the other fields.
            /// </summary>
            [JsonProperty("dispV")]
            public string ValueWithUnitString { get; init; }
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
            var infr = _userService.GetCurrentUserInfrastructure(false);
            // The user infrastructure is taken with false, as in the other read-only queries here.
            IReadOnlyCollection<TmAccum> accums = await infr.OikDataApi.GetTmTreeAccums(request.ChannelId.Value, request.RtuId.Value, PreferApi.No);

            // The names are fetched after the accumulators, one awaited call at a time. For
            // example, channel 3 and unit 7 lead to GetChannelName(3) and GetRtuName(3, 7).
            return new Response()
            {
                ChannelId = request.ChannelId.Value,
                ChannelName = await infr.OikDataApi.GetChannelName(request.ChannelId.Value, PreferApi.No),
                RtuId = request.RtuId.Value,
                RtuName = await infr.OikDataApi.GetRtuName(request.ChannelId.Value, request.RtuId.Value, PreferApi.No),
                Accums = _mapper.Map<List<Response.Dto>>(accums)
            };
        }
    }
}
