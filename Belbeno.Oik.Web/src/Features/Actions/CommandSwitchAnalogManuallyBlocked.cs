/*
 * Toggles the manual-block flag on one analog signal. The analog string is parsed, its state is
 * fetched through the current user's data API, and then the flag is cleared if it is set or set if
 * it is clear.
 */
using Newtonsoft.Json;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using Belbeno.Oik.Tm.Interfaces;
using MediatR;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandSwitchAnalogManuallyBlocked
{
	public class Request : IRequest
	{
		[JsonProperty("a")]
		public string Analog { get; init; }
	}

	public class RequestValidator : AbstractValidator<Request>
	{
		public RequestValidator()
		{
			RuleFor(q => q.Analog).NotNull().NotEmpty();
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
			var tmAnalog = TmTagsParser.ParseTmAnalog(request.Analog);
			// This update is awaited before the flag test, so the toggle decision reads the state
			// that the call leaves on tmAnalog rather than only what the parsed string carried.
			await infr.OikDataApi.UpdateAnalog(tmAnalog);
			// Example: if the analog already has ManualBlock, the flag is cleared; if it does not,
			// the flag is set.
			if (tmAnalog.HasFlag(TmFlags.ManualBlock))
			{
				await infr.OikDataApi.ClearTagFlags(tmAnalog, TmFlags.ManualBlock);
			}
			else
			{
				await infr.OikDataApi.SetTagFlags(tmAnalog, TmFlags.ManualBlock);
			}
		}
	}
}
