/*
 * Registers the map document factory with its display name and icon, and resolves the document id
 * from the MapId application setting at open time.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.Interfaces;


namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    [RegularDocument(FactoryId = FactoryIds.MapDocument, DocumentType = typeof(IMapDocument),
        FactoryName = "Карта (устаревш.)", IconKey = "|TabMap")]
    public sealed class DocumentRegistration : DocParamsResolverBase
    {
        public override VarKey ResolveDocId()
        {
            return new VarKey(InitialModule.Instance.Infr.DataContext.GetAppSettings().MapId);
        }
    }
}
