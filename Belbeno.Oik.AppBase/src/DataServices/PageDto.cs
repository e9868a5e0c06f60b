/*
 * A page record with ownership, ordering and visibility fields, content info and an XML body. IsMy
 * is a flag kept apart from OwnerId and IsPublic.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class PageDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int OwnerId { get; set; }

        public int OrderIx { get; set; }

        public bool IsPublic { get; set; }

        public string ContentInfo { get; set; }

        public string XmlContent { get; set; }

        public bool IsMy { get; set; }
    }
}
