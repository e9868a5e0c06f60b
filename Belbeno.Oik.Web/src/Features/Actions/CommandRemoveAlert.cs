/*
 * Forwards an alert removal, identified by a raw byte Id, to the current user's data API, after
 * the validator rejects a null or zero-length Id.
 */
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandRemoveAlert
{
    public class Request: IRequest
    {
        public byte[] Id { get; init; }
    }
    
    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // NotEmpty on an array also fails a zero-length Id, so NotNull alone would not be
            // enough.
            RuleFor(q => q.Id)
                .NotNull()
                .NotEmpty();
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
            // The Id goes through unchanged; nothing decodes it here.
            await _userService.GetCurrentUserInfrastructure(false).OikDataApi.RemoveAlert(request.Id);
        }
    }
}
