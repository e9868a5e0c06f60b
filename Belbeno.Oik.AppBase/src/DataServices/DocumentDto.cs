/*
 * A document header with a Guid, a type, a name, optional user and group numbers, and tag strings,
 * but no content.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class DocumentDto
    {
        public Guid Id { get; set; }

        public DocumentType DocType { get; set; }

        public string Name { get; set; }

        public int? UserId { get; set; }

        public int? GroupId { get; set; }

        public string[] Tags { get; set; }
    }
}
