/*
 * Handles a request that overwrites an active placard's index, comment, scale and position in one
 * UPDATE by id. A zero affected-row count throws NotFoundException. Otherwise the edit is
 * published through the data API with the request's own index, comment and equipment name, not
 * values read back from the row.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Placards;

/// <summary>
/// Changes a placard's index, comment, scale and position; 404 when it is gone.
/// </summary>
public class CommandUpdatePlacard
{
    public class Request : IRequest
    {
        [JsonProperty("id")] public Guid Id { get; init; }
        /// <summary>
        /// A null index is written as NULL.
        /// </summary>
        [JsonProperty("idx")] public int? Index { get; init; }
        [JsonProperty("comm")] public string Comment { get; init; }
        /// <summary>
        /// Scale and Position are not nullable, so a request that omits them writes 0 for each.
        /// </summary>
        [JsonProperty("sc")] public float Scale { get; init; }
        [JsonProperty("pos")] public int Position { get; init; }
        [JsonProperty("eq")] public string EquipmentName { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // The index, comment, scale and position are not validated.
            RuleFor(q => q.Id).NotEmpty();
        }
    }

    public class Handler : AsyncRequestHandler<Request>
    {
        private readonly IUserService _userService;

        public Handler(IUserService userService)
        {
            _userService = userService;
        }

        protected override async Task Handle(Request request, CancellationToken cancellationToken)
        {
            var infr = _userService.GetCurrentUserInfrastructure();
            using (var sql = infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync(cancellationToken);
                const string query =
                    @"UPDATE oik_placards_active
                      SET index = @Index, comment = @Comment, scale = @Scale, position = @Position
                      WHERE id = @Id";
                // Every listed column is overwritten. A field the client leaves out is not kept as
                // stored; it becomes NULL or 0.
                if (await sql.DbConnection.ExecuteAsync(query, new { request.Id, request.Index, request.Comment, request.Scale, request.Position }) == 0)
                    throw new NotFoundException();
            }
            // Runs only after the update matched a row and the connection is disposed.
            await PlacardsPublisher.PublishEdited(infr.OikDataApi, request.Id, request.Index, request.Comment, request.EquipmentName);
        }
    }
}
