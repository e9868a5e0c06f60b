/*
 * Answers whether a status's telecontrol command would pass its control script, without issuing
 * it. The handler parses the status address and builds a telecontrol service for this request
 * around the current user's infrastructure. It asks for an explicit check of the given command and
 * maps the script's conditions to short-named DTOs with AutoMapper. The Response type is shared
 * with the regulation check.
 */
using AutoMapper;
using Newtonsoft.Json;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Services;
using Microsoft.AspNetCore.Mvc;
using MediatR;

namespace Belbeno.Oik.Web.Features.Actions;

/// <summary>
/// Checks a telecontrol of a status against its control script without issuing it: whether the
/// script passes, and each condition with whether it is met.
/// </summary>
public class QueryTelecontrolScript
{
	public class Request : IRequest<Response>
	{
		[FromQuery(Name = "s")]
		public string Status { get; init; }
		[FromQuery(Name = "cmd")]
		public TmControlCommand? ControlCommand { get; init; }
	}

	public class RequestValidator : AbstractValidator<Request>
	{
		public RequestValidator()
		{
			RuleFor(q => q.Status).NotNull().NotEmpty();
			// The command must be present and a defined enum value; the handler's cast and
			// null-forgiving read depend on this.
			RuleFor(q => q.ControlCommand).NotNull().IsInEnum();
		}
	}

	public class Response
	{
		[JsonProperty("met")]
		public bool IsScriptMet { get; init; }
		[JsonProperty("cond")]
		public List<ConditionDto> Conditions { get; init; }

		public class ConditionDto
		{
			[JsonProperty("t")]
			public string Text { get; init; }
			[JsonProperty("met")]
			public bool IsConditionMet { get; init; }
		}
	}

	public class Handler : IRequestHandler<Request, Response>
	{
		private readonly IUserService _userService;
		private readonly IMapper _mapper;

		public Handler(IUserService userService, IMapper mapper)
		{
			_userService = userService;
			_mapper = mapper;
		}

		public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
		{
			var infr = _userService.GetCurrentUserInfrastructure();
			var telecontrolService = new TmTelecontrolService(infr, infr.OikDataApi);
			var tmStatus = TmTagsParser.ParseTmStatus(request.Status);
			// The command enum is passed as its integer value.
			var check = await telecontrolService.CheckScriptExplicitly(tmStatus, (int)request.ControlCommand!);
			return new Response
			{
				IsScriptMet = check.CheckResult,
				Conditions = _mapper.Map<List<Response.ConditionDto>>(check.Conditions ?? Array.Empty<TmControlScriptCondition>())
			};
		}
	}
}
