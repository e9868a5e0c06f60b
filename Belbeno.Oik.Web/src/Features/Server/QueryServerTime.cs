/*
 * Returns the system time reported by the current user's data API, and passes a null result
 * through unchanged as a missing Time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Belbeno.Oik.Web.Infrastructure.Services;

namespace Belbeno.Oik.Web.Features.Server
{
    public class QueryServerTime
    {
        public class Request : IRequest<Response> { }

        public class Response
        {
            /// <summary>
            /// Null whenever GetSystemTime yields null, because the handler has no fallback to the
            /// local clock.
            /// </summary>
            public DateTime? Time { get; init; }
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

                return new Response
                {
                    Time = await infrastructure.OikDataApi.GetSystemTime()
                };
            }
        }
    }
}
