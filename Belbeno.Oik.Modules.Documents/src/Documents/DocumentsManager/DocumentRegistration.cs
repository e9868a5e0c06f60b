/*
 * An empty TypeResolverBase subclass whose attribute registers the document catalog factory, its
 * IDocumentsManager interface, display name and icon.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Documents.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
    [SingletonDocument(FactoryIds.DocumentsManager, typeof(IDocumentsManager), FactoryName = "Каталог документов", IconKey = "|TabDocumentCatalog")]
    public sealed class DocumentRegistration : TypeResolverBase
    {
    }
}
