/*
 * Keeps on-disk copies of database files in the infrastructure's connection-dependent directory,
 * each named by a fixed prefix plus the file id. Their bytes come from Infr.DbService.ReadFile.
 * Separately, an in-memory dictionary caches bytes per id. Neither the disk methods nor the cache
 * methods touch the other store.
 */
using System.Collections.Generic;
using System.IO;

using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Utils;


namespace AppBaseNs.TmServices
{
	public class DbFileService : IDbFileService
	{
		public Infrastructure Infr { get; }

		public string ReplicaDirPath => Infr.ConnectionDependDirPath;


		public string ReplicaFilePrefix => "replica#fs1#";


		public DbFileService(Infrastructure infr)
		{
			Infr = infr;
		}


		/// <summary>
		/// The id is appended in decimal, so id 42 gives "replica#fs1#42".
		/// </summary>
		public string GetReplicaFileName(int fileId)
		{
			return ReplicaFilePrefix + fileId;
		}

		public string GetReplicaFileFullPath(int fileId)
		{
			return Path.Combine(ReplicaDirPath, GetReplicaFileName(fileId));
		}


		public bool ExistsReplicaFile(int fileId)
		{
			var fullPath = GetReplicaFileFullPath(fileId);
			return File.Exists(fullPath);
		}


		public void RemoveReplicaFile(int fileId)
		{
			var fullPath = GetReplicaFileFullPath(fileId);
			if (File.Exists(fullPath))
				File.Delete(fullPath);
		}


		/// <summary>
		/// Закачиваем файл заново заменяя существующий.
		/// </summary>
		public void UpdateReplicaFile(int fileId)
		{
			var fullPath = GetReplicaFileFullPath(fileId);
			// The old copy is deleted before reading. If the database then returns null or no
			// bytes, the file stays absent rather than stale.
			if (File.Exists(fullPath)) File.Delete(fullPath);

			var bytes = Infr.DbService.ReadFile(fileId);
			if (bytes == null || bytes.Length == 0) return;

			// The directory is created only once there are bytes to write.
			GlobalUtil.CreateDirectoryInUserPlaceIfNotExists(ReplicaDirPath);
			File.WriteAllBytes(fullPath, bytes);
		}


		/// <summary>
		/// Если нет файла - возвращает false, если есть - true.
		/// </summary>
		public bool EnsureReplicaFile(int fileId)
		{
			var fullPath = GetReplicaFileFullPath(fileId);

			if (File.Exists(fullPath))
				return true;

			// Returns false when the database yields no bytes, because UpdateReplicaFile then
			// writes nothing.
			UpdateReplicaFile(fileId);

			return File.Exists(fullPath);
		}


		public void ClearCachedBytes()
		{
			_cachedBytes.Clear();
		}

		public void ClearCachedBytes(int fileId)
		{
			_cachedBytes.Remove(fileId);
		}

		public byte[] EnsureCachedBytes(int fileId)
		{
			if (_cachedBytes.TryGetValue(fileId, out var bytes))
				return bytes;

			// A null result is cached as well, so later calls return null without re-reading until
			// the entry is cleared.
			bytes = Infr.DbService.ReadFile(fileId);
			_cachedBytes.Add(fileId, bytes);
			return bytes;
		}


		private readonly Dictionary<int, byte[]> _cachedBytes = new Dictionary<int, byte[]>();
	}
}
