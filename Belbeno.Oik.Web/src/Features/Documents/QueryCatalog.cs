/*
 * Lists every document the current user may read, with its id, type, name and tags, sorted by
 * name. Handler opens a connection to the current user's database and runs one query whose WHERE
 * clause applies the read rights computed by IUserService. It maps the rows from Document to
 * Response.Dto through AutoMapper and returns them. The read rights go into the SQL, so no per-row
 * check follows the query.
 */
using AutoMapper;
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Features.Documents
{
    public class QueryCatalog
    {
        public class Request : IRequest<Response> { }

        public class Response
        {
            public class Dto
            {
                [JsonProperty("id")] public Guid Id { get; set; }
                [JsonProperty("typ")] public DocumentType DocType { get; set; }
                [JsonProperty("n")] public string Name { get; set; } = null!;
                /// <summary>
                /// Tags come from array_agg sorted alphabetically. A document with no tags gets
                /// NULL here from the LEFT JOIN.
                /// </summary>
                [JsonProperty("t")] public string[] Tags { get; set; } = null!;
            }

            [JsonProperty("d")] public List<Dto> Documents { get; init; } = null!;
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
                var user = _userService.GetCurrentUserInfo();
                var infrastructure = _userService.GetCurrentUserInfrastructure(false);
                using var sql = infrastructure.CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);
                // A row passes if any one right holds. CanReadAll shows everything, and
                // CanReadCollective adds rows with neither owner nor group. CanReadGroup adds rows
                // whose group_id equals the user's group, whoever owns them, and the user's own
                // rows always pass. If GroupId is null, group_id = NULL is never true in SQL, so
                // the group branch adds nothing.
                var query =
                    @"SELECT id, doc_type, name, user_id, group_id, t.tags
                            FROM oik_doc
                              LEFT JOIN (
                                  SELECT doc_id, array_agg(tag ORDER BY tag) AS tags
                                  FROM oik_doc_tags
                                  GROUP BY (doc_id)
                              ) t ON id = t.doc_id
                            WHERE (@CanReadAll) OR 
                                  (@CanReadCollective AND user_id IS NULL AND group_id IS NULL) OR
                                  (@CanReadGroup AND group_id = @GroupId) OR
                                  (user_id = @UserId)
                            ORDER BY name";
                // The three rights are computed once in C# and passed as booleans, so they stay
                // constant for every row the query checks.
                var parameters = new
                {
                    UserId = user.Id,
                    GroupId = user.GroupId,
                    CanReadAll = _userService.CanReadAllDocuments(user),
                    CanReadCollective = _userService.CanReadCollectiveDocuments(user),
                    CanReadGroup = _userService.CanReadGroupDocuments(user)
                };

                var documents = await sql.DbConnection.QueryAsync<Document>(query, parameters);
                // Dapper fills Document first, and AutoMapper then projects it into Dto. A new
                // column needs a property on Document and a mapping that carries it to Dto.
                return new Response { Documents = _mapper.Map<List<Response.Dto>>(documents) };
            }
        }
    }
}
