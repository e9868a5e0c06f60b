/*
 * Declares the infrastructure's helpers for entering TM addresses and document ids in modal
 * dialogs, for the overlays kept per document type, and for resource lookup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppBaseNs.Resources;

namespace AppBaseNs.Interfaces
{
    /// <summary>The infrastructure members documents, widgets and screens call (written in Infrastructure.Members.cs).</summary>
    public partial interface IInfrastructure
    {
        UserAction UserAction { get; set; }

        Task<VarKey> InputDocIdAsync(IGlobalModalService modalService, KeyInputMethod inputMethod, VarKey currentDocId);

        bool EditTmaModal(TmaType restrictToTmaType, ref TmaStruct tmaStru, string caption = null, Func<TmaStruct, bool> onOk = null);

        /// <summary>
        /// Unlike the overload above, it takes tmaStru without ref and returns nothing, so the
        /// result reaches the caller only through onOk.
        /// </summary>
        void EditTmaModal(TmaType restrictToTmaType, TmaStruct tmaStru, string caption, Func<TmaStruct, bool> onOk);

        bool EditDocIdModal(ref string docIdText, string title, Func<string, bool> onOk = null);

        IDocumentBase DecorateDocument(IDocumentBase doc);

        /// <summary>
        /// The overlays come back together with their number in count; SaveOverlaysForDocType
        /// stores a set back under the same factory id.
        /// </summary>
        List<IOverlayDocument> CreateOverlaysForDocType(VarKey docFactoryId, out int count);

        void SaveOverlaysForDocType(VarKey docFactoryId, IEnumerable<IOverlayDocument> overlays);

        object TryGetResource(ResourceDescriptor descriptor, bool resolveKey = false);

        bool TryResolveResource(ResourceDescriptor descriptor, bool resolveValue);

        List<ResourceDescriptorEx> GetResourceDescriptorCollectionForType(Type resourceType);
    }
}
