/*
 * A stored item keyed by a Guid. Besides the content type and owner, it has a name, a sort
 * position, a lock flag, and both XML and JSON bodies.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class DbNamedItemDto
    {
        public Guid Id { get; set; }

        public short ContentType { get; set; }

        public string Name { get; set; }

        public int OwnerId { get; set; }

        public int OrderIx { get; set; }

        public bool IsLocked { get; set; }

        public string XmlContent { get; set; }

        public string Json1 { get; set; }
    }
}
