/*
 * Contract for a disposable SQL connection that carries a label and several debug and notification
 * output settings, and is opened asynchronously with a cancellation token.
 */
using System;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    public interface IOikSqlConnection : ICommonOikSqlConnection, IDisposable
    {
        string Label { set; get; }
        bool IsDebugMode { set; get; }
        bool IsPrintNotification { set; get; }
        bool IsPrintNotice { set; get; }
        int ClientMinMessagesDebugLevel { set; get; }
        int OikDebugLevel { set; get; }
        int VerbosityGroup { set; get; }

        Task OpenAsync(CancellationToken cancellationToken);
    }
}
