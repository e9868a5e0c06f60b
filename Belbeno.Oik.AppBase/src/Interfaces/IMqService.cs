/*
 * Service with asynchronous Start and Stop, paired Subscribe and Unsubscribe methods that register
 * handlers for topology, user action log, event note and placard changes, many Publish methods
 * that announce edits by returning a Task, and Request methods that return topology data
 * asynchronously. Each Unsubscribe method takes the same handler types as its Subscribe
 * counterpart.
 */
using Belbeno.Oik.Tm.Interfaces;

using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;

namespace AppBaseNs.Interfaces;

public interface IMqService
{
    Task Start ();
    Task Stop  ();

    //
    void SubscribeToTopologyChange (Action allChangedHandler, Action<Dictionary<Guid, CimTopologyStatus>> someChangedHandler);
    void UnsubscribeFromTopologyChange (Action allChangedHandler, Action<Dictionary<Guid, CimTopologyStatus>> someChangedHandler);

    //
    void SubscribeToUserActionsLog (Action<TmUserAction> actionAddedHandler);
    void UnsubscribeFromUserActionsLog (Action<TmUserAction> actionAddedHandler);

    //
    void SubscribeToEventNotes (Action<TmEventNotesDto> tmEventNotesHandler, Action<UserActionNotesDto> userActionNotesHandler);
    void UnsubscribeFromEventNotes (Action<TmEventNotesDto> tmEventNotesHandler, Action<UserActionNotesDto> userActionNotesHandler);

    // placard
    void SubscribeToPlacardsChange (Action handler);
    void UnsubscribeFromPlacardsChange (Action handler);

    /// <summary>
    /// Each placard publish takes the placard together with an equipment name string.
    /// </summary>
    Task PublishPlacardAdded (Placard placard, string equipmentName);
    Task PublishPlacardMoved (Placard placard, string equipmentName);
    Task PublishPlacardEdited (Placard placard, string equipmentName,
                               int? newIndex, string newComment);
    Task PublishPlacardRemoved (Placard placard, string equipmentName);
    /// <summary>
    /// Portable ground permit and forbid take an equipment Guid and name instead of a Placard.
    /// </summary>
    Task PublishPortableGroundPermitted (Guid equipmentId, string equipmentName);
    Task PublishPortableGroundForbidden (Guid equipmentId, string equipmentName);

    /// <summary>
    /// Takes a read-only list of Tob and returns a plain Task with no result.
    /// </summary>
    Task RequestUpdateEquipmentTopologyStatus (IReadOnlyList <Tob> tobs);
    Task<List <CimTopologyStatus>> RequestEquipmentTerminalsTopologyStatus (Tob tob);

    /// <summary>
    /// The three trace requests share one shape: an equipment Guid in, a list of CimEquipmentTrace
    /// out.
    /// </summary>
    Task<List <CimEquipmentTrace>> RequestTopologyVoltageSourceTrace  (Guid equipmentId);
    Task<List <CimEquipmentTrace>> RequestTopologyGroundSourceTrace   (Guid equipmentId);
    Task<List <CimEquipmentTrace>> RequestTopologyAdjacentSectionTrace (Guid equipmentId);

    Task<List <CimTopologySource>> RequestTopologyVoltageSources ();
    Task<List <CimTopologySource>> RequestTopologyGroundSources  ();

    // oik-mnemo-binding
    Task PublishBindingAdded (TobBinding binding, string nameToDisplay);
    Task PublishBindingEdited (TobBinding binding, string changesText);
    Task PublishBindingTypeChanged (TobBinding binding, TobBindingType newType);
    Task PublishBindingTmAddrChanged (TobBinding binding, TmAddr newTmAddr);
    Task PublishBindingRemoved (TobBinding binding);
    Task PublishBindingRemovedAll (TobBinding binding);

    // modus convert
    Task PublishBindingRemovedBeforeAddedFromModus (Int32 schemeId, String docName);
    Task PublishBindingAddedFromModus (Int32 schemeId, String docName);

    // oik-mnemo-document
    Task PublishDocumentCreated (DocumentDto document, DocumentOwnership ownership);
    Task PublishDocumentContentUpdated (DocumentDto document);
    Task PublishDocumentOwnershipUpdated (DocumentDto document,
                                          DocumentOwnership newOwnership);
    Task PublishDocumentRenamed (DocumentDto document, string newName);
    Task PublishDocumentDeleted (DocumentDto document);
    Task PublishDocumentTagAdded (DocumentDto document, string tag);
    Task PublishDocumentTagRemoved (DocumentDto document, string tag);

    Task PublishDocumentAllSchemesDeletedBeforeModusConvert ();
    /// <summary>
    /// These take the same parameters as PublishDocumentCreated, PublishDocumentTagAdded and
    /// PublishDocumentContentUpdated respectively.
    /// </summary>
    Task PublishDocumentCreatedFromModusConvert (DocumentDto document, DocumentOwnership ownership);
    Task PublishDocumentTagAddedFromModusConvert (DocumentDto document, string tag);
    Task PublishDocumentContentUpdatedFromModusConvert (DocumentDto document);

