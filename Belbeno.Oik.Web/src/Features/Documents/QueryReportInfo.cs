/*
 * Holds two read queries on report documents, each sent through MediatR and each opening a
 * connection on the current user's infrastructure. QueryReportInfo looks up one report by document
 * id, joining the document and report tables, and checks read rights against the row's owner user
 * and group before answering. QueryReportsBySpecialty loads every report of one specialty, ordered
 * by name, and then drops in memory the ones the user may not read. A missing right therefore
 * hides a report from the list rather than failing the call.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Documents
{
	/// <summary>
	/// A report document's name and specialty (404, 403 as for the other documents); and the
	/// reports of a specialty the user may read.
	/// </summary>
	public class QueryReportInfo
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
			[JsonProperty("sp")] public int Specialty { get; init; }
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
				// The inner join means a document that is not a report yields no row, so it is
				// answered as 404 just like an unknown id.
				var result = await sql.DbConnection.QueryFirstOrDefaultAsync<(string Name, int? Specialty, int? UserId, int? GroupId)>(
					@"SELECT doc.name, r.specialty, doc.user_id, doc.group_id
					  FROM oik_doc AS doc INNER JOIN oik_doc_report AS r ON r.id = doc.id
					  WHERE doc.id = @Id", new { request.Id });
				// With no row, QueryFirstOrDefault gives the default tuple, which is what this
				// compares against. Existence is checked before rights, so an unknown id is 404,
				// not 403.
				if (result == default) throw new NotFoundException();
				if (!_userService.CanReadDocument(result.UserId, result.GroupId, user))
					throw new ForbiddenException();
				// A null specialty is sent as 0.
				return new Response { Name = result.Name, Specialty = result.Specialty ?? 0 };
			}
		}
	}

	public class QueryReportsBySpecialty
	{
		public class Request : IRequest<Response>
		{
			[FromQuery(Name = "sp")]
			public int Specialty { get; init; }
		}

		public class Response
		{
			[JsonProperty("r")] public List<Dto> Reports { get; init; }

			public class Dto
			{
				[JsonProperty("id")] public Guid Id { get; init; }
				[JsonProperty("n")] public string Name { get; init; }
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
				var user = _userService.GetCurrentUserInfo();
				using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
				await sql.OpenAsync(cancellationToken);
				var rows = await sql.DbConnection.QueryAsync<(Guid Id, string Name, int? UserId, int? GroupId)>(
					@"SELECT doc.id, doc.name, doc.user_id, doc.group_id
					  FROM oik_doc AS doc INNER JOIN oik_doc_report AS r ON r.id = doc.id
					  WHERE r.specialty = @Specialty ORDER BY doc.name", new { request.Specialty });
				// Filtering happens after the query, so the user may get fewer reports than the
				// specialty holds, or none, while the order by name is kept.
				return new Response
				{
					Reports = rows.Where(r => _userService.CanReadDocument(r.UserId, r.GroupId, user))
						.Select(r => new Response.Dto { Id = r.Id, Name = r.Name }).ToList()
				};
			}
		}
	}
}
