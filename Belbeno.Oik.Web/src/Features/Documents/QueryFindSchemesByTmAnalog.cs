/*
 * Finds the scheme documents bound to a given TM analog address and returns the ones the current
 * user may read. The request text is parsed first, and only its address is used, converted by
 * ToSqlTma into the form compared with oik_sch_bindings.tma. The query walks from bindings to
 * schemes to documents. Read rights are then checked in memory for each row, not in SQL.
 */
using AutoMapper;
using Dapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Features.Documents
{
    public class QueryFindSchemesByTmAnalog
    {
        public class Request : IRequest<Response>
        {
            public string Analog { get; init; }
        }

        public class RequestValidator : AbstractValidator<Request>
        {
            public RequestValidator()
            {
                // Only emptiness is checked here, and the format of the string is left to
                // TmTagsParser in Handle.
                RuleFor(q => q.Analog).NotNull().NotEmpty();
            }
        }

        public class Response
        {
            public class Dto
            {
                [JsonProperty("id")] public Guid Id { get; set; }
                [JsonProperty("n")] public string Name { get; set; } = null!;
                [JsonIgnore] public int? UserId { get; set; }
                [JsonIgnore] public int? GroupId { get; set; }
            }

            [JsonProperty("sch")] public List<Dto> Schemes { get; init; } = null!;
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
                // Parsing comes before the connection is opened, and only TmAddr from the result
                // is used below.
                var tmAnalog = TmTagsParser.ParseTmAnalog(request.Analog);

                var user = _userService.GetCurrentUserInfo();
                var infrastructure = _userService.GetCurrentUserInfrastructure(false);
                using var sql = infrastructure.CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);

                // Bindings are joined on tob_scheme against the scheme's integer scheme_id, then
                // the scheme's id is joined against the document id. DISTINCT collapses several
                // bindings of one scheme to the same address into a single row.
                var query =
                    @"SELECT DISTINCT doc.id, doc.name, doc.user_id, doc.group_id
                              FROM oik_sch_bindings AS b
                                LEFT JOIN oik_doc_scheme AS sch ON scheme_id = tob_scheme
                                LEFT JOIN oik_doc AS doc ON doc.id = sch.id
                              WHERE b.tma = @Tma AND b.binding_type = @BindingType
                              ORDER BY doc.name";
                // The binding type limits matches to VtagValueId bindings. It is the only
                // parameter that differs from the status search, which uses VtagStatus.
                var parameters = new
                {
                    Tma = tmAnalog.TmAddr.ToSqlTma(),
                    BindingType = TobBindingType.VtagValueId
                };

                // UserId and GroupId are read only for the filter below and are JsonIgnore'd, so
                // they never reach the client. Where keeps the ORDER BY name order.
                var schemes = await sql.DbConnection.QueryAsync<Response.Dto>(query, parameters);
                return new Response
                    { Schemes = schemes.Where(sch => _userService.CanReadDocument(sch.UserId, sch.GroupId, user)).ToList() };
            }
        }
    }
}
