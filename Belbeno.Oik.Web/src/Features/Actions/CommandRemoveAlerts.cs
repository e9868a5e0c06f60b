/*
 * Removes alerts by their byte-array ids, making one data API call per id for the current user.
 */
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

/// <summary>
/// Removes several alerts by id, each as remove-alert does (only those that are off and acknowledged).
/// </summary>
public class CommandRemoveAlerts
{
    public class Request : IRequest
    {
        [JsonProperty("ids")]
        public List<byte[]> Ids { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // A null or empty list is refused; null entries inside the list are not checked.
            RuleFor(q => q.Ids).NotNull().NotEmpty();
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
            var api = _userService.GetCurrentUserInfrastructure(false).OikDataApi;
            // Ids are removed one at a time in list order, and duplicates are sent twice. A
            // removal that throws stops the loop, so later ids are left in place.
            foreach (var id in request.Ids)
            {
                await api.RemoveAlert(id);
            }
        }
    }
}
