/*
 * Passes the user's telecontrol password to the server through the current user's data API;
 * nothing is returned.
 */
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

/// <summary>
/// Gives the server the password it asks before a telecontrol.
/// </summary>
public class CommandTelecontrolPassword
{
    public class Request : IRequest
    {
        [JsonProperty("p")]
        public string Password { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // Only null is refused, so an empty password passes the validator and is sent as is.
            RuleFor(q => q.Password).NotNull();
        }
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
            await _userService.GetCurrentUserInfrastructure().OikDataApi.InputTelecontrolPassword(request.Password);
        }
    }
}
