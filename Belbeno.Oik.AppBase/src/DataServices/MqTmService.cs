/*
 * Links the app to MQTT messaging through the data API in three ways: counted topic subscriptions,
 * outgoing JSON notifications about edits, and request/response calls to the topology server.
 * Start hooks the API's message event and the server-connection event, and Stop unhooks both and
 * drops every broker subscription, so Start must come first. Subscribe and Unsubscribe pairs share
 * the lock-guarded topic counter, and only the first and last holder of a topic reach the broker.
 * Incoming messages are sorted by subscription id, deserialized, and raised through private event
 * collections. Parse failures are logged, except on the partial-topology topic, which falls back
 * to a full-refresh event.
 */
using System;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Newtonsoft.Json;
using Serilog;

namespace AppBaseNs.DataServices;

public class MqTmService : IMqService
{
    private readonly IInfrastructure _infr;
    private readonly IOikDataApi _api;
    private readonly IServerService _serverService;

    /// <summary>
    /// Count of current holders for each topic. A key exists only while its count is at least 1.
    /// Example: two views call SubscribeToPlacardsChange, so each placard topic counts 2. The first
    /// unsubscribe lowers it to 1 and the broker stays subscribed. The second lowers it to 0, which
    /// removes the key and calls MqttUnsubscribe. The dictionary also serves as the lock object for
    /// all subscription bookkeeping.
    /// </summary>
    private readonly Dictionary<MqttKnownTopic, int > _subscribedTopics = new();
    
    private bool _isRequestPending;
    
    private static readonly string ClientId = "MQTT_" + StringUtil.GenerateRandomString(8);

    /// <summary>
    /// Parameterless signal to reload all topology data. It is raised for
    /// TopologyAllRelatedDataChanged and also when a TobListRemoved payload cannot be parsed.
    /// </summary>
    private EventHandlerCollection TopologyChangeAllEvent { get; } = new ();
    /// <summary>
    /// Carries per-equipment statuses keyed by Guid, taken from a TobListRemoved payload that
    /// parsed.
    /// </summary>
    private EventHandlerCollection<Dictionary<Guid, CimTopologyStatus>> TopologyChangeEvent { get; } = new ();

    /// <summary>
    /// One signal shared by the added, edited and removed placard topics. Handlers learn that
    /// something changed, not what.
    /// </summary>
    private EventHandlerCollection PlacardChangeEvent { get; } = new ();

    private EventHandlerCollection<TmUserAction> UserActionAddedEvent { get; } = new ();

    /// <summary>
    /// TmEventNotesEvent and UserActionNotesEvent receive entity DTOs mapped from the MQTT DTOs,
    /// not the wire form.
    /// </summary>
    private EventHandlerCollection<TmEventNotesDto> TmEventNotesEvent { get; } = new ();
    private EventHandlerCollection<UserActionNotesDto> UserActionNotesEvent { get; } = new ();


    /// <summary>
    /// Only captures the data API and server service. No handlers are attached and nothing is
    /// subscribed until Start runs.
    /// </summary>
    public MqTmService(IInfrastructure infr)
    {
        _infr = infr;
        _api = _infr.OikDataApi;
        _serverService = _infr.ServerService;
    }

