/*
 * Owns the connection to the telemetry server that every report engine uses. StartAsync reads the
 * connection settings from the command line, connects, and throws to stop host startup on failure.
 * ExecuteAsync then loops, logging connection loss and restore, looking up the linked server name
 * on the first successful connection, and stopping the whole application when the server signals a
 * stop. The Get methods pass straight through to the API object bound to the connection id, and
 * OikSqlData opens a separate SQL route for a given host.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Helpers;
using Microsoft.Extensions.Hosting;

namespace Belbeno.Oik.ReportGenerator;

public class TmService : BackgroundService
{
    private const string ApplicationName = "ReportGenerator";

    private readonly IHostApplicationLifetime _applicationLifetime;
    private readonly ITmsApi _tmsApi;
    private string _host = string.Empty;
    private int _tmCid;
    private string _tmServer = string.Empty;
    private string _rbServer = string.Empty;
    /// <summary>
    /// Native stop-event handle returned at registration; ExecuteAsync waits on it on each pass.
    /// </summary>
    private nint _stopEventHandle;

    public TmService(IHostApplicationLifetime applicationLifetime)
    {
        _applicationLifetime = applicationLifetime;
        _tmsApi = new TmsApi();
    }

    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        var param = Tms.ParseTmCommandLineArguments();
        _host = param.Host;
        _tmServer = param.TmServer;
        try
        {
            Tms.InitNativeLibrary();
            (_, _stopEventHandle) = Tms.RegisterOikTaskProcess();
            Tms.SetUserCredentials(param.User, param.Password);
            _tmCid = Tms.Connect(param.Host, param.TmServer, ApplicationName);
            if (!Tms.IsConnected(_tmCid))
                throw new Exception(Tms.GetConnectionErrorText(_tmCid));
            // ExecuteAsync now runs apart from the start, so the engines may ask before its first pass.
            _tmsApi.SetCid(_tmCid);
        }
        catch (Exception e)
        {
            Tms.PrintError(e.Message);
            // Rethrowing makes the host's start fail, so the application does not run without a
            // connection.
            throw;
        }

        await base.StartAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Starting at uint.MaxValue makes the first reading count as a change, so the initial
        // connection state is logged.
        var previousReconnectCount = uint.MaxValue;
        var isFirst = true;
        while (!stoppingToken.IsCancellationRequested)
        {
            Tms.GetSystemTimeString(_tmCid);
            if (Tms.GetReconnectCount(_tmCid) is var reconnectCount && reconnectCount != previousReconnectCount)
            {
                previousReconnectCount = reconnectCount;
                if (reconnectCount == 0)
                {
                    Tms.PrintError("Нет связи с сервером!");
                    // Skips only this pass's stop wait; the count is already recorded, so the next
                    // pass with the same zero count goes on to wait.
                    continue;
                }
                Tms.PrintMessage("Установлена связь с сервером");
                // The linked server name is fetched once, on the first connection with a nonzero
                // count; later reconnects keep it.
                if (isFirst)
                {
                    _tmsApi.SetCid(_tmCid);
                    if (string.IsNullOrEmpty(_rbServer))
                        _rbServer = Tms.GetLinkedRbServerName(_tmCid, _tmServer);
                    isFirst = false;
                }
            }

            // The blocking native wait runs on a thread-pool thread; the token only keeps it from
            // starting once cancellation is requested.
            if (await Task.Run(() => Tms.StopEventSignalDuringWait(_stopEventHandle), stoppingToken))
            {
                Tms.PrintMessage("Получено сообщение об остановке со стороны сервера");
                _applicationLifetime.StopApplication();
                break;
            }
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        Tms.Disconnect(_tmCid);
        Tms.PrintMessage("Задача будет закрыта");

        await base.StopAsync(cancellationToken);
    }

    /// <summary>
    /// Uses _rbServer, which stays empty until ExecuteAsync's first connected pass; the caller owns
    /// the result and must dispose it.
    /// </summary>
    public OikSqlData InitializeOikSqlConnection() => new OikSqlData(_host, _rbServer);

    public async Task<int> GetTmStatus(int ch, int rtu, int point)
        => await _tmsApi.GetStatus(ch, rtu, point);

    public async Task<float> GetTmAnalog(int ch, int rtu, int point)
        => await _tmsApi.GetAnalog(ch, rtu, point);

    public async Task<ITmAnalogRetro> GetTmAnalogFromRetro(int ch, int rtu, int point, DateTime dateTime,
        int retroNum = 0)
        => await _tmsApi.GetAnalogFromRetro(ch, rtu, point, dateTime, retroNum);

    public async Task<IReadOnlyCollection<ITmAnalogRetro>> GetTmAnalogRetro(int ch, int rtu, int point,
        DateTime startTime, DateTime endTime, int? step = default, int retroNum = 0)
        => await _tmsApi.GetAnalogRetro(new TmAnalog(ch, rtu, point),
            new TmAnalogRetroFilter(startTime, endTime, step), retroNum);

    public async Task<IReadOnlyCollection<TmEvent>> GetEventsArchive(DateTime startTime, DateTime endTime)
        => await _tmsApi.GetEventsArchive(new TmEventFilter(startTime, endTime));

    public async Task<string> GetExpressionResult(string expression)
        => await _tmsApi.GetExpressionResult(expression);

    public class OikSqlData : IDisposable
    {
        public int Cid { get; }
        public int Port { get; }

        public OikSqlData(string host, string rbServer)
        {
            // A local host gets no second connection: Cid 0 and a fixed port, which Dispose reads
            // as nothing to close. Otherwise a connection to the linked server is opened and its
            // redirector port is used.
            if (host is "." or "127.0.0.1" or "localhost")
            {
                Cid = 0;
                Port = 5432;
            }
            else
            {
                Cid = Tms.Connect(host, rbServer, ApplicationName, Tms.EmptyTmCallbackDelegate);
                Port = Tms.OpenSqlRedirector(Cid);
            }
        }

        public void Dispose()
        {
            if (Cid == 0)
                return;

            Tms.CloseSqlRedirector(Cid);
            Tms.Disconnect(Cid);
        }
    }
}
