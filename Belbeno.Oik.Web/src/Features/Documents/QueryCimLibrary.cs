/*
 * Answers one of two library lists from the current user's OIK database through MediatR. The
 * handler opens a connection, and the request's Styles flag picks either the style rows or the
 * custom element rows. Dapper maps both kinds of row onto the same id/value pair.
 */
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Documents
{
	/// <summary>
	/// What CIM schemes draw with: the element styles (by key) and the custom elements (by id).
	/// </summary>
	public class QueryCimLibrary
	{
		public class Request : IRequest<Response>
		{
			/// <summary>Set by the route: the styles, else the custom elements.</summary>
			public bool Styles { get; set; }
		}

		public class Response
		{
			/// <summary>
			/// Each response fills only one of the two lists, and ignoring nulls leaves the other
			/// key out of the JSON entirely.
			/// </summary>
			[JsonProperty("st", NullValueHandling = NullValueHandling.Ignore)]
			public List<Dto> Styles { get; init; }

			[JsonProperty("ce", NullValueHandling = NullValueHandling.Ignore)]
			public List<Dto> CustomElements { get; init; }

			public class Dto
			{
				[JsonProperty("id")] public string Id { get; init; }
				[JsonProperty("v")] public string Value { get; init; }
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
				using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
				await sql.OpenAsync(cancellationToken);
				if (request.Styles)
				{
					var styles = await sql.DbConnection.QueryAsync<Response.Dto>(
						"SELECT style_key AS id, xml1 AS value FROM oik_me_style ORDER BY style_key");
					return new Response { Styles = styles.ToList() };
				}
				// The id is cast to text so it maps onto the string Id, and unlike the styles
				// these rows come back in no set order.
				var elements = await sql.DbConnection.QueryAsync<Response.Dto>(
					"SELECT id::text AS id, json1 AS value FROM oik_me_libitem");
				return new Response { CustomElements = elements.ToList() };
			}
		}
	}
}
