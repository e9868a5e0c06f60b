/*
 * Each import of IDummyDocument creates a new instance, because the part is non-shared. The
 * constructor gives each instance a numbered name under the Dummy document factory.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Dummy.Interfaces;

namespace Belbeno.Oik.Modules.Dummy.Documents.DummyDocument;

[RegularDocument(FactoryId = FactoryIds.DummyDocument,
    DocumentType = typeof(IDummyDocument),
    FactoryName = "Dummy")]
[Export(typeof(IDummyDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class DummyDocumentViewModel :Document, IDummyDocument
{
    private static int _npp = 0;
    private readonly IInfrastructure _infr;

    [ImportingConstructor]
    public DummyDocumentViewModel(IInfrastructure infr)
    {
        _infr = infr;
        // _npp is static, so the count runs across all instances: the first gets Dummy(1) and the
        // second Dummy(2).
        DisplayName = $"Dummy({++_npp})";
    }
}
