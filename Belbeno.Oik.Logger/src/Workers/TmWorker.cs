/*
 * Connects to the server and subscribes to the topics of every Handler subclass. It turns each
 * matching message into a user action record and publishes it back to the log topic before
 * inserting it into the database. StartAsync must finish its connection and credential lookup
 * before ExecuteAsync runs. ExecuteAsync watches the reconnect count and resubscribes after each
 * new connection, and it stops the host when the server signals a stop.
 */
using System.Reflection;
using Belbeno.Oik.Logger.Handlers;
using Belbeno.Oik.Logger.Services;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;
using Microsoft.Extensions.Hosting;

namespace Belbeno.Oik.Logger.Workers;

public class TmWorker : BackgroundService
{
    private const string ApplicationName = "Logger";

    private readonly Config _config;
    private readonly DbService _dbService;
    private readonly IHostApplicationLifetime _applicationLifetime;
    /// <summary>
    /// This is the connection id returned by ConnectExplicit. Every later server call uses it.
    /// </summary>
    private int _tmCid;
    private nint _stopEventHandle;
    /// <summary>
    /// The field keeps the delegate passed to ConnectExplicit referenced for the worker's whole
    /// lifetime.
    /// </summary>
    private readonly TmNativeCallback _tmCallback;

    /// <summary>
    /// Maps each topic to the handler type. A new instance is created per message, so Result is
    /// never shared between messages.
    /// </summary>
    private readonly Dictionary<MqttKnownTopic, Type> _registeredHandlers = [];

    public TmWorker(IHostApplicationLifetime applicationLifetime, DbService dbService, Config config)
    {
        _applicationLifetime = applicationLifetime;
        _dbService = dbService;
        _config = config;

        _tmCallback = OnTmsCallback;
        RegisterHandlers();
    }

    private void RegisterHandlers()
    {
        var handlerTypes = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Handler)));

        foreach (var handlerType in handlerTypes)
        {
            // Each subclass must be concrete and have a public parameterless constructor, or
            // CreateInstance throws. Add throws if two handlers share an Action, which makes
            // constructing the worker fail.
            if (Activator.CreateInstance(handlerType) is Handler handler)
            {
                _registeredHandlers.Add(handler.Action, handlerType);
            }
        }
    }

    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        var commandLineConfiguration = Tms.ParseTmCommandLineArguments();

        try
        {
            Tms.InitNativeLibrary(true, false);
            (_, _stopEventHandle) = Tms.RegisterOikTaskProcess();

            Tms.SetUserCredentials(commandLineConfiguration.User, commandLineConfiguration.Password);
            _tmCid = Tms.ConnectExplicit(
                commandLineConfiguration.Host,
                commandLineConfiguration.TmServer,
                ApplicationName,
                _tmCallback,
                nint.Zero,
                1,
                [1],
                [1],
                true);
        }
        catch (Exception e)
        {
            Tms.PrintError(e.Message);
            // Rethrowing makes host startup fail instead of running without a connection.
            throw;
        }

        // Server-side credentials override the Config defaults. Subscriptions happen only in
        // ExecuteAsync, which base.StartAsync starts afterwards, so no record is written with the
        // old credentials.
        if (Tms.TryGetSqlUsernamePassword(_tmCid, commandLineConfiguration.TmServer, out var user, out var password))
        {
            Tms.PrintMessage($"На сервере заданы логин ({user}) и пароль базы данных");
            _config.UpdateSqlUsernamePassword(user, password);
        }

        await base.StartAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Starting at the maximum value makes the first check differ from any real count, so the
        // first pass always reports the link state.
        var previousReconnectCount = uint.MaxValue;
        while (!stoppingToken.IsCancellationRequested)
        {
            // Ждём сообщения об остановке со стороны сервера
            // -----------------------------------
            Tms.GetSystemTimeString(_tmCid);
            var reconnectCount = Tms.GetReconnectCount(_tmCid);
            if (reconnectCount != previousReconnectCount)
            {
                previousReconnectCount = reconnectCount;
                if (reconnectCount == 0)
                {
                    Tms.PrintError("Нет связи с сервером!");
                    // This skips the wait once. On the next pass the count is unchanged, so the
                    // loop waits normally.
                    continue;
                }

                Tms.PrintMessage("Установлена связь с сервером");
                // Subscriptions are renewed every time the count changes to a nonzero value,
                // covering the first connection and every reconnect.
                ResubscribeToMqttTopics();
            }
            
            // The blocking wait runs on the thread pool. The token only prevents the task from
            // starting if it is already cancelled, so cancellation is noticed between waits.
            var stopEventReceived = await Task.Run(() => Tms.StopEventSignalDuringWait(_stopEventHandle, 2000), stoppingToken);
            if (stopEventReceived)
            {
                Tms.PrintMessage("Получено сообщение об остановке со стороны сервера");
                _applicationLifetime.StopApplication();
                break;
            }
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // The connection is closed before base.StopAsync cancels and awaits ExecuteAsync.
        Tms.Disconnect(_tmCid);
        
        Tms.PrintMessage("Задача будет закрыта");

        await base.StopAsync(cancellationToken);
    }
    
    private void ResubscribeToMqttTopics()
    {
        // SharedBlock has no registered handler, so its messages reach HandleMqttMessageReceived
        // but produce no record.
        SubscribeToMqttTopic(MqttKnownTopic.SharedBlock);
        
        foreach (var action in _registeredHandlers.Keys)
        {
            SubscribeToMqttTopic(action);
        }
    }

    private void SubscribeToMqttTopic(MqttKnownTopic topic)
    {
        Tms.MqttSubscribe(_tmCid, topic);
    }
    
    private void HandleMqttMessageReceived(MqttMessage message)
    {
        // The subscription id is read directly as the topic. Ids without a registered handler are
        // ignored.
        var action = (MqttKnownTopic)message.SubscriptionId;
        var username = Tms.GetUserName(_tmCid, (int)message.UserId);
        // Falls back to the local clock when the server time is unavailable.
        var time = Tms.GetSystemTime(_tmCid) ?? DateTime.Now;
        if (_registeredHandlers.TryGetValue(action, out var value) && Activator.CreateInstance(value) is Handler handler)
        {
            if (handler.TryHandle(message.Payload, username, time))
            {
                FlushLogItem(handler.Result);
            }
        }
    }
    
    private async void FlushLogItem(Tm.Dto.TmUserActionDto item)
    {
        Tms.PrintDebug("Записываем пользовательское действие: " + item.Action);
        // The record is published before the database insert, so subscribers see it even when the
        // insert fails. Because the method is async void, the callback returns at the first await.
        PublishMqttLogItem(item);

        await _dbService.AddLogItem(item);
    }

    private void OnTmsCallback(int callbackSize, nint callbackBuf, nint callbackParam)
    {
        var span = TmNativeUtil.IntPtrToByteSpan(callbackBuf, callbackSize);
        // Only buffers whose first two bytes match this pattern are parsed as messages. All other
        // callbacks are ignored.
        if (span is [112, 111, ..])
        {
            HandleMqttMessageReceived(Tms.ParseMqttDatagram(span));
        }
    }

    private void PublishMqttLogItem(Tm.Dto.TmUserActionDto item)
    {
        // Serializes the record's message form to JSON and publishes it on the LogItem topic.
        Tms.MqttPublish(_tmCid, MqttKnownTopic.LogItem,
            System.Text.Json.JsonSerializer.Serialize(item.MapToMqttDto()));
    }
}
