/*
 * Lists the MQTT topics carried over the TM server connection, and all alias names of a topic
 * share one numeric value. Values come in blocks by area: single digits for server and service
 * messages, then the twenties to fifties for alerts, point blocking, event notes and settings.
 * Hundreds follow for documents, bindings, placards and grounds, the operative journal, reference
 * books, map placemarks and topology. GetTopicName builds the server topic from the number alone.
 * Changing a value therefore moves every alias to another topic, while adding an alias changes
 * nothing on the wire.
 */
namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Темы MQTT, которые передаются через соединение с сервером ТМ. Числовое значение темы служит
    /// идентификатором подписки (MqttMessage.SubscriptionId), поэтому значения входят в протокол.
    /// Части системы разных поколений называют одну тему по-разному (служба журнала, АРМ,
    /// веб-клиент, служба топологии): такие имена - синонимы одного значения, чтобы издатель и
    /// подписчик встречались на одной теме.
    /// </summary>
    public enum MqttKnownTopic
    {
        // Сервер и служебные
        ServerProblem = 1,
        /// <summary>
        /// Only 1 through 8 are assigned in this block; 9 through 19 are unused.
        /// </summary>
        ServerReconnect = 2,
        AuthenticateSuccess = 3,
        DenyAccess = 4,
        SharedBlock = 5,
        /// <summary>Запись журнала действий пользователей, опубликованная службой журнала.</summary>
        LogItem = 6,
        /// <summary>
        /// Equal to LogItem, so GetTopicName gives "oik/known/6" for either name.
        /// </summary>
        TmTaggedEventInsertedUserActionLog = LogItem,
        /// <summary>
        /// This is a separate value from LogItem (6) and from UserActionNotes (41), so the three
        /// are different topics despite their similar names.
        /// </summary>
        UserActionNotesLog = 7,
        Messages_NewCustom = 8,

        // Тревоги
        TmAlertAdd = 20,
        TmAlertRemove = 21,
        TmAlertChange = 22,

        // Телепараметры
        TmTagEventsBlockedTemporarily = 30,
        /// <summary>
        /// Because aliases share a value, Enum.ToString on 30 may print any of these three names.
        /// Compare topics by value, not by name.
        /// </summary>
        TmTagBlockEvents = TmTagEventsBlockedTemporarily,
        TmTagBlockEventsTemporarily = TmTagEventsBlockedTemporarily,
        TmTagEventsUnblocked = 31,
        TmTagUnblockEvents = TmTagEventsUnblocked,
        /// <summary>
        /// Both set-backdate names resolve to 32.
        /// </summary>
        TmTagSetBackdateManually = 32,
        TmTagSetBackdate = TmTagSetBackdateManually,

        // Заметки событий
        TmEventNotes = 40,
        /// <summary>
        /// The Events_ names are aliases of the plain names at 40 and 41.
        /// </summary>
        Events_TmEventNotes = TmEventNotes,
        UserActionNotes = 41,
        Events_UserActionNotes = UserActionNotes,

        // Настройки
        SettingsGlobalClientEdited = 50,
        /// <summary>
        /// Each settings topic pairs an Edited name with an Edit name, at 50, 51 and 52.
        /// </summary>
        GlobalClientSettingsEdit = SettingsGlobalClientEdited,
        SettingsUserClientEdited = 51,
        UserClientSettingsEdit = SettingsUserClientEdited,
        SettingsUserEventMonitoringEdited = 52,
        UserEventMonitoringEdit = SettingsUserEventMonitoringEdited,

        // Документы
        DocumentCreated = 100,
        /// <summary>
        /// Every document topic from 100 to 114 has an underscored alias. The convert variants are
        /// distinct values from their plain counterparts, for example 101 versus 100.
        /// </summary>
        Document_Create = DocumentCreated,
        DocumentCreatedFromModusConvert = 101,
        Document_CreateFromModusConvert = DocumentCreatedFromModusConvert,
        DocumentDeleted = 102,
        Document_Delete = DocumentDeleted,
        DocumentRenamed = 103,
        Document_Rename = DocumentRenamed,
        DocumentContentUpdated = 104,
        Document_UpdateContent = DocumentContentUpdated,
        DocumentContentUpdatedFromModusConvert = 105,
        Document_UpdateContentFromModusConvert = DocumentContentUpdatedFromModusConvert,
        DocumentOwnershipUpdated = 106,
        Document_UpdateOwnership = DocumentOwnershipUpdated,
        DocumentTagAdded = 107,
        Document_AddTag = DocumentTagAdded,
        DocumentTagAddedFromModusConvert = 108,
        Document_AddTagFromModusConvert = DocumentTagAddedFromModusConvert,
        DocumentTagRemoved = 109,
        Document_RemoveTag = DocumentTagRemoved,
        DocumentCalcScriptUpdated = 110,
        Document_UpdateCalcScript = DocumentCalcScriptUpdated,
        DocumentCalcScriptEnabled = 111,
        Document_EnableCalcScript = DocumentCalcScriptEnabled,
        DocumentCalcScriptDisabled = 112,
        Document_DisableCalcScript = DocumentCalcScriptDisabled,
        DocumentCalcScriptDeleted = 113,
        Document_DeleteCalcScript = DocumentCalcScriptDeleted,
        DocumentAllSchemesDeletedBeforeModusConvert = 114,
        Document_DeleteAllSchemesBeforeModusConvert = DocumentAllSchemesDeletedBeforeModusConvert,

        // Привязки
        BindingAdded = 200,
        /// <summary>
        /// Binding topics 200 through 207 each carry exactly one alias.
        /// </summary>
        BindingInsert = BindingAdded,
        BindingEdited = 201,
        BindingChange = BindingEdited,
        BindingTypeChanged = 202,
        BindingChangeType = BindingTypeChanged,
        BindingTmAddrChanged = 203,
        BindingChangeAddress = BindingTmAddrChanged,
        BindingRemoved = 204,
        BindingDelete = BindingRemoved,
        BindingRemovedAll = 205,
        BindingDeleteAll = BindingRemovedAll,
        BindingAddedFromModus = 206,
        BindingFromModusInsert = BindingAddedFromModus,
        BindingRemovedForModus = 207,
        BindingFromModusDelete = BindingRemovedForModus,

        // Плакаты и переносные заземления
        PlacardAdded = 300,
        PlacardAdd = PlacardAdded,
        /// <summary>
        /// Placard and portable-ground topics 300 through 304 have up to three aliases each,
        /// including the ITopo names.
        /// </summary>
        ITopoPlacardAdded = PlacardAdded,
        PlacardEdited = 301,
        PlacardEdit = PlacardEdited,
        PlacardRemoved = 302,
        PlacardRemove = PlacardRemoved,
        Placard_Remove = PlacardRemoved,
        ITopoPlacardRemoved = PlacardRemoved,
        PortableGroundPermitted = 303,
        PortableGroundPermit = PortableGroundPermitted,
        PortableGround_Permit = PortableGroundPermitted,
        ITopoPortableGroundPermitted = PortableGroundPermitted,
        /// <summary>
        /// Forbidden (304) is a separate topic from Permitted (303) and from the request reply
        /// PermitPortableGround (305).
        /// </summary>
        PortableGroundForbidden = 304,
        PortableGroundForbid = PortableGroundForbidden,
        PortableGround_Forbid = PortableGroundForbidden,
        ITopoPortableGroundForbidden = PortableGroundForbidden,
        /// <summary>Ответ на заявку на установку ПЗ.</summary>
        PermitPortableGround = 305,

        // Оперативный журнал
        OperjRecordCommitted = 400,
        /// <summary>
        /// Journal records use 400 and 401; templates use 402 through 404.
        /// </summary>
        OperJournal_Commit = OperjRecordCommitted,
        OperjRecordSuperseded = 401,
        OperJournal_Supersede = OperjRecordSuperseded,
        OperjTemplateCreated = 402,
        OperTemplate_Add = OperjTemplateCreated,
        OperjTemplateUpdated = 403,
        OperTemplate_Edit = OperjTemplateUpdated,
        OperjTemplateDeleted = 404,
        OperTemplate_Remove = OperjTemplateDeleted,

        // Справочники
        DiskDispatchTypeEdited = 500,
        /// <summary>
        /// Reference-book topics 500 through 505 have no aliases.
        /// </summary>
        SvgSchemeCustomizationEdited = 501,
        InformationSoundTypeAdded = 502,
        GraphicPlanEdited = 503,
        EventTagEdited = 504,
        EventsArchiveTemplateEdited = 505,

        // Метки на карте
        MapPlacemarkAdded = 600,
        /// <summary>
        /// Placemarks occupy 600 through 604 and their bindings 605 through 608. None of them has
        /// an alias.
        /// </summary>
        MapPlacemarksImported = 601,
        MapPlacemarkEdited = 602,
        MapPlacemarkRemoved = 603,
        MapPlacemarksRemovedAll = 604,
        MapPlacemarkBindingAdded = 605,
        MapPlacemarkBindingEdited = 606,
        MapPlacemarkBindingRemoved = 607,
        MapPlacemarkBindingsRemovedAll = 608,

        // Топология
        /// <summary>Вся топология изменилась (без данных).</summary>
        ITopoChangedAll = 700,
        /// <summary>
        /// ITopoChangedAll, TopologyAllRelatedDataChanged and TopologyChangeAll all resolve to 700
        /// and so to one topic.
        /// </summary>
        TopologyAllRelatedDataChanged = ITopoChangedAll,
        TopologyChangeAll = ITopoChangedAll,
        /// <summary>Изменились состояния части оборудования (MqttTopologyChangeSomeDto).</summary>
        ITopoChangedSome = 701,
        /// <summary>
        /// TobListRemoved shares 701 with ITopoChangedSome, so a subscriber to either name receives
        /// messages published under the other.
        /// </summary>
        TobListRemoved = ITopoChangedSome,
        TopologyChangeSome = ITopoChangedSome,
        /// <summary>
        /// 702 has no alias and sits between the change topics and the request block that starts at
        /// 710.
        /// </summary>
        ITopoPlacementRequest = 702,

        // Запросы (RPC) к службе топологии
        ITopoGetEquipmentStatusRequest = 710,
        /// <summary>
        /// Each value from 710 through 714 pairs an ITopo request name with a ClientReq name.
        /// </summary>
        ClientReqTopologyEquipmentStates = ITopoGetEquipmentStatusRequest,
        ITopoGetEquipmentTerminalsStatusRequest = 711,
        ClientReqTopologyEquipmentTerminalsStates = ITopoGetEquipmentTerminalsStatusRequest,
        ITopoTraceRequest = 712,
        ClientReqTopologyEquipmentTraces = ITopoTraceRequest,
        ITopoGetVoltageSources = 713,
        ClientReqTopologyVoltageSources = ITopoGetVoltageSources,
        ITopoGetGroundSources = 714,
        ClientReqTopologyGroundSources = ITopoGetGroundSources,
    }
}
