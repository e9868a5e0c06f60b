/*
 * Toggles a set of flags on one analog. It parses the address, asks the server to update the
 * analog, and then clears the flags if the analog reports having them, or otherwise sets them.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using FluentValidation;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

/// <summary>
/// Toggles flags of an analog, as switch-status-flags does for a status: set when they are clear,
/// cleared when they are set.
/// </summary>
public class CommandSwitchAnalogFlags
{
	public class Request : IRequest
	{
		[JsonProperty("a")]
		public string Analog { get; init; }
		[JsonProperty("f")]
		public TmFlags Flags { get; init; }
	}

	public class RequestValidator : AbstractValidator<Request>
	{
		public RequestValidator()
		{
			RuleFor(q => q.Analog).NotNull().NotEmpty();
			RuleFor(q => q.Flags).NotNull().NotEmpty();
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
			var tmAnalog = request.Analog.ParseTmAnalog();
			// Awaited before the test, so the choice between clearing and setting is made on the
			// state the server returns, not on the freshly parsed address.
			await infr.OikDataApi.UpdateAnalog(tmAnalog);
			// The same request called twice undoes itself: flags set by the first call are cleared
			// by the second.
			if (tmAnalog.HasFlag(request.Flags))
			{
				await infr.OikDataApi.ClearTagFlags(tmAnalog, request.Flags);
			}
			else
			{
				await infr.OikDataApi.SetTagFlags(tmAnalog, request.Flags);
			}
		}
	}
}
