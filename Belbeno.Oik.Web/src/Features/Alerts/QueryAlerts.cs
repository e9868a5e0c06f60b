/*
 * Serves the full alert list for the current user's infrastructure through a MediatR request that
 * takes no parameters. The handler resolves that infrastructure from the user service, awaits its
 * data API for the alerts, and maps them with AutoMapper into DTOs with short JSON keys. It relies
 * on the TmAlert-to-Dto map registered in AlertsMapProfile.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Alerts
{
	public class QueryAlerts
	{
		public class Request : IRequest<Response>
		{
		}

		public class Response
		{
			[JsonProperty("al")]
			public List<Dto> Alerts { get; init; }
			
			public class Dto
			{
				/// <summary>
				/// Newtonsoft.Json writes a byte array as a base64 string, so clients receive the
				/// id as text.
				/// </summary>
				[JsonProperty("id")]
				public byte[] Id { get; init; }
				[JsonProperty("imp")]
				public int Importance { get; init; }
				[JsonProperty("n")]
				public string Name { get; init; }
				[JsonProperty("typ")]
				public string Type { get; init; }
				[JsonProperty("onT")]
				public DateTime? OnTime { get; init; }
				[JsonProperty("offT")]
				public DateTime? OffTime { get; init; }
				[JsonProperty("isUnack")]
				public bool IsUnacked { get; init; }
				[JsonProperty("isAct")]
				public bool IsActive { get; init; }
				[JsonProperty("dispV")]
				public string CurrentValueString { get; init; }
				[JsonProperty("tm")]
				public string TmAddr { get; init; }
				[JsonProperty("t")]
				public DateTime? CurrentValueTime { get; init; }
				[JsonProperty("ackT")]
				public DateTime? AckTime { get; init; }
				[JsonProperty("ackU")]
				public string AckUser { get; init; }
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
				var infrastructure = _userService.GetCurrentUserInfrastructure();
				var allAlerts = await infrastructure.OikDataApi.GetAlerts();
				
				// The list is mapped element by element through the registered TmAlert-to-Dto map.
				return new Response
				{
					Alerts = _mapper.Map<List<Response.Dto>>(allAlerts)
				};
			}
		}
	}
}
