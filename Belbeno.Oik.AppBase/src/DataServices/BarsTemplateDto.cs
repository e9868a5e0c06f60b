/*
 * A named template record with a Guid key, an owner number, a sort position, a lock flag and an
 * XML body held as text.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class BarsTemplateDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int OwnerId { get; set; }

        public int OrderIx { get; set; }

        public bool IsLocked { get; set; }

        public string XmlContent { get; set; }
    }
}
