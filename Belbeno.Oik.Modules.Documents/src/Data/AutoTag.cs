/*
 * A tag derived from a document type: IsAuto is true, its name is the type's description, and each
 * construction gets a new random Guid, so two instances never share an Id.
 */
using AppBaseNs.DataServices;
using System;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents.Data
{
    /// <summary>
    /// Автоматический тэг
    /// </summary>
    internal class AutoTag: Tag
    {
        /// <inheritdoc/>
        public override bool IsAuto => true;

        public DocumentType DocumentType { get; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public AutoTag(DocumentType documentType)
            : base(Guid.NewGuid(), documentType.GetDescription())
        {
            DocumentType = documentType;
        }
    }
}
