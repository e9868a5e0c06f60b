/*
 * Tile button contract that names a target workspace holder plus the factory and document keys of
 * its target.
 */
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    public interface IOpenDocumentButton : IButton, ITileDocument
    {
        IWorkspaceHolder TargetWorkspaceHolder { get; set; }
        VarKey TargetDocFactoryId { get; set; }
        VarKey TargetDocId { get; set; }
        bool IsCommandTargetsReadOnly { get; }
    }
}
