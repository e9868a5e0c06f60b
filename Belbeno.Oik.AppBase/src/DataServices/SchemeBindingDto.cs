/*
 * Binds a Tob triple to a binding type, with an optional Tma number and type, a name, a text
 * value, an optional parent Tob triple and a sort position.
 */
using Belbeno.Oik.Tm.Interfaces;
using System;

namespace AppBaseNs.DataServices
{
    public class SchemeBindingDto
    {
        public Guid Id { get; set; }

        public int TobScheme { get; set; }

        public int TobType { get; set; }

        public int TobObject { get; set; }

        public TobBindingType BindingType { get; set; }

        public int? Tma { get; set; }

        public int? TmaType { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The three Parent fields are nullable, so a binding can have no parent.
        /// </summary>
        public int? ParentScheme { get; set; }

        public int? ParentType { get; set; }

        public int? ParentObject { get; set; }

        public int OrderIx { get; set; }
    }
}
