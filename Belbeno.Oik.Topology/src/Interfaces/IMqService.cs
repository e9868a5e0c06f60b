using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Topology.Models;

namespace Belbeno.Oik.Topology.Interfaces;

/// <summary>
/// Two groups of events. ModelChanged, PlacardAddedOrRemoved and PortableGroundPermittedOrForbidden
/// carry no data. The request events carry MqttRpcEventArgs. Each request event has a matching
/// Publish*Response method, and the reply goes to the ResponseTopic from those args:
/// EquipmentStatusRequested to PublishEquipmentStatusResponse, EquipmentTerminalsStatusRequested to
/// PublishEquipmentTerminalsStatusResponse, TraceRequested to PublishTraceResponse,
/// VoltageSourcesRequested to PublishVoltageSourcesResponse, GroundSourcesRequested to
/// PublishGroundSourcesResponse. A trace is published as a list of element lists. Topology changes
/// go out either whole, through PublishChangedTopologyAll, or as a list of changed elements.
/// </summary>
public interface IMqService
{
    /// <summary>
    /// Изменилась проектная модель.
    /// </summary>
    event EventHandler ModelChanged;
    /// <summary>
    /// Добавлен или снят placard на элементе.
    /// </summary>
    event EventHandler PlacardAddedOrRemoved;
    /// <summary>
    /// Разрешено или запрещено заземление оборудования переносными средствами.
    /// </summary>
    event EventHandler PortableGroundPermittedOrForbidden;

    /// <summary>
    /// Запрошено состояние топологического оборудования.
    /// </summary>
    event EventHandler<MqttRpcEventArgs> EquipmentStatusRequested;
    /// <summary>
    /// Запрошено состояние выводов топологического оборудования.
    /// </summary>
    event EventHandler<MqttRpcEventArgs> EquipmentTerminalsStatusRequested;
    /// <summary>
    /// Запрошена трассировка.
    /// </summary>
    event EventHandler<MqttRpcEventArgs> TraceRequested;
    /// <summary>
    /// Запрошены источники напряжения.
    /// </summary>
    event EventHandler<MqttRpcEventArgs> VoltageSourcesRequested;
    /// <summary>
    /// Запрошены источники тока земли.
    /// </summary>
    event EventHandler<MqttRpcEventArgs> GroundSourcesRequested;

    /// <summary>
    /// Опубликовать изменения топологии целиком.
    /// </summary>
    /// <returns>Задача на публикацию изменений.</returns>
    Task PublishChangedTopologyAll();

    /// <summary>
    /// Опубликовать изменения топологии для изменённых объектов модели.
    /// </summary>
    /// <param name="changedElements">Список изменённых объектов модели.</param>
    /// <returns>Задача на публикацию изменений.</returns>
    Task PublishChangedTopologyElements(List<CimElement> changedElements);

    /// <summary>
    /// Опубликовать ответ на запрос трассировки.
    /// </summary>
    /// <param name="responseTopic">Топик ответа.</param>
    /// <param name="trace">Трассировка.</param>
    /// <returns>Задача на публикацию ответа.</returns>
    Task PublishTraceResponse(string responseTopic, List<List<CimElement>> trace);
    /// <summary>
    /// Опубликовать ответ на запрос состояния топологического оборудования.
    /// </summary>
    /// <param name="responseTopic">Топик ответа.</param>
    /// <param name="statuses">Состояние топологического оборудования.</param>
    /// <returns>Задача на публикацию ответа.</returns>
    Task PublishEquipmentStatusResponse(string responseTopic, List<CimTopologyStatus> statuses);
    /// <summary>
    /// Опубликовать ответ на запрос состояния выводов топологического оборудования.
    /// </summary>
    /// <param name="responseTopic">Топик ответа.</param>
    /// <param name="statuses">Состояние выводов топологического оборудования.</param>
    /// <returns>Задача на публикацию ответа.</returns>
    Task PublishEquipmentTerminalsStatusResponse(string responseTopic, List<CimTopologyStatus> statuses);
    /// <summary>
    /// Опубликовать ответ на запрос источников напряжения.
    /// </summary>
    /// <param name="responseTopic">Топик ответа.</param>
    /// <param name="sources">Источники напряжения.</param>
    /// <returns>Задача на публикацию ответа.</returns>
    Task PublishVoltageSourcesResponse(string responseTopic, List<MqttTopologySourceDto> sources);
    /// <summary>
    /// Опубликовать ответ на запрос источников напряжения и тока земли.
    /// </summary>
    /// <param name="responseTopic">Топик ответа.</param>
    /// <param name="sources">Источники напряжения и тока земли.</param>
    /// <returns>Задача на публикацию ответа.</returns>
    Task PublishGroundSourcesResponse(string responseTopic, List<MqttTopologySourceDto> sources);
}
