/*
 * Parses one status string and asks the data API to switch it manually, passing along whether it
 * should also be manually blocked.
 */
using Newtonsoft.Json;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandSwitchStatusManually
{
	public class Request : IRequest
	{
		[JsonProperty("s")]
		public string Status { get; init; }
		/// <summary>
		/// No JsonProperty here, so this field binds by its own name, unlike the short "s" key for
		/// Status.
		/// </summary>
		public bool AlsoBlockManually { get; init; }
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
			// Both the switch and the optional block come from a single API call, with no state
			// fetch or flag test in this handler.
			await infr.OikDataApi.SwitchStatusManually(tmStatus, request.AlsoBlockManually);
		}
	}
}
