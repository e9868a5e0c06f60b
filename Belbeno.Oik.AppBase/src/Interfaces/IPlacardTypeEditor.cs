/*
 * Editor document for a placard type, set up with the type, a new-item flag and a reference-data
 * owner.
 */
using AppBaseNs.DataServices;

namespace AppBaseNs.Interfaces
{
    public interface IPlacardTypeEditor : IDocument
    {
        PlacardType PlacardType { get; }

        IPlacardTypeEditor SetInput(PlacardType placardType, bool isNew);
        IPlacardTypeEditor SetOwner(IReferenceDataDocument owner);
    }
}
