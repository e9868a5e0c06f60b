/*
 * Returns the bindings of one scheme document, followed by bindings taken from the parent objects
 * those bindings name. First the document Guid is resolved to the scheme's integer scheme_id along
 * with the document's owner and group, and the read check runs. Then two queries on the same open
 * connection fetch the scheme's own bindings and the parent bindings. The two lists are
 * concatenated in that order. An unknown scheme yields an empty list, not an error.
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
    public class QuerySchemeBindings
    {
        public class Request : IRequest<Response>
        {
            public Guid Id { get; init; }
        }

        public class RequestValidator : AbstractValidator<Request>
        {
            public RequestValidator()
            {
                // NotEmpty rejects Guid.Empty, and NotNull cannot fail on a Guid.
                RuleFor(q => q.Id).NotNull().NotEmpty();
            }
        }

        public class Response
        {
            /// <summary>
            /// Null members are left out of the JSON. Rows from the parent query never fill
            /// parent_scheme, parent_type or parent_object, so pSch, pTyp and pObj are absent for
            /// them.
            /// </summary>
            public class Dto
            {
                [JsonProperty("bt")] public TobBindingType BindingType { get; init; }
                [JsonProperty("sch")] public int TobScheme { get; init; }
                [JsonProperty("typ")] public int TobType { get; init; }
                [JsonProperty("obj")] public int TobObject { get; init; }
                [JsonProperty("tma", NullValueHandling = NullValueHandling.Ignore)] public int? Tma { get; init; }
                [JsonProperty("tmt", NullValueHandling = NullValueHandling.Ignore)] public int? TmaType { get; init; }
                [JsonProperty("n", NullValueHandling = NullValueHandling.Ignore)] public string Name { get; init; }
                [JsonProperty("v", NullValueHandling = NullValueHandling.Ignore)] public string Value { get; init; }
                [JsonProperty("pSch", NullValueHandling = NullValueHandling.Ignore)] public int? ParentScheme { get; init; }
                [JsonProperty("pTyp", NullValueHandling = NullValueHandling.Ignore)] public int? ParentType { get; init; }
                [JsonProperty("pObj", NullValueHandling = NullValueHandling.Ignore)] public int? ParentObject { get; init; }
            }

            [JsonProperty("b")] public List<Dto> Bindings { get; init; } = null!;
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
                var infrastructure = _userService.GetCurrentUserInfrastructure(false);
                using var sql = infrastructure.CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);

                // Starts from oik_doc_scheme and LEFT JOINs the document, so owner and group may
                // be null if no document row matches.
                var schemeQuery =
                    @"SELECT sch.scheme_id, doc.user_id, doc.group_id
                            FROM oik_doc_scheme AS sch
                              LEFT JOIN oik_doc AS doc ON doc.id = sch.id
                            WHERE sch.id = @Id";
                var schemeParams = new
                {
                    Id = request.Id
                };
                var scheme = await sql.DbConnection
                    .QueryFirstOrDefaultAsync<(int SchemeId, int? UserId, int? GroupId)>(schemeQuery, schemeParams);
                // A missing row gives the default tuple, whose SchemeId is 0, so 0 is read as no
                // scheme. A stored scheme_id of 0 would be treated the same way.
                var schemeId = scheme.SchemeId;
                // Unlike QuerySchemeId, this returns an empty list instead of throwing
                // NotFoundException, and it returns before the read check runs.
                if (schemeId == 0)
                    return new Response { Bindings = new List<Response.Dto>() };

                if (!_userService.CanReadDocument(scheme.UserId, scheme.GroupId, user))
                    throw new ForbiddenException();

                // Sorting by order_ix, then binding_type, fixes the order of the scheme's own
                // bindings.
                var schemeBindingsQuery =
                    @"SELECT binding_type, tob_scheme, tob_type, tob_object, 
                                     tma, tma_type, name, value, 
                                     parent_scheme, parent_type, parent_object
                            FROM oik_sch_bindings
                            WHERE tob_scheme = @SchemeId
                            ORDER BY order_ix, binding_type";

                var bindingParams = new
                {
                    SchemeId = schemeId
                };

                var bindings = await sql.DbConnection.QueryAsync<Response.Dto>(schemeBindingsQuery, bindingParams);
                // Each binding b of this scheme that names a parent (scheme, type, object) is
                // matched to every binding pb of that parent object. The row keeps b's tob_scheme,
                // tob_type and tob_object, so the parent's binding type, address, name and value
                // appear attached to the child object. The WHERE tests b, so pb rows with no
                // matching b are dropped despite the RIGHT JOIN. Example: a child whose parent
                // object has two bindings produces two rows here.
                var parentBindingsQuery =
                    @"SELECT pb.binding_type, b.tob_scheme, b.tob_type, b.tob_object,
                                           pb.tma, pb.tma_type, pb.name, pb.value
                                    FROM oik_sch_bindings b
                                  RIGHT JOIN oik_sch_bindings pb ON b.parent_scheme = pb.tob_scheme AND 
                                                                    b.parent_type = pb.tob_type AND
                                                                    b.parent_object = pb.tob_object
                                  WHERE b.tob_scheme = @SchemeId
                                  ORDER BY b.order_ix, pb.binding_type";
                // bindingParams is reused because both queries take only @SchemeId.
                var parentBindings = await sql.DbConnection.QueryAsync<Response.Dto>(parentBindingsQuery, bindingParams);

                // Own bindings come first, then the parent-derived ones, each keeping its query's
                // order. No deduplication is done between the two lists.
                return new Response
                {
                    Bindings = bindings.Concat(parentBindings).ToList()
                };
            }
        }
    }
}
