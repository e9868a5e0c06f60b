/*
 * Titled reference-data section document that can be attached to an owner.
 */
namespace AppBaseNs.Interfaces
{
    public interface IReferenceSection : IDocument
    {
        string Title { get; }

        IReferenceSection SetOwner(IReferenceDataDocument owner);
    }
}
