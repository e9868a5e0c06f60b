/*
 * Returns the names of one channel and one of its RTUs for the given IDs, with no point data. The
 * validator enforces the same ID ranges as QueryStatuses. The handler echoes both IDs back and
 * awaits the two name lookups in turn.
 */
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.TmTree
{
    public class QueryTags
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
                // The NotNull rules and the ranges (channel 0 to 254, RTU 1 to 255) are the
                // precondition for the handler's unchecked .Value reads.
                RuleFor(q => q.ChannelId)
                    .NotNull()
                    .InclusiveBetween(0, 254);
                
                RuleFor(q => q.RtuId)
                    .NotNull()
                    .InclusiveBetween(1, 255);
            }
        }

        /// <summary>
        /// Uses the same short JSON keys as the header fields of QueryStatuses.Response.
        /// </summary>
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

        }

        public class Handler : IRequestHandler<Request, Response>
        {
            private readonly IUserService _userService;

            public Handler(IUserService userService)
            {
                _userService = userService;
            }
            
            public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
            {
                var infrastructure = _userService.GetCurrentUserInfrastructure();

                // The RTU name lookup takes both the channel and the RTU ID, not RtuId alone. The
                // two names are fetched one after the other, in initializer order.
                return new Response
                {
                    ChannelId = request.ChannelId!.Value,
                    ChannelName = await infrastructure.OikDataApi.GetChannelName(request.ChannelId!.Value),

                    RtuId = request.RtuId!.Value,
                    RtuName = await infrastructure.OikDataApi.GetRtuName(request.ChannelId!.Value, request.RtuId!.Value)
                };
            }
        }
    }
}
