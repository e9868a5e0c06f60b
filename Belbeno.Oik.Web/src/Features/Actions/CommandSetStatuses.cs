/*
 * Writes a batch of binary values to status signals of the current user's data connection. The
 * validator requires two non-empty lists of equal length and only 0 or 1 as values. The handler
 * parses the status strings, then walks the parsed list by index and sends the value at the same
 * position to each status's address.
 */
using Newtonsoft.Json;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandSetStatuses
{
	public class Request : IRequest
	{
		[JsonProperty("s")]
		public List<string>? Statuses { get; init; }
		[JsonProperty("v")]
		public List<int>? Values { get; init; }
	}

	public class RequestValidator : AbstractValidator<Request>
	{
		public RequestValidator()
		{
			RuleFor(q => q.Statuses).NotNull().NotEmpty();
			RuleFor(q => q.Values).NotNull().NotEmpty();
			// This whole-object rule needs both counts to match; a missing list is already
			// rejected by the NotNull rules above.
			RuleFor(q => q)
				.Must(q => q.Statuses?.Count == q.Values?.Count)
				.WithMessage("Количество значений не совпадает с количеством адресов");
			// A null Values list yields false here through the null-coalescing fallback, so this
			// rule fails as well.
			RuleFor(q => q)
				.Must(q => q.Values?.All(v => v == 0 || v == 1) ?? false)
				.WithMessage("Значения могут быть равны только 0 или 1");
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
			var tmStatuses = TmTagsParser.ParseTmStatusList(request.Statuses).ToList();
			// Writes happen one at a time in list order, and each is awaited, so a failing call
			// stops the loop while earlier writes stay applied.
			for (int i = 0; i < tmStatuses.Count; i++)
			{
				var (entityId, resourceGroup, serverId) = tmStatuses[i].TmAddr.GetTuple();
				await infr.OikDataApi.SetStatus(entityId, resourceGroup, serverId, request.Values[i]);
			}
		}
	}
}
