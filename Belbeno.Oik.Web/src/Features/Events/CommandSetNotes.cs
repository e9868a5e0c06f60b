/*
 * Stores or deletes the note on either an event-log entry or a user-action entry. The validator
 * demands exactly one of the two targets. The handler then picks the table, key column and key
 * value and issues a single statement: a delete when comment, time and tag are all empty,
 * otherwise an insert that overwrites the existing note on a key conflict.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Events
{
    /// <summary>
    /// Writes the note of an event (by its position in the event log) or of a user action (by its id):
    /// comment, time and tag. An empty note removes it.
    /// </summary>
    public class CommandSetNotes
    {
        public class Request : IRequest
        {
            /// <summary>
            /// The event is addressed by its R and M parts, which the handler packs into
            /// TmEventElix bytes to form the key.
            /// </summary>
            [JsonProperty("elix")] public ElixDto Elix { get; init; }
            [JsonProperty("uaId")] public Guid? UserActionId { get; init; }
            [JsonProperty("comm")] public string Comment { get; init; }
            [JsonProperty("t")] public DateTime? Time { get; init; }
            [JsonProperty("tagId")] public Guid? TagId { get; init; }

            public class ElixDto
            {
                [JsonProperty("r")] public ulong R { get; init; }
                [JsonProperty("m")] public ulong M { get; init; }
            }
        }

        public class RequestValidator : AbstractValidator<Request>
        {
            public RequestValidator()
            {
                // Comparing the two null checks with != is an exclusive or, so giving both targets
                // or neither fails.
                RuleFor(q => q)
                    .Must(q => (q.Elix != null) != (q.UserActionId != null))
                    .WithMessage("Требуется задать событие или действие пользователя");
            }
        }

        public class Handler : AsyncRequestHandler<Request>
        {
            private readonly IUserService _userService;

            public Handler(IUserService userService) => _userService = userService;

            protected override async Task Handle(Request request, CancellationToken cancellationToken)
            {
                using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);
                // The key is boxed to object so both branches share one tuple type: bytes for an
                // event, the Guid for a user action.
                var (table, key, id) = request.Elix != null
                    ? ("oik_event_log_notes", "elix", (object)new TmEventElix(request.Elix.R, request.Elix.M).ToByteArray())
                    : ("oik_user_actions_log_notes", "id", request.UserActionId.Value);
                // An empty string counts as no comment, so a request carrying only an empty
                // comment removes the note rather than storing a blank one.
                var isEmpty = string.IsNullOrEmpty(request.Comment) && request.Time == null && request.TagId == null;
                // Table and key names come only from the fixed pairs above, not from the request,
                // and only the values are parameters. Deleting a note that does not exist affects
                // no row.
                await sql.DbConnection.ExecuteAsync(isEmpty
                        ? $"DELETE FROM {table} WHERE {key} = @Id"
                        : $@"INSERT INTO {table} ({key}, note_comment, note_time, note_tag_id) VALUES (@Id, @Comment, @Time, @TagId)
                             ON CONFLICT ({key}) DO UPDATE SET note_comment = @Comment, note_time = @Time, note_tag_id = @TagId",
                    new { Id = id, request.Comment, request.Time, request.TagId });
            }
        }
    }
}
