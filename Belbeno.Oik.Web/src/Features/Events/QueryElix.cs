/*
 * Returns the current position of the event log for the user's infrastructure, mapped from
 * TmEventElix to a two-field DTO. The same DTO type is embedded in every event DTO under "elix",
 * so a client can compare an event's position with the current one.
 */
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Web.Infrastructure.Services;
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;
using MediatR;

namespace Belbeno.Oik.Web.Features.Events;
public class QueryElix
{
    /// <summary>
    /// Carries no parameters; the position always comes from the user's current infrastructure.
    /// </summary>
    public class Request : IRequest<Response>
    {
        
    }

    public class Response
    {
        public Dto Elix { get; init; }
        
        public class Dto
        {
            /// <summary>
            /// R (the log's sequence number) and M (the time) are copied by name from TmEventElix
            /// through EventsMapProfile.
            /// </summary>
            public ulong R { get; init; }
            public ulong M { get; init; }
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
            var infr = _userService.GetCurrentUserInfrastructure();
            // The position is fetched fresh on every request; the handler keeps no state between
            // calls.
            var elix = await infr.OikDataApi.GetCurrentEventsElix();

            return new Response
            {
                Elix = _mapper.Map<Response.Dto>(elix)
            };
        }
    }
}
