/*
 * Returns header data for one scheme document. The handler reads its name, model scheme number and
 * owner from the document and scheme tables, and a subquery flags whether that scheme number
 * appears in oik_tob_scheme. The inner join makes a document with no scheme row answer 404, the
 * same as a missing id, and read rights are checked only after the row is found.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Documents
{
	/// <summary>
	/// A scheme document's name, its number in the model and whether the model knows it; 404 when
	/// it is not a scheme, 403 when the user may not read it.
	/// </summary>
	public class QuerySchemeInfo
	{
		public class Request : IRequest<Response>
		{
			public Guid Id { get; init; }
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
			[JsonProperty("n")] public string Name { get; init; }
			[JsonProperty("schId")] public int SchemeId { get; init; }
			[JsonProperty("groupId")] public int? GroupId { get; init; }
			[JsonProperty("isInModel")] public bool IsInModel { get; init; }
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
				var user = _userService.GetCurrentUserInfo();
				using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
				await sql.OpenAsync(cancellationToken);
				// EXISTS yields false, never null, when no model row matches, and also when
				// scheme_id is null, since that comparison then matches nothing.
				const string query =
					@"SELECT doc.name, sch.scheme_id, doc.user_id, doc.group_id,
					         EXISTS(SELECT 1 FROM oik_tob_scheme AS tob WHERE tob.scheme_id = sch.scheme_id) AS is_in_model
					  FROM oik_doc AS doc
					    INNER JOIN oik_doc_scheme AS sch ON sch.id = doc.id
					  WHERE doc.id = @Id";
				var result = await sql.DbConnection
					.QueryFirstOrDefaultAsync<(string Name, int? SchemeId, int? UserId, int? GroupId, bool IsInModel)>(query, new { request.Id });
				if (result == default)
					throw new NotFoundException();
				if (!_userService.CanReadDocument(result.UserId, result.GroupId, user))
					throw new ForbiddenException();
				// A null scheme number is sent as 0, while the owner group is passed through as it
				// is, null included.
				return new Response
				{
					Name = result.Name,
					SchemeId = result.SchemeId ?? 0,
					GroupId = result.GroupId,
					IsInModel = result.IsInModel
				};
			}
		}
	}
}
