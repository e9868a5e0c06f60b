/*
 * API for a process dialog: it checks or throws on cancellation through a token, and it clears or
 * adds messages with a verbosity level, asynchronously or synchronously.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AppBaseNs.Interfaces
{
    public interface IProcessDialogApi
    {
        CancellationToken CancellationToken { get; }

        bool IsCancellationRequested();
        void ThrowIfCancellationRequested();

        Task ClearMessages();
        Task AddMessage(string message, int verbosity = 0);
        void AddMessageSync(string message, int verbosity = 0);
    }
}
