/*
 * One comment on a record, linked by RecordId. Its text and operator start empty, not null.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class OperjRecordCommentDto
    {
        public Guid Id { get; set; }
        public Guid RecordId { get; set; }
        public DateTime CreatedAt { get; set; }
        public string CommentText { get; set; } = string.Empty;
        public string Operator { get; set; } = string.Empty;
    }
}
