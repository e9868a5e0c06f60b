/*
 * Toggles the manual-block flag on one status signal. The status string is parsed, its state is
 * fetched through the current user's data API, and then ManualBlock is cleared if present or set
 * if absent.
 */
using Newtonsoft.Json;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using Belbeno.Oik.Tm.Interfaces;
using MediatR;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandSwitchStatusManuallyBlocked
{
	public class Request : IRequest
	{
		[JsonProperty("s")]
		public string Status { get; init; }
	}

	public class RequestValidator : AbstractValidator<Request>
	{
		public RequestValidator()
		{
			RuleFor(q => q.Status).NotNull().NotEmpty();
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
			var infr = _userService.GetCurrentUserInfrastructure();
			var tmStatus = TmTagsParser.ParseTmStatus(request.Status);
			// This is awaited before the flag test, so the decision uses the state this call
			// leaves on tmStatus.
			await infr.OikDataApi.UpdateStatus(tmStatus);
			// Example: a status already manually blocked gets the block removed; an unblocked one
			// gets it added.
			if (tmStatus.HasFlag(TmFlags.ManualBlock))
			{
				await infr.OikDataApi.ClearTagFlags(tmStatus, TmFlags.ManualBlock);
			}
			else
			{
				await infr.OikDataApi.SetTagFlags(tmStatus, TmFlags.ManualBlock);
			}
		}
	}
}
