/*
 * Disposable connection with an integer id that can be opened directly, asynchronously, or by
 * TryOpen, which reports failure through an out exception.
 */
using System;
using System.Threading.Tasks;

namespace AppBaseNs.Interfaces
{
    public interface IOikTmConnection : IDisposable
    {
        int TmCid { get; }

        int Open();
        Task<int> OpenAsync();
        bool TryOpen(out int cid, out Exception exception);
        void Close();
        bool ValidateCid();
    }
}
