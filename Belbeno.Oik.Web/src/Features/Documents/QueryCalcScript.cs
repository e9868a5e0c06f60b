/*
 * Reads a document's calculation script and its enabled flag with one Dapper query on the current
 * user's database connection. When the document has no script row, it returns an empty, disabled
 * response.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Documents
{
	/// <summary>
	/// The calculation script of a document and whether it runs; an empty disabled one when it has
	/// none.
	/// </summary>
	public class QueryCalcScript
	{
		public class Request : IRequest<Response>
		{
			public Guid Id { get; init; }
		}

		public class RequestValidator : AbstractValidator<Request>
		{
			public RequestValidator()
			{
				// NotEmpty refuses Guid.Empty; NotNull adds nothing for a non-nullable Guid.
				RuleFor(q => q.Id).NotNull().NotEmpty();
			}
		}

		public class Response
		{
			[JsonProperty("s")] public string Script { get; init; } = string.Empty;
			[JsonProperty("e")] public bool IsEnabled { get; init; }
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
				// The connection is disposed when the method ends, and opening it honours the
				// request's cancellation.
				using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
				await sql.OpenAsync(cancellationToken);
				// With no row, QueryFirstOrDefaultAsync returns null and the ?? gives an empty
				// script marked disabled. With several rows for the id, the first is used.
				return await sql.DbConnection.QueryFirstOrDefaultAsync<Response>(
					       "SELECT script, is_enabled FROM oik_doc_calc_scripts WHERE id = @Id", new { request.Id })
				       ?? new Response();
			}
		}
	}
}
