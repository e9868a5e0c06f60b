/*
 * Handles a request to change a placard's X and Y offsets. The handler takes the current user's
 * infrastructure, opens its SQL connection, sets both offsets on the active placard row with that
 * id and reads back the row's index and comment. When no row matches, it throws NotFoundException
 * and publishes nothing. Otherwise, once the connection is disposed, it passes the id, the
 * returned index and comment and the request's equipment name to PlacardsPublisher.PublishEdited
 * through the same infrastructure's data API.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Placards;

/// <summary>
/// Moves a placard on its scheme (its offset from its object); 404 when it is gone.
/// </summary>
public class CommandMovePlacard
{
    public class Request : IRequest
    {
        [JsonProperty("id")] public Guid Id { get; init; }
        /// <summary>
        /// A null offset is sent as a null parameter, so the column is set to NULL rather than left
        /// unchanged.
        /// </summary>
        [JsonProperty("x")] public int? OffsetX { get; init; }
        [JsonProperty("y")] public int? OffsetY { get; init; }
        [JsonProperty("eq")] public string EquipmentName { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // Only the id is checked, against the empty Guid; offsets and equipment name may be
            // absent.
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
            (int? index, string comment) placard;
            using (var sql = infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync(cancellationToken);
                const string query =
                    @"UPDATE oik_placards_active SET offset_x = @OffsetX, offset_y = @OffsetY
                      WHERE id = @Id RETURNING index, comment";
                // RETURNING gives the row's stored index and comment, which the publisher needs
                // but this request does not carry.
                placard = await sql.DbConnection.QueryFirstOrDefaultAsync<(int?, string)>(query, new { request.Id, request.OffsetX, request.OffsetY });
                // With no matching row, QueryFirstOrDefaultAsync yields the default tuple (null,
                // null), which is caught here.
                if (placard == default)
                    throw new NotFoundException();
            }
            await PlacardsPublisher.PublishEdited(infr.OikDataApi, request.Id, placard.index, placard.comment, request.EquipmentName);
        }
    }
}
