/*
 * Contract for the server connection service. It is started and stopped explicitly and reports its
 * connection state, its SQL connection state and the server time. It raises changes through
 * handler collections for connection, delayed connection and SQL state, and offers an asynchronous
 * ensure-connected call with an optional forced-validation flag.
 */
using System;
using System.Threading.Tasks;
using AppBaseNs.TmServices;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    public interface IServerService
    {
        bool IsStarted { get; }
        bool IsConnected { get; }
        bool IsFormalConnected { get; }
        OikConnectionState ConnectionState { get; }
        SqlConnectionState SqlConnectionState { get; }
        DateTime ServerTime { get; }
        EventHandlerCollection<bool> IsConnectedChanged { get; }
        EventHandlerCollection<bool> IsConnectedDelayedChanged { get; }
        EventHandlerCollection<SqlConnectionState> SqlConnectionStateChanged { get; }

        Task EnsureConnectedAsync(bool forceValidation = false);
        void EnsureStarted();
        void EnsureStopped();
        void NotifyOfAccessProblem();
    }
}