    /// <summary>
    /// Both registrations are synchronous, so an already completed task is returned. From here on,
    /// incoming messages are dispatched and reconnects trigger resubscription.
    /// </summary>
    public Task Start()
    {
        _api.MqttMessageReceived += OnMessageReceived;
        _serverService.IsConnectedChanged.AddHandler(ResubscribeOnReconnect);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handlers are removed before the broker unsubscriptions are awaited, so messages arriving
    /// during teardown are not dispatched and a reconnect cannot resubscribe. After this the
    /// counter is empty, so later Unsubscribe* calls from consumers find no key and do nothing.
    /// </summary>
    public async Task Stop()
    {
        _api.MqttMessageReceived -= OnMessageReceived;
        _serverService.IsConnectedChanged.RemoveHandler(ResubscribeOnReconnect);
        
        await ClearSubscriptions();
    }

    /// <summary>
    /// Raises the holder count. Only the first holder (no key yet) calls MqttSubscribe. That call
    /// starts while the lock is held and its task is not awaited, so this method returns before the
    /// broker answers.
    /// </summary>
    private void SubscribeTo(MqttKnownTopic knownTopic)
    {
        lock (_subscribedTopics)
        {
            if (_subscribedTopics.ContainsKey(knownTopic))
            {
                _subscribedTopics[knownTopic]++;
                return;
            }
            _subscribedTopics.Add(knownTopic, 1);
            _api.MqttSubscribe(knownTopic);
        }
    }
    
    /// <summary>
    /// A topic with no key is ignored, so extra unsubscribes, or unsubscribes after Stop cleared
    /// the counter, cannot push a count below zero. The broker call runs only when the count
    /// reaches 0.
    /// </summary>
    private void UnsubscribeFrom(MqttKnownTopic knownTopic)
    {
        lock (_subscribedTopics)
        {
            if (!_subscribedTopics.ContainsKey(knownTopic))
            {
                return;
            }
            _subscribedTopics[knownTopic]--;
            if (_subscribedTopics[knownTopic] <= 0)
            {
                _subscribedTopics.Remove(knownTopic);
                _api.MqttUnsubscribe(knownTopic);
            }
        }
    }

    /// <summary>
    /// Handler for IsConnectedChanged, which passes a bool and so needs async void. A disconnect
    /// (false) does nothing and keeps the counts. A connect replays every counted topic to the
    /// broker.
    /// </summary>
    private async void ResubscribeOnReconnect(bool isServerConnected)
    {
        if (isServerConnected)
        {
            await Resubscribe();
        }
    }

    /// <summary>
    /// Copies the keys under the lock, then awaits the broker calls outside it, because C# does not
    /// allow await inside a lock statement. Counts are left unchanged, since this only restores
    /// broker state.
    /// </summary>
    private async Task Resubscribe()
    {
        var topics = new List<MqttKnownTopic>();
        lock (_subscribedTopics)
        {
            topics.AddRange(_subscribedTopics.Keys.ToList());
        }
        foreach (var knownTopic in topics)
        {
            await _api.MqttSubscribe(knownTopic);
        }
    }
    
    /// <summary>
    /// Takes the snapshot and clears the counter in one locked step. A SubscribeTo racing with this
    /// then starts a fresh count of 1 and issues its own broker subscribe, instead of adding to a
    /// count that is about to vanish.
    /// </summary>
    private async Task ClearSubscriptions()
    {
        var topics = new List<MqttKnownTopic>();
        lock (_subscribedTopics)
        {
            topics.AddRange(_subscribedTopics.Keys.ToList());
            _subscribedTopics.Clear();
        }
        foreach (var knownTopic in topics)
        {
            await _api.MqttUnsubscribe(knownTopic);
        }
    }
    
    /// <summary>
    /// Holds both topology topics: the full-change topic feeds allChangedHandler, and
    /// TobListRemoved feeds someChangedHandler, or allChangedHandler when its payload fails to
    /// parse. Each call adds one holder per topic, so it must be paired with
    /// UnsubscribeFromTopologyChange, or the broker subscription outlives the caller.
    /// </summary>
    public void SubscribeToTopologyChange(Action allChangedHandler, Action<Dictionary<Guid, CimTopologyStatus>> someChangedHandler)
    {
        SubscribeTo(MqttKnownTopic.TopologyAllRelatedDataChanged);
        SubscribeTo(MqttKnownTopic.TobListRemoved);
        TopologyChangeAllEvent?.AddHandler(allChangedHandler);
        TopologyChangeEvent?.AddHandler(someChangedHandler);
    }
    
    /// <summary>
    /// Drops one holder per topic and removes both handlers. The handlers must be the same delegate
    /// instances that were added.
    /// </summary>
    public void UnsubscribeFromTopologyChange(Action allChangedHandler, Action<Dictionary<Guid, CimTopologyStatus>> someChangedHandler)
    {
        UnsubscribeFrom(MqttKnownTopic.TopologyAllRelatedDataChanged);
        UnsubscribeFrom(MqttKnownTopic.TobListRemoved);
        TopologyChangeAllEvent?.RemoveHandler(allChangedHandler);
        TopologyChangeEvent?.RemoveHandler(someChangedHandler);
    }

    /// <summary>
    /// Adds one holder to each of the three placard topics. They all raise the same
    /// PlacardChangeEvent, so the handler gets no payload.
    /// </summary>
    public void SubscribeToPlacardsChange(Action handler)
    {
        SubscribeTo(MqttKnownTopic.PlacardAdded);
        SubscribeTo(MqttKnownTopic.PlacardEdited);
        SubscribeTo(MqttKnownTopic.PlacardRemoved);
        PlacardChangeEvent?.AddHandler(handler);
    }
    
    /// <summary>
    /// Mirrors SubscribeToPlacardsChange. All three counts drop together, so an unmatched call can
    /// unsubscribe topics another view still relies on only if counts were already off.
    /// </summary>
    public void UnsubscribeFromPlacardsChange(Action handler)
    {
        UnsubscribeFrom(MqttKnownTopic.PlacardAdded);
        UnsubscribeFrom(MqttKnownTopic.PlacardEdited);
        UnsubscribeFrom(MqttKnownTopic.PlacardRemoved);
        PlacardChangeEvent?.RemoveHandler(handler);
    }
    
    /// <summary>
    /// The handler receives a TmUserAction built from the message payload by
    /// TmUserAction.CreateFromMqttDto.
    /// </summary>
    public void SubscribeToUserActionsLog(Action<TmUserAction> actionAddedHandler)
    {
        SubscribeTo(MqttKnownTopic.TmTaggedEventInsertedUserActionLog);
        UserActionAddedEvent?.AddHandler(actionAddedHandler);
    }
    
    public void UnsubscribeFromUserActionsLog(Action<TmUserAction> actionAddedHandler)
    {
        UnsubscribeFrom(MqttKnownTopic.TmTaggedEventInsertedUserActionLog);
        UserActionAddedEvent?.RemoveHandler(actionAddedHandler);
    }

    /// <summary>
    /// Holds both notes topics at once. Each handler gets the mapped entity DTO of its own topic.
    /// </summary>
    public void SubscribeToEventNotes(Action<TmEventNotesDto> tmEventNotesHandler,
        Action<UserActionNotesDto> userActionNotesHandler)
    {
        SubscribeTo(MqttKnownTopic.TmEventNotes);
        SubscribeTo(MqttKnownTopic.UserActionNotes);
        TmEventNotesEvent?.AddHandler(tmEventNotesHandler);
        UserActionNotesEvent?.AddHandler(userActionNotesHandler);
    }

    public void UnsubscribeFromEventNotes(Action<TmEventNotesDto> tmEventNotesHandler,
        Action<UserActionNotesDto> userActionNotesHandler)
    {
        UnsubscribeFrom(MqttKnownTopic.TmEventNotes);
        UnsubscribeFrom(MqttKnownTopic.UserActionNotes);
        TmEventNotesEvent?.RemoveHandler(tmEventNotesHandler);
        UserActionNotesEvent?.RemoveHandler(userActionNotesHandler);
    }

    /// <summary>
    /// The subscription id is cast straight to MqttKnownTopic, so dispatch relies on that id
    /// carrying the topic's enum value. An id that matches no case is ignored.
    /// </summary>
    private void OnMessageReceived(object sender, MqttMessage message)
    {
        switch ((MqttKnownTopic)message.SubscriptionId)
        {
            // Placard payloads are not read, and only the change signal is raised.
            case MqttKnownTopic.PlacardAdded or MqttKnownTopic.PlacardEdited or MqttKnownTopic.PlacardRemoved:
                PlacardChangeEvent.RaiseOnBackgroundThread();
                break;
            case MqttKnownTopic.TopologyAllRelatedDataChanged:
                TopologyChangeAllEvent.RaiseOnBackgroundThread();
                break;
            case MqttKnownTopic.TobListRemoved:
                OnTopologyChangeMessageReceived(message.Payload);
                break;
            case MqttKnownTopic.TmTaggedEventInsertedUserActionLog:
                OnUserActionAdded(message.Payload);
                break;
            case MqttKnownTopic.TmEventNotes:
                OnTmEventNotes(message.Payload);
                break;
            case MqttKnownTopic.UserActionNotes:
                OnUserActionNotes(message.Payload);
                break;
            case MqttKnownTopic.UserActionNotesLog:
                // На клиенте обработка не требуется
                break;
        }
    }

    /// <summary>
    /// Any exception in the try block leads to a full-refresh signal, so subscribers still reload
    /// rather than miss a change. That includes bad JSON, a decompression failure, or a null DTO
    /// from a "null" payload, which makes dto.Items throw.
    /// </summary>
    private void OnTopologyChangeMessageReceived(byte[] payload)
    {
        try
        {
            var dto = DeserializePayload<MqttTopologyChangeSomeDto>(payload);
            TopologyChangeEvent.RaiseOnBackgroundThread(dto.Items);
        }
        catch
        {
            TopologyChangeAllEvent.RaiseOnBackgroundThread();
        }
    }

    /// <summary>
    /// A parse or mapping failure is logged and the message dropped. Unlike topology, there is no
    /// fallback event.
    /// </summary>
    private void OnUserActionAdded(byte[] payload)
    {
        try
        {
            var dto = DeserializePayload<MqttUserActionLogDto>(payload);
            UserActionAddedEvent.RaiseOnBackgroundThread(TmUserAction.CreateFromMqttDto(dto));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ошибка разбора польз. действий по датаграмме");
        }
    }

    /// <summary>
    /// Same pattern as OnUserActionAdded: deserialize, map to the entity DTO, raise, and log any
    /// failure.
    /// </summary>
    private void OnTmEventNotes(byte[] payload)
    {
        try
        {
            var dto =
                DeserializePayload<MqttTmEventNotesDto>(payload);
            TmEventNotesEvent.RaiseOnBackgroundThread(dto.MapToEntityDto());
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ошибка разбора заметок события по датаграмме");
        }
    }

    /// <summary>
    /// Mirrors OnTmEventNotes for user-action notes.
    /// </summary>
    private void OnUserActionNotes(byte[] payload)
    {
        try
        {
            var dto =
                DeserializePayload<MqttUserActionNotesDto>(payload);
            UserActionNotesEvent.RaiseOnBackgroundThread(dto.MapToEntityDto());
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Ошибка разбора заметок польз. действия по датаграмме");
        }
    }

    /// <summary>
    /// Payload defaults to an empty string for topics that carry no body, such as the settings and
    /// all-schemes-deleted notices. Published payloads go out as plain JSON strings and are not run
    /// through SerializePayload.
    /// </summary>
    private async Task Publish(MqttKnownTopic topic, string payload = "")
    {
        await _api.MqttPublish(topic, payload);
    }
    
    /// <summary>
    /// JSON text passed through CompressWhenEfficient. In this class it is used only for RPC
    /// requests.
    /// </summary>
    private byte[] SerializePayload(object dto) => JsonConvert.SerializeObject(dto).CompressWhenEfficient();

    /// <summary>
    /// GetRawOrDecompressedString lets one reader accept both plain and compressed payloads, so
    /// senders may choose either.
    /// </summary>
    private T DeserializePayload<T>(byte[] payload) => JsonConvert.DeserializeObject<T>(payload.GetRawOrDecompressedString());

    public async Task PublishPlacardAdded(Placard placard, string equipmentName)
    {
        var dto = placard.MapToMqttAddedDto();
        dto.EquipmentName = equipmentName;
        await Publish(MqttKnownTopic.PlacardAdded, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// Publishes on the same PlacardEdited topic as an edit, but NewIndex and NewComment come from
    /// the placard itself rather than from arguments.
    /// </summary>
    public async Task PublishPlacardMoved(Placard placard, string equipmentName)
    {
        var dto = placard.MapToMqttEditedDto();
        dto.EquipmentName = equipmentName;
        dto.NewIndex = placard.Index;
        dto.NewComment = placard.Comment;
        await Publish(MqttKnownTopic.PlacardEdited, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// newIndex may be null, and is sent as given.
    /// </summary>
    public async Task PublishPlacardEdited(Placard placard, string equipmentName, int? newIndex, string newComment)
    {
        var dto = placard.MapToMqttEditedDto();
        dto.EquipmentName = equipmentName;
        dto.NewIndex = newIndex;
        dto.NewComment = newComment;
        await Publish(MqttKnownTopic.PlacardEdited, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishPlacardRemoved(Placard placard, string equipmentName)
    {
        var dto = placard.MapToMqttRemovedDto();
        dto.EquipmentName = equipmentName;
        await Publish(MqttKnownTopic.PlacardRemoved, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// Permitted and forbidden share one DTO. They differ in the IsPermitted flag and the topic.
    /// </summary>
    public async Task PublishPortableGroundPermitted(Guid equipmentId, string equipmentName)
    {
        var dto = new MqttPermittedPortableGroundDto
        {
            EquipmentId = equipmentId,
            EquipmentName = equipmentName,
            IsPermitted = true
        };
        await Publish(MqttKnownTopic.PortableGroundPermitted, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishPortableGroundForbidden(Guid equipmentId, string equipmentName)
    {
        var dto = new MqttPermittedPortableGroundDto
        {
            EquipmentId = equipmentId,
            EquipmentName = equipmentName,
            IsPermitted = false
        };
        await Publish(MqttKnownTopic.PortableGroundForbidden, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// An empty or null nameToDisplay leaves whatever NameToDisplay MapToMqttDto produced. Only a
    /// non-empty value overrides it.
    /// </summary>
    public async Task PublishBindingAdded(TobBinding binding, string nameToDisplay)
    {
        var dto = binding.MapToMqttDto<MqttBindingDto>();
        if (!string.IsNullOrEmpty(nameToDisplay))
        {
            dto.NameToDisplay = nameToDisplay;
        }
        await Publish(MqttKnownTopic.BindingAdded, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// changesText is passed through unchanged in the Changes field.
    /// </summary>
    public async Task PublishBindingEdited(TobBinding binding, string changesText)
    {
        var dto = binding.MapToMqttDto<MqttBindingWithChangesDto>();
        dto.Changes = changesText;
        await Publish(MqttKnownTopic.BindingEdited, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// The enum is sent as its integer value, so receivers must use the same numbering.
    /// </summary>
    public async Task PublishBindingTypeChanged(TobBinding binding, TobBindingType newType)
    {
        var dto = binding.MapToMqttDto<MqttBindingWithNewTypeDto>();
        dto.NewBindingType = (int) newType;
        await Publish(MqttKnownTopic.BindingTypeChanged, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// The new address travels as its ToString text.
    /// </summary>
    public async Task PublishBindingTmAddrChanged(TobBinding binding, TmAddr newTmAddr)
    {
        var dto = binding.MapToMqttDto<MqttBindingWithNewTmAddrDto>();
        dto.NewTmAddrString = newTmAddr.ToString();
        await Publish(MqttKnownTopic.BindingTmAddrChanged, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishBindingRemoved(TobBinding binding)
    {
        var dto = binding.MapToMqttDto<MqttBindingDto>();
        await Publish(MqttKnownTopic.BindingRemoved, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// Same DTO as PublishBindingRemoved but a separate topic, so receivers tell single and bulk
    /// removal apart by topic only.
    /// </summary>
    public async Task PublishBindingRemovedAll(TobBinding binding)
    {
        var dto = binding.MapToMqttDto<MqttBindingDto>();
        await Publish(MqttKnownTopic.BindingRemovedAll, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// Removal and addition for Modus use the same scheme id and document name DTO and differ only
    /// by topic.
    /// </summary>
    public async Task PublishBindingRemovedBeforeAddedFromModus(int schemeId, string docName)
    {
        var dto = new MqttBindingFromModusDto
        {
            SchemeId = schemeId,
            DocName = docName
        };
        await Publish(MqttKnownTopic.BindingRemovedForModus, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishBindingAddedFromModus(int schemeId, string docName)
    {
        var dto = new MqttBindingFromModusDto
        {
            SchemeId = schemeId,
            DocName = docName
        };
        await Publish(MqttKnownTopic.BindingAddedFromModus, JsonConvert.SerializeObject(dto));
    }


    /// <summary>
    /// Ownership is sent as its integer value.
    /// </summary>
    public async Task PublishDocumentCreated(DocumentDto document, DocumentOwnership ownership)
    {
        var dto = document.MapToMqttDto();
        dto.Ownership = (int)ownership;
        await Publish(MqttKnownTopic.DocumentCreated, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishDocumentContentUpdated(DocumentDto document)
    {
        var dto = document.MapToMqttDto();
        await Publish(MqttKnownTopic.DocumentContentUpdated, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishDocumentOwnershipUpdated(DocumentDto document, DocumentOwnership newOwnership)
    {
        var dto = document.MapToMqttDto();
        dto.Ownership = (int)newOwnership;
        await Publish(MqttKnownTopic.DocumentOwnershipUpdated, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// Uses the DTO variant with a NewName field. The old name comes from the document mapping.
    /// </summary>
    public async Task PublishDocumentRenamed(DocumentDto document, string newName)
    {
        var dto = document.MapToMqttWithNewNameDto();
        dto.NewName = newName;
        await Publish(MqttKnownTopic.DocumentRenamed, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishDocumentDeleted(DocumentDto document)
    {
        var dto = document.MapToMqttDto();
        await Publish(MqttKnownTopic.DocumentDeleted, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// Tag added and removed share the tag DTO, and the topic tells them apart.
    /// </summary>
    public async Task PublishDocumentTagAdded(DocumentDto document, string tag)
    {
        var dto = document.MapToMqttWithTagDto();
        dto.Tag = tag;
        await Publish(MqttKnownTopic.DocumentTagAdded, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishDocumentTagRemoved(DocumentDto document, string tag)
    {
        var dto = document.MapToMqttWithTagDto();
        dto.Tag = tag;
        await Publish(MqttKnownTopic.DocumentTagRemoved, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// No body, so Publish sends its default empty payload.
    /// </summary>
    public async Task PublishDocumentAllSchemesDeletedBeforeModusConvert()
    {
        await Publish(MqttKnownTopic.DocumentAllSchemesDeletedBeforeModusConvert);
    }

    /// <summary>
    /// Same payload shape as PublishDocumentCreated, on a topic reserved for documents produced by
    /// Modus conversion.
    /// </summary>
    public async Task PublishDocumentCreatedFromModusConvert(DocumentDto document, DocumentOwnership ownership)
    {
        var dto = document.MapToMqttDto();
        dto.Ownership = (int)ownership;
        await Publish(MqttKnownTopic.DocumentCreatedFromModusConvert, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishDocumentTagAddedFromModusConvert(DocumentDto document, string tag)
    {
        var dto = document.MapToMqttWithTagDto();
        dto.Tag = tag;
        await Publish(MqttKnownTopic.DocumentTagAddedFromModusConvert, JsonConvert.SerializeObject(dto));
    }
    
    public async Task PublishDocumentContentUpdatedFromModusConvert(DocumentDto document) 
    {
        var dto = document.MapToMqttDto();
        await Publish(MqttKnownTopic.DocumentContentUpdatedFromModusConvert, JsonConvert.SerializeObject(dto));
    }
    
    /// <summary>
    /// The four calc-script notices send the same document DTO and differ only by topic.
    /// </summary>
    public async Task PublishDocumentCalcScriptUpdated(DocumentDto document) 
    {
        var dto = document.MapToMqttDto();
        await Publish(MqttKnownTopic.DocumentCalcScriptUpdated, JsonConvert.SerializeObject(dto));
    }
    
    public async Task PublishDocumentCalcScriptEnabled(DocumentDto document)
    {
        var dto = document.MapToMqttDto();
        await Publish(MqttKnownTopic.DocumentCalcScriptEnabled, JsonConvert.SerializeObject(dto));
    }
    
    public async Task PublishDocumentCalcScriptDisabled(DocumentDto document)
    {
        var dto = document.MapToMqttDto();
        await Publish(MqttKnownTopic.DocumentCalcScriptDisabled, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishDocumentCalcScriptDeleted(DocumentDto document)
    {
        var dto = document.MapToMqttDto();
        await Publish(MqttKnownTopic.DocumentCalcScriptDeleted, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// TmEventNotes and UserActionNotes are also subscribable topics, handled by OnTmEventNotes and
    /// OnUserActionNotes.
    /// </summary>
    public async Task PublishTmEventNotes(TmEventNotesDto notes)
    {
        var dto = notes.MapToMqttDto();
        await Publish(MqttKnownTopic.TmEventNotes, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishUserActionNotes(UserActionNotesDto notes)
    {
        var dto = notes.MapToMqttDto();
        await Publish(MqttKnownTopic.UserActionNotes, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// Operj records and templates are mapped by their own MapToMqttDto and sent as JSON, one topic
    /// per change kind.
    /// </summary>
    public async Task PublishOperjRecordCommitted(OperjRecordDto record)
    {
        await Publish(MqttKnownTopic.OperjRecordCommitted, JsonConvert.SerializeObject(record.MapToMqttDto()));
    }

    public async Task PublishOperjRecordSuperseded(OperjRecordDto record)
    {
        await Publish(MqttKnownTopic.OperjRecordSuperseded, JsonConvert.SerializeObject(record.MapToMqttDto()));
    }

    public async Task PublishOperjTemplateCreated(OperjTemplateDto template)
    {
        await Publish(MqttKnownTopic.OperjTemplateCreated, JsonConvert.SerializeObject(template.MapToMqttDto()));
    }

    public async Task PublishOperjTemplateUpdated(OperjTemplateDto template)
    {
        await Publish(MqttKnownTopic.OperjTemplateUpdated, JsonConvert.SerializeObject(template.MapToMqttDto()));
    }

    public async Task PublishOperjTemplateDeleted(OperjTemplateDto template)
    {
        await Publish(MqttKnownTopic.OperjTemplateDeleted, JsonConvert.SerializeObject(template.MapToMqttDto()));
    }

    /// <summary>
    /// The three settings notices carry no body, so receivers learn only which settings group
    /// changed.
    /// </summary>
    public async Task PublishSettingsGlobalClientEdited()
    {
        await Publish(MqttKnownTopic.SettingsGlobalClientEdited);
    }
    
    public async Task PublishSettingsUserClientEdited()
    {
        await Publish(MqttKnownTopic.SettingsUserClientEdited);
    }
    
    public async Task PublishSettingsUserEventMonitoringEdited()
    {
        await Publish(MqttKnownTopic.SettingsUserEventMonitoringEdited);
    }
    
    /// <summary>
    /// The type constraint limits this to reference-data DTOs. Otherwise it is the same JSON
    /// publish as the other methods.
    /// </summary>
    private async Task PublishReferenceEdit<T>(MqttKnownTopic topic, T dto) where T : MqttReferenceDataDto
    {
        await Publish(topic, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// Placard types publish on DiskDispatchTypeEdited. Add, modify and remove share this one topic
    /// and are told apart by Action.
    /// </summary>
    public async Task PublishPlacardTypeAdded(int id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.DiskDispatchTypeEdited;
        MqttReferenceDataWithIntIdDto dto = new() 
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Add,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    /// <summary>
    /// The modify notice carries OldId as well as OldName, so the id itself may change in an edit.
    /// </summary>
    public async Task PublishPlacardTypeEdited(int id, string name, int oldId, string oldName)
    {
        MqttKnownTopic topic = MqttKnownTopic.DiskDispatchTypeEdited;
        MqttReferenceDataWithIntIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Modify,
            Id = id,
            OldId = oldId,
            Name = name,
            OldName = oldName
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    public async Task PublishPlacardTypeRemoved(int id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.DiskDispatchTypeEdited;
        MqttReferenceDataWithIntIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Remove,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    /// <summary>
    /// Scheme customizations share SvgSchemeCustomizationEdited for all three actions.
    /// </summary>
    public async Task PublishSchemeCustomizationAdded(int id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.SvgSchemeCustomizationEdited;
        MqttReferenceDataWithIntIdDto dto = new() 
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Add,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    /// <summary>
    /// Unlike placard types, the edit carries OldName but no OldId, so the id is taken as
    /// unchanged.
    /// </summary>
    public async Task PublishSchemeCustomizationEdited(int id, string name, string oldName)
    {
        MqttKnownTopic topic = MqttKnownTopic.SvgSchemeCustomizationEdited;
        MqttReferenceDataWithIntIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Modify,
            Id = id,
            Name = name,
            OldName = oldName
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    public async Task PublishSchemeCustomizationRemoved(int id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.SvgSchemeCustomizationEdited;
        MqttReferenceDataWithIntIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Remove,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }

    /// <summary>
    /// Sends a Modify action on the InformationSoundTypeAdded topic, with the description placed in
    /// Name.
    /// </summary>
    public async Task PublishSoundEdited(int id, string description)
    {
        MqttKnownTopic topic = MqttKnownTopic.InformationSoundTypeAdded;
        MqttReferenceDataWithIntIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Modify,
            Id = id,
            Name = description
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    /// <summary>
    /// Graphic plans, event tags and archive templates use the Guid-keyed reference DTO, one topic
    /// per kind, with Action choosing add, modify or remove.
    /// </summary>
    public async Task PublishGraphicPlanAdded(Guid id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.GraphicPlanEdited;
        MqttReferenceDataWithGuidIdDto dto = new() 
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Add,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    public async Task PublishGraphicPlanEdited(Guid id, string name, string oldName)
    {
        MqttKnownTopic topic = MqttKnownTopic.GraphicPlanEdited;
        MqttReferenceDataWithGuidIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Modify,
            Id = id,
            Name = name,
            OldName = oldName
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    public async Task PublishGraphicPlanRemoved(Guid id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.GraphicPlanEdited;
        MqttReferenceDataWithGuidIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Remove,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    public async Task PublishEventTagAdded(Guid id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.EventTagEdited;
        MqttReferenceDataWithGuidIdDto dto = new() 
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Add,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    public async Task PublishEventTagEdited(Guid id, string name, string oldName)
    {
        MqttKnownTopic topic = MqttKnownTopic.EventTagEdited;
        MqttReferenceDataWithGuidIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Modify,
            Id = id,
            Name = name,
            OldName = oldName
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    public async Task PublishEventTagRemoved(Guid id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.EventTagEdited;
        MqttReferenceDataWithGuidIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Remove,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    public async Task PublishEventsArchiveTemplateAdded(Guid id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.EventsArchiveTemplateEdited;
        MqttReferenceDataWithGuidIdDto dto = new() 
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Add,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    /// <summary>
    /// This edit notice carries only the current name and no OldName.
    /// </summary>
    public async Task PublishEventsArchiveTemplateEdited(Guid id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.EventsArchiveTemplateEdited;
        MqttReferenceDataWithGuidIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Modify,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }
    
    public async Task PublishEventsArchiveTemplateRemoved(Guid id, string name)
    {
        MqttKnownTopic topic = MqttKnownTopic.EventsArchiveTemplateEdited;
        MqttReferenceDataWithGuidIdDto dto = new()
        {
            Action = Belbeno.Oik.Tm.Dto.MqttDtoEditAction.Remove,
            Id = id,
            Name = name
        };
        await PublishReferenceEdit(topic, dto);
    }

    public async Task PublishMapPlacemarkAdded(Guid id, string name, string layerName)
    {
        var dto = new MqttMapPlacemarkDto
        {
            Id = id,
            Name = name,
            LayerName = layerName
        };
        await Publish(MqttKnownTopic.MapPlacemarkAdded, JsonConvert.SerializeObject(dto));
    }
    
    /// <summary>
    /// Bulk import sends only the count, not the imported placemarks.
    /// </summary>
    public async Task PublishMapPlacemarksImported(int count)
    {
        var dto = new MqttMapPlacemarksImportedDto
        {
            Count = count
        };
        await Publish(MqttKnownTopic.MapPlacemarksImported, JsonConvert.SerializeObject(dto));
    }
    
    /// <summary>
    /// Carries both old and new name and layer, plus the isReplaced flag as given.
    /// </summary>
    public async Task PublishMapPlacemarkEdited(Guid id, string name, string layerName, string oldName, string oldLayerName, bool isReplaced)
    {
        var dto = new MqttMapPlacemarkEditedDto
        {
            Id = id,
            Name = name,
            LayerName = layerName,
            OldName = oldName,
            OldLayerName = oldLayerName,
            IsReplaced = isReplaced
        };
        await Publish(MqttKnownTopic.MapPlacemarkEdited, JsonConvert.SerializeObject(dto));
    }
    
    public async Task PublishMapPlacemarkRemoved(Guid id, string name, string layerName)
    {
        var dto = new MqttMapPlacemarkDto
        {
            Id = id,
            Name = name,
            LayerName = layerName
        };
        await Publish(MqttKnownTopic.MapPlacemarkRemoved, JsonConvert.SerializeObject(dto));
    }
    
    public async Task PublishMapPlacemarksRemovedAll(int count)
    {
        var dto = new MqttMapPlacemarksRemovedAllDto
        {
            Count = count
        };
        await Publish(MqttKnownTopic.MapPlacemarksRemovedAll, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishMapPlacemarkBindingAdded(Guid placemarkId, string placemarkName, int bindingType, string name, string value)
    {
        var dto = new MqttMapPlacemarkBindingDto
        {
            PlacemarkId = placemarkId,
            PlacemarkName = placemarkName,
            BindingType = bindingType,
            Name = name,
            Value = value
        };
        await Publish(MqttKnownTopic.MapPlacemarkBindingAdded, JsonConvert.SerializeObject(dto));
    }
    
    /// <summary>
    /// Carries old and new binding name and value. PlacemarkName and BindingType have no old
    /// counterpart.
    /// </summary>
    public async Task PublishMapPlacemarkBindingEdited(Guid placemarkId, string placemarkName, int bindingType, 
        string name, string value, string oldName, string oldValue)
    {
        var dto = new MqttMapPlacemarkBindingEditedDto
        {
            PlacemarkId = placemarkId,
            PlacemarkName = placemarkName,
            BindingType = bindingType,
            Name = name,
            Value = value,
            OldName = oldName,
            OldValue = oldValue
        };
        await Publish(MqttKnownTopic.MapPlacemarkBindingEdited, JsonConvert.SerializeObject(dto));
    }
    
    public async Task PublishMapPlacemarkBindingRemoved(Guid placemarkId, string placemarkName, int bindingType, 
        string name, string value)
    {
        var dto = new MqttMapPlacemarkBindingDto
        {
            PlacemarkId = placemarkId,
            PlacemarkName = placemarkName,
            BindingType = bindingType,
            Name = name,
            Value = value
        };
        await Publish(MqttKnownTopic.MapPlacemarkBindingRemoved, JsonConvert.SerializeObject(dto));
    }
    
    /// <summary>
    /// Reuses the placemark DTO, with the placemark's id, name and layer filling Id, Name and
    /// LayerName.
    /// </summary>
    public async Task PublishMapPlacemarkBindingsRemovedAll(Guid placemarkId, string placemarkName, string layerName)
    {
        var dto = new MqttMapPlacemarkDto
        {
            Id = placemarkId,
            Name = placemarkName,
            LayerName = layerName
        };
        await Publish(MqttKnownTopic.MapPlacemarkBindingsRemovedAll, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// The tag is identified by its full address from TmAddr.ToFullTma and by its name.
    /// </summary>
    public async Task PublishTmTagEventsBlockedTemporarily(TmTag tmTag, DateTime endBlockTime, string comment)
    {
        var dto = new MqttTmTagBlockEvents
        {
            TagFullTma = tmTag.TmAddr.ToFullTma(),
            TagName = tmTag.Name,
            EndBlockTime = endBlockTime,
            Comment = comment
        };
        await Publish(MqttKnownTopic.TmTagEventsBlockedTemporarily, JsonConvert.SerializeObject(dto));
    }

    public async Task PublishTmTagSetBackdateManually(TmTag tmTag, string valueToDisplay, DateTime time)
    {
        var dto = new MqttTmTagSetBackdate
        {
            TagFullTma = tmTag.TmAddr.ToFullTma(),
            TagName = tmTag.Name,
            ValueToDisplay = valueToDisplay,
            Time = time
        };
        await Publish(MqttKnownTopic.TmTagSetBackdateManually, JsonConvert.SerializeObject(dto));
    }
    
    /// <summary>
    /// Same DTO as the temporary block, but EndBlockTime and Comment are left unset. The topic
    /// marks it as an unblock.
    /// </summary>
    public async Task PublishTmTagEventsUnblocked(TmTag tmTag)
    {
        var dto = new MqttTmTagBlockEvents
        {
            TagFullTma = tmTag.TmAddr.ToFullTma(),
            TagName = tmTag.Name,
        };
        await Publish(MqttKnownTopic.TmTagEventsUnblocked, JsonConvert.SerializeObject(dto));
    }

    /// <summary>
    /// Serializes and compresses the request and passes a fixed 5 as the last argument of
    /// MqttInvokeRpc. It then decompresses if needed and deserializes the reply. A null requestDto
    /// serializes as JSON "null", which the source requests below rely on.
    /// </summary>
    private async Task<T> InvokeRpc<T>(MqttKnownTopic topic, MqttRpcRequestDto requestDto) where T: MqttRpcResponseDto
    {
        var response = await _api.MqttInvokeRpc(topic, SerializePayload(requestDto), 5);
        return DeserializePayload<T>(response);
    }

    /// <summary>
    /// A null or empty list returns without a request. Statuses are applied by position, so the
    /// server must answer in request order. Example: tobs [A, B] send ids [gA, gB], and a reply
    /// [s0, s1] gives A s0 and B s1.
    /// </summary>
    public async Task RequestUpdateEquipmentTopologyStatus(IReadOnlyList<Tob> tobs)
    {
        if (tobs.IsNullOrEmpty())
        {
            return;
        }

        var requestDto = new MqttTopologyEquipmentStatusRequestDto
        {
            EquipmentIds = tobs.Select(tob => tob.CimGuid).ToList()
        };
        try
        {
            var responseDto =
                await InvokeRpc<MqttTopologyEquipmentStatusResponseDto>(MqttKnownTopic.ClientReqTopologyEquipmentStates,
                    requestDto);
            // Index-based ForEach: statuses[idx] goes to tobs[idx]. A reply shorter than the list
            // leaves the later tobs unchanged.
            responseDto.Statuses.ForEach((CimTopologyStatus status, int idx) =>
            {
                tobs[idx].UpdateTopologyStatus(status);
            });
        }
        catch (TaskCanceledException)
        {
            // A cancelled or timed-out call becomes a plain Exception with a server-not-responding
            // message, and the original is not attached. Other failures propagate as they are.
            throw new Exception("Нет ответа от сервера топологии");
        }
    }

    /// <summary>
    /// A null tob gives an empty list without contacting the server. Otherwise one id goes out, and
    /// the terminal statuses come back in the server's order.
    /// </summary>
    public async Task<List<CimTopologyStatus>> RequestEquipmentTerminalsTopologyStatus(Tob tob)
    {
        if (tob == null)
        {
            return new List<CimTopologyStatus>();
        }
        
        var requestDto = new MqttTopologyEquipmentTerminalsStatusRequestDto
        {
            EquipmentId = tob.CimGuid
        };
        try
        {
            var responseDto =
                await InvokeRpc<MqttTopologyEquipmentTerminalsStatusResponseDto>(MqttKnownTopic.ClientReqTopologyEquipmentTerminalsStates,
                    requestDto);
            return responseDto.Statuses;
        }
        catch (TaskCanceledException)
        {
            throw new Exception("Нет ответа от сервера топологии");
        }
    }

    /// <summary>
    /// The voltage, ground and adjacent-section traces share one topic and response type and differ
    /// only in the Type sent. Each returned trace is turned into a CimEquipmentTrace whose
    /// equipment entries carry only the Id.
    /// </summary>
    public async Task<List<CimEquipmentTrace>> RequestTopologyVoltageSourceTrace(Guid equipmentId)
    {
        var requestDto = new MqttTopologyTraceRequestDto
        {
            EquipmentId = equipmentId,
            Type = TmTopologyTraceType.VoltageSource
        };
        try
        {
            var responseDto =
                await InvokeRpc<MqttTopologyTraceResponseDto>(MqttKnownTopic.ClientReqTopologyEquipmentTraces,
                    requestDto);
            return responseDto.Traces.Select((MqttTopologyTraceDto trace) => new CimEquipmentTrace
            {
                Equipment = trace.EquipmentIds.Select(id => new CimEquipmentInfo { Id = id }).ToList()
            }).ToList();
        }
        catch (TaskCanceledException)
        {
            // Cancellation gets the same message as the other RPCs, and the bare catch below
            // rethrows every other exception unchanged.
            throw new Exception("Нет ответа от сервера топологии");
        }
        catch
        {
            throw;
        }
    }
    
    /// <summary>
    /// Same request as RequestTopologyVoltageSourceTrace except Type is GroundSource.
    /// </summary>
    public async Task<List<CimEquipmentTrace>> RequestTopologyGroundSourceTrace(Guid equipmentId)
    {
        var requestDto = new MqttTopologyTraceRequestDto
        {
            EquipmentId = equipmentId,
            Type = TmTopologyTraceType.GroundSource
        };
        try
        {
            var responseDto =
                await InvokeRpc<MqttTopologyTraceResponseDto>(MqttKnownTopic.ClientReqTopologyEquipmentTraces,
                    requestDto);
            return responseDto.Traces.Select((MqttTopologyTraceDto trace) => new CimEquipmentTrace
            {
                Equipment = trace.EquipmentIds.Select(id => new CimEquipmentInfo { Id = id }).ToList()
            }).ToList();
        }
        catch (TaskCanceledException)
        {
            throw new Exception("Нет ответа от сервера топологии");
        }
        catch
        {
            throw;
        }
    }
    
    /// <summary>
    /// Same request as the other trace methods except Type is AdjacentSection.
    /// </summary>
    public async Task<List<CimEquipmentTrace>> RequestTopologyAdjacentSectionTrace(Guid equipmentId)
    {
        var requestDto = new MqttTopologyTraceRequestDto
        {
            EquipmentId = equipmentId,
            Type = TmTopologyTraceType.AdjacentSection
        };
        try
        {
            var responseDto =
                await InvokeRpc<MqttTopologyTraceResponseDto>(MqttKnownTopic.ClientReqTopologyEquipmentTraces,
                    requestDto);
            return responseDto.Traces.Select((MqttTopologyTraceDto trace) => new CimEquipmentTrace
            {
                Equipment = trace.EquipmentIds.Select(id => new CimEquipmentInfo { Id = id }).ToList()
            }).ToList();
        }
        catch (TaskCanceledException)
        {
            throw new Exception("Нет ответа от сервера топологии");
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Sends no request body (null), and maps each returned source DTO to an entity through
    /// MapToEntity.
    /// </summary>
    public async Task<List<CimTopologySource>> RequestTopologyVoltageSources()
    {
        try
        {
            var responseDto =
                await InvokeRpc<MqttTopologyVoltageSourcesResponseDto>(MqttKnownTopic.ClientReqTopologyVoltageSources, null);
            return responseDto.Sources.Select(dto => dto.MapToEntity()).ToList();
        }
        catch (TaskCanceledException)
        {
            throw new Exception("Нет ответа от сервера топологии");
        }
    }

    /// <summary>
    /// Mirrors RequestTopologyVoltageSources on the ground-sources topic, with its own response
    /// type.
    /// </summary>
    public async Task<List<CimTopologySource>> RequestTopologyGroundSources()
    {
        try
        {
            var responseDto =
                await InvokeRpc<MqttTopologyGroundSourcesResponseDto>(MqttKnownTopic.ClientReqTopologyGroundSources, null);
            return responseDto.Sources.Select(dto => dto.MapToEntity()).ToList();
        }
        catch (TaskCanceledException)
        {
            throw new Exception("Нет ответа от сервера топологии");
        }
    }
}
