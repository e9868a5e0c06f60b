/*
 * Holds a file identifier, an optional display name and a flag saying whether the file exists.
 * Subscribers to ChangedEvent are notified when that flag changes.
 */
using Belbeno.Oik.Utils.Services;


namespace AppBaseNs.UiServices
{
    public class IsolatedStorageFileInfo
    {
        private string	_displayName;
        private bool	_isFileExists;

        public string FileId { get; }

        public string DisplayName
        {
            // With no display name, the identifier is shown; for example, new
            // IsolatedStorageFileInfo("a.xml").DisplayName is "a.xml".
            get => _displayName ?? FileId;
            private set => _displayName = value;
        } 

        public bool IsFileExists
        {
            get => _isFileExists;
            set
            {
                // Assigning the current value raises nothing, and handlers run synchronously on
                // the setter's thread.
                if(value == _isFileExists)
                { return; }

                _isFileExists = value;
                ChangedEvent.RaiseOnCurrentThread();	// NO RaiseOnUiThread()
            }
        }

		public EventHandlerCollection ChangedEvent { get; } = new EventHandlerCollection();


		public IsolatedStorageFileInfo(string fileId, string displayName = null)
        {
            FileId		= fileId;
            DisplayName	= displayName;
		}
	}
}
