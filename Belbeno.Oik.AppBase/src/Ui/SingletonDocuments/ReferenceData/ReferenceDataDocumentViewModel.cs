/*
 * Declares a document that lists reference-data sections and shows one of them at a time. The
 * attributes register it under the factory id "ReferenceData", and MEF creates a new instance for
 * each import. The constructor adds sections only when the current user may edit global client
 * settings; otherwise the list stays empty. Each section is built through the infrastructure's IoC
 * and gets this document as its owner. Changing the selection deactivates the old section before
 * it activates the new one, and this document's own activation and deactivation are passed on to
 * the selected section.
 */
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System.ComponentModel.Composition;
using CreationPolicy = System.ComponentModel.Composition.CreationPolicy;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData;

/// <summary>
/// Редактор справочников системы.
/// </summary>
[SingletonDocument(
    FactoryId = "ReferenceData",
    DocumentType = typeof(IReferenceDataDocument),
    FactoryName = "Редактор справочников"
)]
[Export(typeof(IReferenceDataDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class ReferenceDataDocumentViewModel : Document, IReferenceDataDocument
{
    private readonly IInfrastructure _infr;

    private IReferenceSection _selectedSection;

    /// <summary>
    /// Признак, что этот документ является системным (вспомогательным)
    /// </summary>
    public override bool IsSystemDocument => true;

    /// <summary>
    /// Может редактировать справочник.
    /// </summary>
    public bool CanUserEditReferences { get; }

    public IReferenceSection SelectedSection
    {
        get => _selectedSection;
        set
        {
            // Assigning the section that is already selected returns early, so it is not
            // deactivated and then activated again.
            if (_selectedSection == value)
                return;

            (_selectedSection as IDeactivate)?.Deactivate(false);
            _selectedSection = value;
            NotifyOfPropertyChange(nameof(SelectedSection));
            (_selectedSection as IActivate)?.Activate();
        }
    }

    public BindableCollection<IReferenceSection> Sections { get; } = new BindableCollection<IReferenceSection>();

    [ImportingConstructor]
    public ReferenceDataDocumentViewModel(IInfrastructure infr)
    {
        _infr = infr;
        DisplayName = "Редактор справочников";

        // Read once, in the constructor, and later permission changes do not update it.
        CanUserEditReferences = _infr.UserService.CanEditGlobalClientSettings();
        if (!CanUserEditReferences)
        {
            // без прав на глобальные настройки бесполезно открывать справочники
            return;
        }

        Sections.AddRange(
        [
            CreateSection<IReferenceEventTags>(),
            CreateSection<IReferencePlacardTypes>(),
            CreateSection<IReferenceSchemeCustomizations>(),
            CreateSection<IReferenceSounds>(),
            CreateSection<IReferenceGraphicPlans>()
        ]);
    }

    private IReferenceSection CreateSection<T>() where T : class, IReferenceSection
    {
        return _infr
            .MakeDocumentByIoC<T>()
            .SetOwner(this);
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // On first activation this picks the first section. When the list is empty, as it is for
        // users without edit rights, SelectedSection stays null.
        SelectedSection ??= Sections.FirstOrDefault();
        (SelectedSection as IActivate)?.Activate();
    }

    protected override void OnDeactivate(bool close)
    {
        (_selectedSection as IDeactivate)?.Deactivate(close);
        base.OnDeactivate(close);
    }
}
