/*
 * Maps an XxxIndex value to one of two fixed IsolatedStorageFileInfo entries held in a private
 * array, returning null or false when the value falls outside it.
 */
using System.IO.IsolatedStorage;

namespace AppBaseNs.UiServices
{
    public class ArrayXxx
    {
        private readonly IsolatedStorageFileInfo[] _files = new []
        {
            new IsolatedStorageFileInfo("ArchEventsGridSettings", null),
            new IsolatedStorageFileInfo("LiveEventsGridSettings", null)
        };

        public IsolatedStorageFileInfo this[XxxIndex index]
        {
            get => TryGet(index, out var value) ? value : null;
        }
        
        public bool TryGet(XxxIndex index, out IsolatedStorageFileInfo info)
        {
            info = null;
            // Index values are one-based: 1 picks the first entry and 2 the second. A value of 0,
            // a negative value, or 3 or more returns false and leaves info null.
            int testNum = (int)index - 1;
            if (testNum < 0 || testNum >= _files.Length) return false;
            info = _files[testNum];
            return info != null;
        }
    }
}
