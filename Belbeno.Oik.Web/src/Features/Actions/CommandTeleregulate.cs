/*
 * Issues a regulation command to one analog signal. The handler loads the analog's properties,
 * class data and current value, runs validation, and then dispatches on the command kind to step
 * up, step down, or send a code or a value. Refusals and non-Ok results are thrown as
 * ResponseException with a user-facing message.
 */
using Newtonsoft.Json;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using Belbeno.Oik.Tm.Interfaces;
using MediatR;
using Belbeno.Oik.Tm.Services;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandTeleregulate
{
	public class Request : IRequest
	{
		[JsonProperty("a")]
		public string Analog { get; init; }
		[JsonProperty("cmd")]
		public TmRegulateCommand? RegulateCommand { get; init; }
		/// <summary>
		/// Needed only for the Code command, as the validator's conditional rule enforces.
		/// </summary>
		public int? Code { get; init; }
		/// <summary>
		/// Needed only for the Value command, as enforced by its conditional rule.
		/// </summary>
		public float? Value { get; init; }
	}

	public class RequestValidator : AbstractValidator<Request>
	{
		public RequestValidator()
		{
			RuleFor(q => q.Analog).NotNull().NotEmpty();
			RuleFor(q => q.RegulateCommand).NotNull().IsInEnum();
			RuleFor(q => q.Code).NotNull().When(q => q.RegulateCommand == TmRegulateCommand.Code);
			RuleFor(q => q.Value).NotNull().When(q => q.RegulateCommand == TmRegulateCommand.Value);
		}
	}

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
			var telecontrolService = new TmTelecontrolService(infr, infr.OikDataApi);
			var tmAnalog = TmTagsParser.ParseTmAnalog(request.Analog);
			// Properties and class data are loaded before the value, and both before validation,
			// so the checks and regulation calls see a fully populated analog.
			await infr.OikDataApi.UpdateTagPropertiesAndClassData(tmAnalog);
			await infr.OikDataApi.UpdateAnalog(tmAnalog);
			TmTelecontrolResult r;
			// This overload returns the regulation validation result; the three listed cases
			// throw, and every other result reaches the default branch that sends the command.
			switch (telecontrolService.Validate(tmAnalog))
			{
				case TmTeleregulateValidationResult.DataNotFound:
					throw new ResponseException("Для данного измерения не определено регулирование");
				case TmTeleregulateValidationResult.MsRightError:
					throw new ResponseException("Недостаточно прав для регулирования");
				case TmTeleregulateValidationResult.ObjectIsNotClose:
					throw new ResponseException("Регулирование невозможно — нет достоверной информации о положении");
				default:
					switch (request.RegulateCommand)
					{
						case TmRegulateCommand.StepUp:
							r = await telecontrolService.TeleregulateByStepUp(tmAnalog);
							break;
						case TmRegulateCommand.StepDown:
							r = await telecontrolService.TeleregulateByStepDown(tmAnalog);
							break;
						case TmRegulateCommand.Code:
							// The validator's When rule makes Code non-null whenever the command
							// is Code, which the null-forgiving access depends on.
							r = await telecontrolService.TeleregulateByCode(tmAnalog, request.Code!.Value);
							break;
						case TmRegulateCommand.Value:
							// Value is likewise guaranteed non-null by the conditional rule for
							// the Value command.
							r = await telecontrolService.TeleregulateByValue(tmAnalog, request.Value!.Value);
							break;
						// Reached for any command value not handled above, including a null
						// command if validation was skipped.
						default:
							throw new ResponseException("Неизвестная команда регулирования");
					}
					// Every regulation path ends here, so a non-Ok result from any of the four
					// calls is reported with its description.
					if (r != TmTelecontrolResult.Ok)
					{
						throw new ResponseException($"Ошибка команды регулирования: {r.GetDescription()}");
					}
					break;
			}
		}
	}
}
