/*
 * Editor document for a scheme customization, set up with the item, a new-item flag and a
 * reference-data owner.
 */
using AppBaseNs.Ui.SingletonDocuments.ReferenceData.SchemeCustomizations;

namespace AppBaseNs.Interfaces
{
    public interface ISchemeCustomizationEditor : IDocument
    {
        SchemeCustomization Customization { get; }

        ISchemeCustomizationEditor SetInput(SchemeCustomization customization, bool isNew);
        ISchemeCustomizationEditor SetOwner(IReferenceDataDocument owner);
    }
}
