/*
 * A note on a user action, keyed by a Guid Id, with optional times, an optional tag Guid, a
 * comment and a tag name.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class UserActionNotesDto
    {
        public Guid Id { get; set; }
        public DateTime? EventTime { get; set; }
        public string Comment { get; set; }
        public DateTime? Time { get; set; }
        public Guid? TagId { get; set; }
        public string TagName { get; set; }
    }
}
