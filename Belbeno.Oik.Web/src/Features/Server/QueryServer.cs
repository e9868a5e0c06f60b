/*
 * Reports the host and server name returned by the current user's data API, and treats an empty or
 * null host name as offline.
 */
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Server
{
    public class QueryServer
    {
        public class Request : IRequest<Response> { }

        public class Response
        {
            public string Host { get; init; }

            public string Server { get; init; }

            public bool IsOnline { get; init; }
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
                // The call returns a tuple, which is split here into the host and server names.
                var (host, server) = await _userService.GetCurrentUserInfrastructure().OikDataApi.GetCurrentServerName();

                // Only the host decides the online status. An offline reply carries empty strings
                // whatever server name came back.
                if (string.IsNullOrEmpty(host))
                {
                    return new Response { Host = "", Server = "", IsOnline = false };
                }

                return new Response { Host = host, Server = server, IsOnline = true };

            }
        }
    }
}
