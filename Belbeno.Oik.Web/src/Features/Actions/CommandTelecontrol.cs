/*
 * Issues a telecontrol command to one status signal. The handler fetches the status state, runs a
 * validation check, then evaluates the command's script conditions, and only then executes the
 * command. Each stage that refuses throws ResponseException with a user-facing message, so a later
 * stage runs only after the earlier ones pass.
 */
using Newtonsoft.Json;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using MediatR;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandTelecontrol
{
	public class Request : IRequest
	{
		[JsonProperty("s")]
		public string Status { get; init; }
		[JsonProperty("cmd")]
		public TmControlCommand? ControlCommand { get; init; }
	}

	public class RequestValidator : AbstractValidator<Request>
	{
		public RequestValidator()
		{
			RuleFor(q => q.Status).NotNull().NotEmpty();
			// IsInEnum rejects numeric values that are not defined members of TmControlCommand.
			RuleFor(q => q.ControlCommand).NotNull().IsInEnum();
		}
	}

	/// <summary>
	/// Carries the text shown to the user when the command is refused or fails.
	/// </summary>
	public class ResponseException : Exception
	{
		public ResponseException(string message) : base(message)
		{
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
			// A new service is built per request from the current user's infrastructure and data
			// API.
			var telecontrolService = new TmTelecontrolService(infr, infr.OikDataApi);
			var tmStatus = TmTagsParser.ParseTmStatus(request.Status);
			// The status state is refreshed before validation so the checks below see its current
			// position and flags.
			await infr.OikDataApi.UpdateStatus(tmStatus);
			// Only these three results throw; any other result falls through to the script check.
			switch (telecontrolService.Validate(tmStatus))
			{
				case TmTelecontrolValidationResult.MsNoSuchStatus:
					throw new ResponseException("Для данного сигнала не определено телеуправление");
				case TmTelecontrolValidationResult.MsRightError:
					throw new ResponseException("Недостаточно прав для телеуправления");
				case TmTelecontrolValidationResult.PositionIsUnknown:
					throw new ResponseException("Телеуправление невозможно — нет достоверной информации о положении");
			}

			// The null-forgiving cast relies on the validator's NotNull rule; the command is
			// passed as its integer value.
			var check = await telecontrolService.CheckScriptExplicitly(tmStatus, (int)request.ControlCommand!);
			if (!check.CheckResult)
			{
				var message = "Выдача ТУ запрещена следующими условиями:";
				// Each condition adds a line with a check or cross mark and its text; if
				// Conditions is null, only the heading line is thrown.
				check.Conditions?.ForEach(c => message += $"\n{(c.IsConditionMet ? "✓" : "✘")} {c.Text}");
				throw new ResponseException(message);
			}

			var r = await telecontrolService.ExecuteExplicitly(tmStatus, (int)request.ControlCommand!, false);
			if (r != TmTelecontrolResult.Ok)
			{
				// Any result other than Ok is reported with its description text.
				throw new ResponseException($"Ошибка команды ТУ: {r.GetDescription()}");
			}
		}
	}
}
