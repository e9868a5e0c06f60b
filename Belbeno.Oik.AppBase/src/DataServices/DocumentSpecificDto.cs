/*
 * An abstract base holding the id, names and group shared by all document subtypes, which add
 * their own content fields.
 */
using System;

namespace AppBaseNs.DataServices
{
    public abstract class DocumentSpecificDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string OriginalFilename { get; set; }

        public int? GroupId { get; set; }
    }
}
