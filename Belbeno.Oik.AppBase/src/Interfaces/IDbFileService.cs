/*
 * Manages local replica files and cached bytes, keyed by an int file id. EnsureCachedBytes may
 * return null, and ClearCachedBytes has a per-id overload and a parameterless overload.
 */
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    public interface IDbFileService
    {
        string GetReplicaFileFullPath(int fileId);
        bool ExistsReplicaFile(int fileId);
        void RemoveReplicaFile(int fileId);
        void UpdateReplicaFile(int fileId);
        bool EnsureReplicaFile(int fileId);

        byte[]? EnsureCachedBytes(int fileId);
        void ClearCachedBytes(int fileId);
        void ClearCachedBytes();
    }
}
