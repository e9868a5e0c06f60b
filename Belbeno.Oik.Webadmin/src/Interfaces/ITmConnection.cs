/*
 * Declares a reference-counted connection that Initialize opens from a pipe name and encoded
 * credentials, reporting success as a boolean.
 */
using Belbeno.Oik.Tm.Interfaces;
using Microsoft.AspNetCore.Connections.Features;

namespace Belbeno.Oik.Webadmin.Interfaces
{
    public interface ITmConnection : IDisposable, IAsyncDisposable
    {
        int ReferenceCount { get; }
        void IncreaseRefCount();
        void DecreaseRefCount();
        Task<bool> Initialize(string pipeName, string encodedCredentials);
        bool IsConnected { get; }
    }
}
