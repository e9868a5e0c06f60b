/*
 * Lists the permitted-ground marks of a scheme document. The handler first resolves the document
 * id to its model scheme number, then reads the marks stored for that scheme. When asked, it also
 * adds the parent schemes' marks, mapped onto this scheme's objects through oik_sch_bindings. The
 * result is one flat list.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Documents
{
	/// <summary>
	/// The places of a scheme where portable grounds are permitted, answered like its placards
	/// (with the parent schemes' ones placed on this scheme's objects when it uses their bindings).
	/// </summary>
	public class QuerySchemePermittedGrounds
	{
		public class Request : IRequest<Response>
		{
			public Guid Id { get; init; }

			/// <summary>
			/// Only a value above zero turns on the parent marks; null or zero leaves them out,
			/// since a null int? compared with 0 is false.
			/// </summary>
			public int? UsesParentBindings { get; set; }
		}

		public class RequestValidator : AbstractValidator<Request>
		{
			public RequestValidator()
			{
				RuleFor(q => q.Id).NotNull().NotEmpty();
			}
		}

		public class Response
		{
			[JsonProperty("pg")]
			public List<Dto> PermittedGrounds { get; init; }

			public class Dto
			{
				[JsonProperty("id")]
				public Guid EquipmentId { get; set; }
				[JsonProperty("objId")]
				public int TobObject { get; set; }
				[JsonProperty("pos")]
				public TmPlacardPosition Position { get; set; }
				[JsonProperty("sc")]
				public float Scale { get; set; }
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

				// An unknown document id makes QueryFirstOrDefault return 0.
				var schemeId = await sql.DbConnection.QueryFirstOrDefaultAsync<int>(
					"SELECT scheme_id FROM oik_doc_scheme WHERE id = @Id", new { request.Id });
				// Both an unknown document and a scheme number of 0 answer with an empty list, not
				// 404.
				if (schemeId == 0)
					return new Response { PermittedGrounds = new List<Response.Dto>() };

				var grounds = (await sql.DbConnection.QueryAsync<Response.Dto>(
					@"SELECT equipment_id, tob_object, position, scale
					  FROM oik_placards_permitted_grounds WHERE tob_scheme = @SchemeId", new { SchemeId = schemeId })).ToList();

				if (request.UsesParentBindings > 0)
				{
					// Each parent mark keeps its equipment, position and scale but takes the
					// child's object from the binding. For example, a mark on parent object 5 that
					// is bound to child object 9 is returned with objId 9.
					grounds.AddRange(await sql.DbConnection.QueryAsync<Response.Dto>(
						@"SELECT pg.equipment_id, b.tob_object, pg.position, pg.scale
						  FROM oik_placards_permitted_grounds AS pg
						    INNER JOIN oik_sch_bindings AS b ON pg.tob_scheme = b.parent_scheme AND pg.tob_object = b.parent_object
						  WHERE b.tob_scheme = @SchemeId", new { SchemeId = schemeId }));
				}
				return new Response { PermittedGrounds = grounds };
			}
		}
	}
}
