/*
 * Toggles a caller-chosen set of flags on one status signal. The status is parsed, its state is
 * fetched, and the requested flags are cleared if the status already has them or set otherwise.
 * The validator and handler classes sit inside Request here.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using FluentValidation;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandSwitchStatusFlags
{
	public class Request : IRequest
	{
		[JsonProperty("s")]
		public string Status { get; init; }
		[JsonProperty("f")]
		public TmFlags Flags { get; init; }
		public class RequestValidator : AbstractValidator<Request>
		{
			public RequestValidator()
			{
				RuleFor(q => q.Status).NotNull().NotEmpty();
				// On an enum, NotEmpty rejects the default value 0, so a request must name at
				// least one flag.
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
				var tmStatus = TmTagsParser.ParseTmStatus(request.Status);
				// The state is fetched first so that the flag check below sees the status's
				// current flags.
				await infr.OikDataApi.UpdateStatus(tmStatus);
				// Example: with the requested flags already present on the status they are
				// cleared, and with them absent they are set, so repeating the same request flips
				// them back and forth.
				if (tmStatus.HasFlag(request.Flags))
				{
					await infr.OikDataApi.ClearTagFlags(tmStatus, request.Flags);
				}
				else
				{
					await infr.OikDataApi.SetTagFlags(tmStatus, request.Flags);
				}
			}
		}
	}
}
