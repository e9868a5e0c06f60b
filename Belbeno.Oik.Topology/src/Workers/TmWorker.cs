/*
 * Connects this task to the telemetry server, loads its configuration, then keeps the connection
 * watched for the lifetime of the host. StartAsync connects and loads settings before the polling
 * loop in ExecuteAsync starts. The loop raises first-connect or reconnect events and stops the
 * application on a server stop signal. PrepareStatuses fills the signal list, reads its data and
 * subscribes to updates. OnTmsCallback then uses the 1-based index in each status datagram to find
 * the list entry, updates it and raises TmStatusChanged. The worker also forwards status writes
 * and MQTT publish and subscribe calls to the API object.
 */
using System.Buffers.Binary;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;
using Belbeno.Oik.Topology.Services;

namespace Belbeno.Oik.Topology.Workers;
public class TmWorker : BackgroundService
{
    /// <summary>
    /// Used both as the connection's application name and as the key for downloading this task's
    /// configuration from the server.
    /// </summary>
    private const string ApplicationName = "Topology";

    private readonly IHostApplicationLifetime _applicationLifetime;
    /// <summary>
    /// Kept in a field for the worker's whole lifetime rather than created at the call, so the same
    /// delegate instance stays referenced while the connection can invoke it.
    /// </summary>
    private readonly TmNativeCallback _tmCallback;
    /// <summary>
    /// Connection id returned by ConnectExplicit; every later Tms call and the API object (after
    /// SetCid) use it.
    /// </summary>
    private int _tmCid;
    /// <summary>
    /// Handle from process registration, polled in ExecuteAsync to detect a server-side stop
    /// request.
    /// </summary>
    private IntPtr _stopEventHandle;
    private readonly Config _config;
    private readonly ITmsApi _tmsApi;
    /// <summary>
    /// Order matters: the callback maps a datagram's index to position index - 1 here, and the
    /// relay subscription is built from this list in the same order.
    /// </summary>
    private readonly List<TmStatus> _statuses = [];

    /// <summary>
    /// Each event starts with an empty delegate, so raising it with no subscribers does not throw.
    /// </summary>
    public event EventHandler<MqttMessage> MqttMessageReceived = delegate { };
    public event EventHandler TmStatusChanged = delegate { };
    public event EventHandler FirstConnectedToServer = delegate { };
    public event EventHandler ReconnectedToServer = delegate { };

    public TmWorker(IHostApplicationLifetime applicationLifetime, Config config)
    {
        _applicationLifetime = applicationLifetime;
        _config = config;

        // The API object has no connection id yet; it gets one only on the first successful
        // connection in ExecuteAsync.
        _tmsApi = new TmsApi();
        _tmCallback = OnTmsCallback;
    }

    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        // Connection settings and config location come from the process command line.
        TmCommandLineConfiguration tmCmdConfig = Tms.ParseTmCommandLineArguments();

        try
        {
            Tms.InitNativeLibrary();
            var (procGlobId, stopEvent) = Tms.RegisterOikTaskProcess();
            _stopEventHandle = stopEvent;

            Tms.SetUserCredentials(tmCmdConfig.User, tmCmdConfig.Password);
            _tmCid = Tms.ConnectExplicit(tmCmdConfig.Host, tmCmdConfig.TmServer, ApplicationName, _tmCallback, IntPtr.Zero);
        }
        catch (Exception e)
        {
            Tms.PrintError(e.Message);
            throw;
        }

        // Config source priority: an explicit path, then a server download by index (tried only
        // for a nonzero index and used only if it succeeds), then the debug file if present; with
        // none of these the config is left as it was.
        if (!string.IsNullOrEmpty(tmCmdConfig.ConfigPath))
        {
            _config.Load(tmCmdConfig.ConfigPath);
        }
        else if (tmCmdConfig.ConfigIndex != 0 &&
                 Tms.TryDownloadTaskConfiguration(_tmCid, ApplicationName, tmCmdConfig.ConfigIndex, out string tmsConfigPath))
        {
            _config.Load(tmsConfigPath);
        }
        else if (File.Exists(Config.DebugConfigPath))
        {
            _config.Load(Config.DebugConfigPath);
        }

