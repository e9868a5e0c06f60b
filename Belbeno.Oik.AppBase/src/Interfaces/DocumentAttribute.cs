/*
 * Abstract base for the attributes that register a document class with a factory. It holds loosely
 * typed ids and an icon key, and the Try methods convert them on demand.
 */
using System;
using System.ComponentModel.Composition;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class DocumentAttribute : Attribute
    {
        public object FactoryId { get; set; }

        public string FactoryName { get; set; }

        public Type DocumentType { get; set; }

        public DocumentRoles Roles { get; set; }

        public object DocId { get; set; }

        public string IconKey { get; set; }

        protected DocumentAttribute() { }

        protected DocumentAttribute(object factoryId, Type documentType)
        {
            FactoryId = factoryId;
            DocumentType = documentType;
        }

        /// <summary>
        /// Both id conversions defer to VarKey.TryCreate, so an unset or unsupported id just
        /// returns false.
        /// </summary>
        public bool TryGetFactoryId(out VarKey result)
        {
            return VarKey.TryCreate(FactoryId, out result);
        }

        public bool TryGetDocId(out VarKey result)
        {
            return VarKey.TryCreate(DocId, out result);
        }

        public bool TryGetIconUri(out Uri result)
        {
            // A missing key fails here without calling the deserializer, and result is null.
            if (IconKey == null)
            {
                result = null;
                return false;
            }

            return CoreVars.ImageReferences.TryDeserializeUri(IconKey, out result);
        }
    }
}
