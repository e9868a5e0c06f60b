/*
 * Holds a document's id, type, name, tags and optional user and group ids; the null! initializers
 * only silence nullable warnings, so Name and Tags stay null until set.
 */
using System;

namespace Belbeno.Oik.Web.Infrastructure.Models
{
    public class Document
    {
        public Guid Id { get; set; }

        public DocumentType DocType { get; set; }

        public string Name { get; set; } = null!;

        public int? UserId { get; set; }

        public int? GroupId { get; set; }

        public string[] Tags { get; set; } = null!;
    }
}
