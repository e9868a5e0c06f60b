/*
 * A MediatR command with no data that acknowledges all statuses and then all analogs through the
 * current user's data API.
 */
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Actions;

/// <summary>
/// Acknowledges every status and every analog.
/// </summary>
public class CommandAckAll
{
    public class Request : IRequest
    {
    }

    public class Handler : AsyncRequestHandler<Request>
    {
        private readonly IUserService _userService;

        public Handler(IUserService userService)
        {
            _userService = userService;
        }

        protected override async Task Handle(Request request, CancellationToken cancellationToken)
        {
            var api = _userService.GetCurrentUserInfrastructure().OikDataApi;
            // Analogs are acknowledged only after this call completes; if it throws, they stay
            // unacknowledged.
            await api.AckAllStatuses();
            await api.AckAllAnalogs();
        }
    }
}
