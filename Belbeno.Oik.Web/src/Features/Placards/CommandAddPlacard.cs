/*
 * Records a new active placard and then announces it. The handler makes a fresh Guid and inserts
 * the row into oik_placards_active, with the database's system time and the current user's name as
 * operator. It closes the connection and publishes the addition through PlacardsPublisher under
 * the same id. If the insert throws, the publish is never reached.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Placards;

/// <summary>
/// Hangs a placard on a model object of a scheme, in the user's name.
/// </summary>
public class CommandAddPlacard
{
    public class Request : IRequest
    {
        [JsonProperty("typId")] public int TypeId { get; init; }
        [JsonProperty("idx")] public int? Index { get; init; }
        [JsonProperty("comm")] public string Comment { get; init; }
        [JsonProperty("sch")] public int TobScheme { get; init; }
        [JsonProperty("typ")] public int TobType { get; init; }
        [JsonProperty("obj")] public int TobObject { get; init; }
        [JsonProperty("sc")] public float Scale { get; init; }
        [JsonProperty("pos")] public int Position { get; init; }
        [JsonProperty("eq")] public string EquipmentName { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // NotEmpty rejects a zero type id or object id, while the scheme, type, position and
            // scale may all be zero.
            RuleFor(q => q.TypeId).NotEmpty();
            RuleFor(q => q.TobObject).NotEmpty();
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
            // The id is made here rather than by the database, so the same value goes into both
            // the row and the published message.
            var id = Guid.NewGuid();
            // The using block closes the connection before the publish step runs.
            using (var sql = infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync(cancellationToken);
                // Creation time comes from oik_systemtime() in the database, not from this
                // process's clock.
                const string query =
                    @"INSERT INTO oik_placards_active
                        (id, type_id, created_time, operator, index, comment, tob_scheme, tob_type, tob_object, scale, position, equipment_name)
                      VALUES
                        (@Id, @TypeId, oik_systemtime(), @Operator, @Index, @Comment, @TobScheme, @TobType, @TobObject, @Scale, @Position, @EquipmentName)";
                await sql.DbConnection.ExecuteAsync(query, new
                {
                    Id = id,
                    request.TypeId,
                    Operator = _userService.GetCurrentUserInfo().Name,
                    request.Index,
                    request.Comment,
                    request.TobScheme,
                    request.TobType,
                    request.TobObject,
                    request.Scale,
                    request.Position,
                    request.EquipmentName
                });
            }
            // Only the type, index, comment and equipment name are published; the scheme, object,
            // scale and position stay in the stored row.
            await PlacardsPublisher.PublishAdded(infr.OikDataApi, id, request.TypeId, request.Index, request.Comment, request.EquipmentName);
        }
    }
}
