/*
 * Answers whether an analog's regulation would pass its control script, reusing the telecontrol
 * check's response type so both checks look the same to the client. Unlike the status check it
 * takes no command: CheckScript gets only the parsed analog.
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
/// Checks a regulation of an analog against its control script without issuing it, answered as the
/// telecontrol check is.
/// </summary>
public class QueryTeleregulateScript
{
	public class Request : IRequest<QueryTelecontrolScript.Response>
	{
		[FromQuery(Name = "a")]
		public string Analog { get; init; }
	}

	public class RequestValidator : AbstractValidator<Request>
	{
		public RequestValidator()
		{
			RuleFor(q => q.Analog).NotNull().NotEmpty();
		}
	}

	public class Handler : IRequestHandler<Request, QueryTelecontrolScript.Response>
	{
		private readonly IUserService _userService;
		private readonly IMapper _mapper;

		public Handler(IUserService userService, IMapper mapper)
		{
			_userService = userService;
			_mapper = mapper;
		}

		public async Task<QueryTelecontrolScript.Response> Handle(Request request, CancellationToken cancellationToken)
		{
			var infr = _userService.GetCurrentUserInfrastructure();
			// A new service is built on each request around the current user's infrastructure, and
			// nothing is kept between calls.
			var telecontrolService = new TmTelecontrolService(infr, infr.OikDataApi);
			var check = await telecontrolService.CheckScript(request.Analog.ParseTmAnalog());
			return new QueryTelecontrolScript.Response
			{
				IsScriptMet = check.CheckResult,
				Conditions = _mapper.Map<List<QueryTelecontrolScript.Response.ConditionDto>>(check.Conditions ?? Array.Empty<TmControlScriptCondition>())
			};
		}
	}
}
