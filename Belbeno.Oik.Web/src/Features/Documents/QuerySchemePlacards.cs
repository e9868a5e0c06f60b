/*
 * Resolves a document id to its scheme, checks read rights, and then reads placards with Dapper
 * over a single open connection. First it fetches the numeric scheme id and the document's owner
 * user and group. It returns an empty list when there is no scheme and throws ForbiddenException
 * when the user service denies reading. It then reads the placards placed on that scheme and, when
 * asked, appends the ones reached through scheme bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Dapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Documents
{
	/// <summary>
	/// Returns the placards active on the diagram object behind a document id, optionally with
	/// those inherited through parent bindings, for a document the current user may read.
	/// </summary>
	public class QuerySchemePlacards
	{
		public class Request : IRequest<Response>
		{
			public Guid Id { get; init; }

			/// <summary>
			/// Only a value above zero adds bound placards; null, zero and negative values skip
			/// that query, because the lifted comparison with null is false.
			/// </summary>
			public int? UsesParentBindings { get; set; }
		}

		public class RequestValidator : AbstractValidator<Request>
		{
			public RequestValidator()
			{
				// NotEmpty rejects the default Guid, so a request without an id fails validation
				// before the handler runs.
				RuleFor(q => q.Id).NotNull().NotEmpty();
			}
		}

		public class Response
		{
			[JsonProperty("pl")]
			public List<Dto> Placards { get; init; }
			
			public class Dto
			{
				[JsonProperty("id")]
				public Guid Id { get; set; }
				[JsonProperty("typId")]
				public int TypeId { get; set; }
				[JsonProperty("typN")]
				public string TypeName { get; set; }
				[JsonProperty("t")]
				public DateTime CreatedTime { get; set; }
				[JsonProperty("u")]
				public string Operator { get; set; }
				[JsonProperty("idx")]
				public int? Index { get; set; }
				[JsonProperty("comm")]
				public string Comment { get; set; }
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
				var commonInfrastructure = _userService.GetCurrentUserInfrastructure();

				using var sql = commonInfrastructure.CreateOikSqlConnection();
				
				await sql.OpenAsync(cancellationToken);
				
				// The LEFT JOIN keeps the scheme row even when no oik_doc row exists; the user and
				// group then come back null and are passed to the permission check as nulls.
				var schemeQuery = @"SELECT sch.scheme_id, doc.user_id, doc.group_id
                            FROM oik_doc_scheme AS sch
                              LEFT JOIN oik_doc AS doc ON doc.id = sch.id
                            WHERE sch.id = @Id";
				// Dapper fills the value tuple by column position, so the select order must stay
				// scheme_id, user_id, group_id.
				var scheme = await sql.DbConnection.QueryFirstOrDefaultAsync<(int SchemeId, int? UserId, int? GroupId)>(schemeQuery, new {Id = request.Id});
				var schemeId = scheme.SchemeId;
				
				// SchemeId is 0 both when no row matches and when scheme_id is null, so either
				// case returns an empty list rather than failing, before the permission check.
				if (schemeId == 0)
				{
					return new Response {Placards = new List<Response.Dto>()};
				}
				
				if (!_userService.CanReadDocument(scheme.UserId, scheme.GroupId))
					throw new ForbiddenException();
				
				// Direct placards are sorted by their type's priority and then by creation time.
				var queryModel =
					@"SELECT pl.id, pl.type_id, pl.created_time, pl.operator, pl.index, pl.comment, pl.scale, pl.position,
                                     pl.tob_scheme, pl.tob_object, 
                                     t.name AS type_name
                              FROM oik_placards_active AS pl
                                INNER JOIN oik_placards_types AS t ON t.id = pl.type_id
                              WHERE pl.tob_scheme = @SchemeId
                              ORDER BY t.priority, pl.created_time";
				
				var placards = await sql.DbConnection.QueryAsync<Response.Dto>(
					queryModel, new {SchemeId = schemeId});
				
				if (request.UsesParentBindings > 0)
				{
					// Active placards on a parent scheme object are joined to the bindings whose
					// child scheme is this one and are reported with the child's scheme and
					// object. For example, a placard on parent scheme 5, object 12, with a binding
					// from (5, 12) to (9, 3), comes back for scheme 9 with objId 3.
					var queryPropogated =
						@"SELECT pl.id, pl.type_id, pl.created_time, pl.operator, pl.index, pl.comment, pl.scale, pl.position,
                                             b.tob_scheme, b.tob_object, 
                                             t.name AS type_name
                                      FROM oik_placards_active AS pl
                                        INNER JOIN oik_sch_bindings AS b ON pl.tob_scheme = b.parent_scheme AND pl.tob_object = b.parent_object
                                        INNER JOIN oik_placards_types AS t ON t.id = pl.type_id
                                      WHERE b.tob_scheme = @SchemeId
                                      ORDER BY t.priority, pl.created_time";
					
					var propogated = await sql.DbConnection.QueryAsync<Response.Dto>(
						queryPropogated, new {SchemeId = schemeId});

					// Direct placards come first and bound ones follow, each list in its own
					// order, and the combined list is not re-sorted. A placard reached through
					// several bindings appears once per binding.
					return new Response {Placards = placards.Concat(propogated).ToList()};
				}
				
				return new Response {Placards = placards.ToList()};
			}
		}
	}
}