        // Runs after loading, so SQL credentials stored on the server override whatever the loaded
        // file contained.
        if (Tms.TryGetSqlUsernamePassword(_tmCid, tmCmdConfig.TmServer, out string sqlUsername, out string sqlPassword))
        {
            Tms.PrintMessage($"На сервере заданы логин ({sqlUsername}) и пароль базы данных");
            _config.UpdateSqlUsernamePassword(sqlUsername, sqlPassword);
        }

        // Called last because it launches ExecuteAsync, which needs the connection and config
        // already in place.
        await base.StartAsync(cancellationToken);
    }

    /// <summary>
    /// Основной метод
    /// </summary>
    /// <param name="stoppingToken"></param>
    /// <returns></returns>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Starts at a value the counter is not expected to hold, so the first pass always reports
        // the connection state.
        uint previousReconnectCount = uint.MaxValue;
        bool isFirst = true;
        while (!stoppingToken.IsCancellationRequested)
        {
            // время с сервера может поступать без задержки динамически
            // нужен для отслеживания прошедшего времени уставок
            Tms.GetSystemTimeString(_tmCid);

            // A count of 0 means no link; any change means the link state changed. Example: 0 → 1
            // raises FirstConnectedToServer, and a later 1 → 2 raises ReconnectedToServer.
            uint reconnectCount = Tms.GetReconnectCount(_tmCid);
            if (reconnectCount != previousReconnectCount)
            {
                previousReconnectCount = reconnectCount;
                if (reconnectCount == 0)
                {
                    Tms.PrintError(@"Нет связи с сервером!");
                    // Skips the stop wait only once: on the next pass the count equals the stored
                    // 0, so the loop falls through to the wait.
                    continue;
                }
                else
                {
                    Tms.PrintMessage(@"Установлена связь с сервером");
                    if (isFirst)
                    {
                        // The API gets the connection id before the event, so handlers of
                        // FirstConnectedToServer can already use it.
                        _tmsApi.SetCid(_tmCid);
                        FirstConnectedToServer(this, EventArgs.Empty);
                        isFirst = false;
                    }
                    else
                    {
                        ReconnectedToServer(this, EventArgs.Empty);
                    }
                }
            }

            // событие идёт, что задачу останавливают со стороны сервера
            var stopSignal = await Task.Run(
                () => Tms.StopEventSignalDuringWait(_stopEventHandle, 1000), stoppingToken);

            if (stopSignal)
            {
                Tms.PrintMessage(@"Получено сообщение об остановке со стороны сервера");
                // Asks the host to shut down, which in turn calls StopAsync to disconnect.
                _applicationLifetime.StopApplication();
                break;
            }
        }
    }

    /// <summary>
    /// Устанавливает статусы сигналов
    /// </summary>
    /// <param name="statuses"></param>
    public async Task PrepareStatuses(IEnumerable<TmStatus> statuses)
    {
        // Replaces the list instead of appending, so indices in later datagrams refer only to the
        // new set.
        _statuses.Clear();
        _statuses.AddRange(statuses);        
        await UpdateStatusesInfo();
        await UpdateStatuses();
        // Subscription comes after both reads, with the list already filled, so any update
        // arriving afterwards finds its entry.
        SubscribeToStatusesRelay();
    }

    /// <summary>
    /// Подписываетя на получение текущей телеметрии для
    /// указанных сигналов
    /// </summary>
    private void SubscribeToStatusesRelay()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // Addresses are passed in list order, which is what lets the callback turn a datagram
        // index back into a list position.
        Tms.SubscribeToRelay(_tmCid, _statuses.Select(s => s.TmAddr).ToList());
        Tms.PrintDebug($"Подписка на текущую телеметрию: {sw.ElapsedMilliseconds} мс");
    }

    /// <summary>
    /// Обновление справочных сведений об сигналах
    /// </summary>
    /// <returns></returns>
    private async Task UpdateStatusesInfo()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        await _tmsApi.UpdateStatusesClassDataExplicitly(_statuses);
        Tms.PrintDebug($"Запрос сведений о телеметрии: {sw.ElapsedMilliseconds} мс");
    }

    /// <summary>
    /// Обновление текущей телеметрии
    /// </summary>
    /// <returns></returns>
    private async Task UpdateStatuses()
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        await _tmsApi.UpdateStatuses(_statuses);
        Tms.PrintDebug($"Запрос текущей телеметрии: {sw.ElapsedMilliseconds} мс");
    }

    /// <summary>
    /// Устанавливает состояние сигнала
    /// </summary>
    /// <param name="tmAddr">Адрес сигнала</param>
    /// <param name="status">Состояние</param>
    /// <returns></returns>
    public async Task SetStatus(TmAddr tmAddr, int status) =>
        await _tmsApi.SetStatus(tmAddr.Ch, tmAddr.Rtu, tmAddr.Point, status);

    public async Task PublishMqttMessage(MqttKnownTopic topic, byte[] payload) =>
        await _tmsApi.MqttPublish(topic, payload);

    public async Task PublishMqttMessage(string topic, byte[] payload) =>
        await _tmsApi.MqttPublish(topic, payload);

    public async Task SubscribeToMqttTopic(MqttKnownTopic topic) =>
        await _tmsApi.MqttSubscribe(topic);

    /// <summary>
    /// Disconnects first; the base call then cancels the token that ends the ExecuteAsync loop.
    /// </summary>
    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        Tms.Disconnect(_tmCid);
        Tms.PrintMessage(@"Задача будет закрыта");
        await base.StopAsync(cancellationToken);
    }

    /// <summary>
    /// Метод управляющий получением обслуживанием всех
    /// телеметрических сообщений...
    /// </summary>
    /// <param name="callbackSize"></param>
    /// <param name="callbackBuf"></param>
    /// <param name="callbackParam"></param>
    private void OnTmsCallback(int callbackSize, IntPtr callbackBuf, IntPtr callbackParam)
    {
        ReadOnlySpan<byte> buffer = TmNativeUtil.IntPtrToByteSpan(callbackBuf, callbackSize);

        // Проверяем байты 'p' (0x70) и 'o' (0x6F)
        if (buffer[0] == 0x70 && buffer[1] == 0x6F)
        {
            MqttMessageReceived(this, Tms.ParseMqttDatagram(buffer));
            return;
        }

        // Проверяем байты 'C' (0x43) и 'F' (0x46)
        if (buffer[0] == 0x43 && buffer[1] == 0x46)
        {
            Tms.UpdateConnection(_tmCid);
            return;
        }

        // Проверяем байты 'C' (0x43) и 'M' (0x4D)
        if (buffer[0] == 0x43 && buffer[1] == 0x4D && callbackSize >= 22)
        {
            // Only datagrams with this 16-bit value at offset 6 are treated as status updates;
            // others are dropped.
            if (BinaryPrimitives.ReadUInt16LittleEndian(buffer[6..]) != 0x8100)
            {
                return;
            }
            
            // считывание индекса сигнала
            int tmIndex = BinaryPrimitives.ReadInt32LittleEndian(buffer[2..]);

            // The index is 1-based, so 1 maps to _statuses[0]; 0 or a value past the end gives
            // null and the datagram is ignored.
            TmStatus? tmStatus = _statuses.ElementAtOrDefault(tmIndex - 1);
            if (tmStatus is null)
            {
                return;
            }

            // A status not yet initialised counts as modified, so its first value is always
            // reported.
            bool isModified = !tmStatus.IsInit;
            ushort previousStatus = tmStatus.Status;

            // обработка данных сигнала
            tmStatus.UpdateValueFromDatagram(buffer);

            // Only the Status value is compared, so after initialisation a datagram that changes
            // only the flags does not raise the event.
            if (tmStatus.Status != previousStatus)
            {
                isModified = true;
            }

            // если сигнал был модифицирован, то сообщаем об этом
            if (isModified)
            {
                PrintOnlyInDebugMode($"{tmStatus.TmAddr} -> {tmStatus.Status} ({(uint)tmStatus.Flags})");
                // The event carries no data; subscribers re-read the shared status objects
                // themselves.
                TmStatusChanged(this, EventArgs.Empty);
            }
        }
    }

    private void PrintOnlyInDebugMode(string message)
    {
        if (!_config.IsDebugMode)
        {
            return;
        }
        Tms.PrintDebug(message);
    }
}
