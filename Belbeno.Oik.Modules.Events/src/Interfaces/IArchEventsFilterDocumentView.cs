namespace Belbeno.Oik.Modules.Events.Interfaces;

/// <summary>
/// View модели представления наборов фильтров архива событий
/// </summary>
public interface IArchEventsFilterDocumentView
{
    /// <summary>
    /// Receives the view model once it is loaded; the focus call has no model to work with before
    /// this.
    /// </summary>
    void OnModelLoaded(IArchEventsFilterDocument viewModel);
    void SetFocusToNewTemplateNameTextBox();
}
