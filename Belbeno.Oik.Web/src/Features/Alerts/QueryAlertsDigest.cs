/*
 * Summarises alerts per importance level by querying the database directly rather than the data
 * API. The handler opens a SQL connection for the current user's infrastructure and runs one
 * grouped query, then returns its rows unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Alerts
{
	public class QueryAlertsDigest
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
				[JsonProperty("imp")]
				public int Importance { get; init; }
				[JsonProperty("isAct")]
				public bool IsActive { get; init; }
				[JsonProperty("isUnack")]
				public bool IsUnacked { get; init; }
			}
		}
		
		public class Handler : IRequestHandler<Request, Response>
		{
			private readonly IUserService _userService;
			
			public Handler(IUserService userService)
			{
				_userService = userService;
			}
			
			public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
			{
				var infrastructure = _userService.GetCurrentUserInfrastructure();
				using var sql = infrastructure.CreateOikSqlConnection();

				await sql.OpenAsync(cancellationToken);

				// bool_or is true when any row in the group is true. For example, three
				// importance-2 alerts, one of them unacknowledged and none active, give one row:
				// 2, false, true. There is one row per distinct importance, in ascending order.
				var queryModel =
					@"SELECT importance, bool_or(active) AS isActive, bool_or(unack) AS isUnacked 
                              FROM oik_alerts 
                              GROUP BY importance
                              ORDER BY importance";
                    
				// Dapper matches column names to properties without regard to case, so the
				// lower-cased aliases still fill IsActive and IsUnacked.
				var alerts = await sql.DbConnection.QueryAsync<Response.Dto>(queryModel);
				return new Response
				{
					Alerts = alerts.ToList()
				};
			}
		}
	}
}
