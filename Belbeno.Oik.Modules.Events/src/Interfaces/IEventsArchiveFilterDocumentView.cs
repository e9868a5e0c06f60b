namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <summary>
    /// View contract for the filter document; the view model is passed in once loaded, and focus
    /// can be moved to the new template name box.
    /// </summary>
    public interface IEventsArchiveFilterDocumentView
    {
        /// <summary>
        /// При загрузке представления модели
        /// </summary>
        /// <param name="viewModel"></param>
        void OnModelLoaded(IEventsArchiveFilterDocument viewModel);

        /// <summary>
        /// Установка фокуса
        /// </summary>
        void SetFocusToNewTemplateNameTextBox();
    }
}
