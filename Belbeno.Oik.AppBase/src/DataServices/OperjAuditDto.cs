/*
 * An audit entry for an action on an entity, recording who acted, when, and optional before, after
 * and comment texts.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class OperjAuditDto
    {
        public Guid Id { get; set; }        
        public Guid EntityId { get; set; }
        /// <summary>
        /// Action, EntityType and Operator start as empty strings, while the three string? fields
        /// may stay null.
        /// </summary>
        public string Action { get; set; } = string.Empty;
        public string EntityType { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }        
        public string Operator { get; set; } = string.Empty;
        public string? ChangeBefore { get; set; }
        public string? ChangeAfter { get; set; }
        public string? Comment { get; set; }
    }
}
