/*
 * Lists the status points of one RTU on one channel, along with the channel and RTU names. The
 * validator bounds the two IDs. The handler then makes three data API calls in turn (statuses,
 * channel name, RTU name) and maps the statuses into Dto items through the TmStatus map in
 * TmTreeMapProfile. Serialized replies use the short JsonProperty keys, not the C# property names.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.TmTree
{
    public class QueryStatuses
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
                // Channel IDs run from 0 to 254 and RTU IDs from 1 to 255. The NotNull rules are
                // what let the handler read .Value without its own check.
                RuleFor(q => q.ChannelId)
                    .NotNull()
                    .InclusiveBetween(0, 254);
                
                RuleFor(q => q.RtuId)
                    .NotNull()
                    .InclusiveBetween(1, 255);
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

            [JsonProperty("s")]
            public List<Dto> Statuses { get; init; }
            
            public class Dto
            {
                [JsonProperty("id")]
                public int TmAddrPoint { get; init; }
                
                [JsonProperty("n")]
                public string Name { get; init; }
                
                [JsonProperty("s")]
                public short Status { get; init; }
                
                /// <summary>
                /// With Ignore, the f key is left out of the JSON whenever Flags equals its default
                /// zero value.
                /// </summary>
                [JsonProperty("f", DefaultValueHandling = DefaultValueHandling.Ignore)]
                public TmFlags Flags { get; init; }
                
                [JsonProperty("dispV")]
                public string ValueToDisplay { get; init; }
            }
        }

        public class Handler : IRequestHandler<Request, Response>
        {
            private readonly IUserService _userService;
            private readonly IMapper _mapper;

            public Handler(IUserService userService, IMapper mapper)
            {
                _userService = userService;
                _mapper = mapper;
            }
            
            public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
            {
                var infrastructure = _userService.GetCurrentUserInfrastructure();

                // Depends on the validator having rejected null IDs, since .Value on a null int?
                // throws InvalidOperationException.
                var statuses = await infrastructure.OikDataApi.GetTmTreeStatuses(
                        request.ChannelId!.Value,
                        request.RtuId!.Value);

                // The initializer awaits the channel name and then the RTU name one after the
                // other, so a reply takes three awaited calls in sequence, counting the status
                // query.
                return new Response
                {
                    ChannelId = request.ChannelId!.Value,
                    ChannelName = await infrastructure.OikDataApi.GetChannelName(request.ChannelId!.Value),

                    RtuId = request.RtuId!.Value,
                    RtuName = await infrastructure.OikDataApi.GetRtuName(request.ChannelId!.Value, request.RtuId!.Value),

                    Statuses = _mapper.Map<List<Response.Dto>>(statuses)
                };
            }
        }
    }
}
