/*
 * Adds a TMS API, user info and a pipe name to the counted connection. It also adds tracing of one
 * point addressed by channel, RTU, point and type, where start and restart also take a filter.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Interfaces
{
    public interface ITmsConnection : ITmConnection, IDisposable, IAsyncDisposable
    {
        ITmsApi TmsApi { get; }
        TmUserInfo UserInfo { get; }
        string PipeName { get; }
        Task StartTrace(int channel, int rtu, int point, TmType tmType, TmTraceTypes filterType);
        Task StopTrace(int channel, int rtu, int point, TmType tmType);
        Task RestartTrace(int channel, int rtu, int point, TmType tmType, TmTraceTypes filterType);
    }
}
