/*
 * Registers an empty document type under factory id "XxxTest" and pairs it with XxxTestView as its
 * view. MEF exports it as non-shared, so each import gets a new instance.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System.ComponentModel.Composition;


namespace Belbeno.Oik.Modules.Documents.Documents.XxxTest;

[RegularDocument(FactoryId = "XxxTest", DocumentType = typeof(XxxTestVm), FactoryName = "Xxx Test")]
[ViewType(typeof(XxxTestView))]
[Export(typeof(XxxTestVm))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class XxxTestVm : Document
{

    #region Constructors.

    [ImportingConstructor]
    public XxxTestVm()
    {
    }

    #endregion

}
