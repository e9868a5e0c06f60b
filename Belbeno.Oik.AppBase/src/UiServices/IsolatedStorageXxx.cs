/*
 * A single shared instance caches one IsolatedStorageFileInfo per id, recording at first lookup
 * whether the file exists. Save, load and delete then keep that flag current. Each operation opens
 * the user's assembly-scoped store and disposes it afterwards. Saving writes GridViewHelper's XML
 * with sorting included and reports IO failures as false after logging them. Loading hands the
 * stored text back to GridViewHelper.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using Serilog;
using Telerik.Windows.Controls;

namespace AppBaseNs.UiServices
{
    /// <summary>
    /// Keeps grid layouts in the user's isolated storage, one file per file id ("{id}.xml"), with
    /// the columns' order, widths, visibility and sorting as GridViewHelper writes them.
    /// </summary>
    public sealed class IsolatedStorageXxx
    {
        /// <summary>
        /// The constructor is private, so every caller shares this instance and its cache.
        /// </summary>
        public static IsolatedStorageXxx Instance { get; } = new IsolatedStorageXxx();

        /// <summary>
        /// The lock in EnsureFileInfo guards only this map; the info objects are changed outside
        /// it.
        /// </summary>
        private readonly Dictionary<string, IsolatedStorageFileInfo> _files = new Dictionary<string, IsolatedStorageFileInfo>();

        private IsolatedStorageXxx()
        {
        }

        /// <summary>One info per file id, telling whether its file exists.</summary>
        public IsolatedStorageFileInfo EnsureFileInfo(string fileId)
        {
            lock (_files)
            {
                // The store is checked only when an id is seen first. Later calls return the
                // cached info with whatever flag the other methods last set.
                if (!_files.TryGetValue(fileId, out var fileInfo))
                {
                    fileInfo = new IsolatedStorageFileInfo(fileId);
                    using (var store = GetStore())
                        fileInfo.IsFileExists = store.FileExists(GetFileName(fileInfo));
                    _files.Add(fileId, fileInfo);
                }
                return fileInfo;
            }
        }

        public bool SaveToStorage(RadGridView grid, IsolatedStorageFileInfo fileInfo)
        {
            try
            {
                // true includes each column's sort direction.
                var xml = GridViewHelper.SerializeToXmlString(grid, true);
                using (var store = GetStore())
                using (var writer = new StreamWriter(store.CreateFile(GetFileName(fileInfo))))
                    writer.Write(xml);
                // Set only after the write finished without an exception.
                fileInfo.IsFileExists = true;
                return true;
            }
            catch (System.Exception e) when (e is IOException or IsolatedStorageException)
            {
                Log.Error(e, "Grid settings {FileId} are not saved", fileInfo.FileId);
                return false;
            }
        }

        public void LoadFromStorage(RadGridView grid, IsolatedStorageFileInfo fileInfo)
        {
            string xml;
            using (var store = GetStore())
            {
                // A missing file clears the flag and leaves the grid as it is.
                if (!store.FileExists(GetFileName(fileInfo)))
                {
                    fileInfo.IsFileExists = false;
                    return;
                }
                using (var reader = new StreamReader(store.OpenFile(GetFileName(fileInfo), FileMode.Open, FileAccess.Read)))
                    xml = reader.ReadToEnd();
            }
            // The store is already disposed here; the text was read in full before.
            GridViewHelper.LoadFromXml(grid, xml);
        }

        /// <summary>
        /// Returns whether a file was there to delete. The flag ends false either way.
        /// </summary>
        public bool DeleteFromStorage(IsolatedStorageFileInfo fileInfo)
        {
            using (var store = GetStore())
            {
                var fileName = GetFileName(fileInfo);
                var existed = store.FileExists(fileName);
                if (existed)
                    store.DeleteFile(fileName);
                fileInfo.IsFileExists = false;
                return existed;
            }
        }

        private static IsolatedStorageFile GetStore() => IsolatedStorageFile.GetUserStoreForAssembly();

        /// <summary>
        /// The file name is the id plus ".xml", so the id "orders" maps to "orders.xml".
        /// </summary>
        private static string GetFileName(IsolatedStorageFileInfo fileInfo) => fileInfo.FileId + ".xml";
    }
}