    /// <summary>
    /// The four calc script publishes take only the DocumentDto.
    /// </summary>
    Task PublishDocumentCalcScriptUpdated (DocumentDto document);
    Task PublishDocumentCalcScriptEnabled (DocumentDto document);
    Task PublishDocumentCalcScriptDisabled (DocumentDto document);
    Task PublishDocumentCalcScriptDeleted (DocumentDto document);

    // tm-regmatic-event-notes
    Task PublishTmEventNotes (TmEventNotesDto notes);

    // tm-regmatic-userAction-notes
    Task PublishUserActionNotes (UserActionNotesDto notes);

    // oik-operj-record
    Task PublishOperjRecordCommitted (OperjRecordDto record);
    Task PublishOperjRecordSuperseded (OperjRecordDto record);

    // oik-operj-template
    Task PublishOperjTemplateCreated (OperjTemplateDto template);
    Task PublishOperjTemplateUpdated (OperjTemplateDto template);
    Task PublishOperjTemplateDeleted (OperjTemplateDto template);

    // Settings
    Task PublishSettingsGlobalClientEdited ();
    /// <summary>
    /// Like PublishSettingsGlobalClientEdited, these take no arguments, so no edited values are
    /// passed.
    /// </summary>
    Task PublishSettingsUserClientEdited ();
    Task PublishSettingsUserEventMonitoringEdited ();

    // Classifiers:
    // Placard type
    Task PublishPlacardTypeAdded (Int32 id, String name);
    /// <summary>
    /// Edit passes both new and old id and name, so a change of id can be reported.
    /// </summary>
    Task PublishPlacardTypeEdited (Int32 id, String name, Int32 oldId, String oldName);
    Task PublishPlacardTypeRemoved (Int32 id, String name);

    // Scheme customization
    Task PublishSchemeCustomizationAdded (Int32 id, String name);
    /// <summary>
    /// Unlike the placard type edit, only the old name is passed, not an old id.
    /// </summary>
    Task PublishSchemeCustomizationEdited (Int32 id, String name, String oldName);
    Task PublishSchemeCustomizationRemoved (Int32 id, String name);

    // Sound
    Task PublishSoundEdited (Int32 id, String description);

    // Graphic plans
    Task PublishGraphicPlanAdded (Guid id, String name);
    Task PublishGraphicPlanEdited (Guid id, String name, String oldName);
    Task PublishGraphicPlanRemoved (Guid id, String name);

    // Regmatic (event tag)
    Task PublishEventTagAdded (Guid id, String name);
    Task PublishEventTagEdited (Guid id, String name, String oldName);
    Task PublishEventTagRemoved (Guid id, String name);

    // Archive templates
    Task PublishEventsArchiveTemplateAdded (Guid id, String name);
    /// <summary>
    /// This edit passes no old name, unlike the graphic plan and event tag edits.
    /// </summary>
    Task PublishEventsArchiveTemplateEdited (Guid id, String name);
    Task PublishEventsArchiveTemplateRemoved (Guid id, String name);

    // Placemark
    Task PublishMapPlacemarkAdded (Guid id, String name, String layerName);
    /// <summary>
    /// Bulk import and remove-all report only an Int32 count.
    /// </summary>
    Task PublishMapPlacemarksImported (Int32 count);
    /// <summary>
    /// Edit passes current and old name and layer name, plus an isReplaced flag.
    /// </summary>
    Task PublishMapPlacemarkEdited (
        Guid id, String name, String layerName,
        String oldName, String oldLayerName,
        Boolean isReplaced);
    Task PublishMapPlacemarkRemoved (Guid id, String name, String layerName);
    Task PublishMapPlacemarksRemovedAll (Int32 count);

    // PlacemarkBinding
    Task PublishMapPlacemarkBindingAdded (
        Guid placemarkId, String placemarkName, Int32 bindingType,
        String name, String value);
    /// <summary>
    /// Binding edit carries both the new and the old name and value; the binding type is an Int32.
    /// </summary>
    Task PublishMapPlacemarkBindingEdited (
        Guid placemarkId, String placemarkName, Int32 bindingType,
        String name, String value,
        String oldName, String oldValue);
    Task PublishMapPlacemarkBindingRemoved (
        Guid placemarkId, String placemarkName, Int32 bindingType,
        String name, String value);
    /// <summary>
    /// Remove-all identifies the placemark and its layer name instead of a binding type, name or
    /// value.
    /// </summary>
    Task PublishMapPlacemarkBindingsRemovedAll (
        Guid placemarkId, String placemarkName, String layerName);

    /// <summary>
    /// Temporary blocking passes an end time and comment; unblocking takes only the TmTag.
    /// </summary>
    Task PublishTmTagEventsBlockedTemporarily (TmTag tmTag, DateTime endBlockTime, String comment);
    Task PublishTmTagEventsUnblocked          (TmTag tmTag);
    Task PublishTmTagSetBackdateManually      (TmTag tmTag, String valueToDisplay, DateTime time);
}
