/*
 * Edits the note on an event or user action, which holds a comment, a time and an optional tag.
 * The fields start from the values stored on the event. Save and clear both go through
 * ExecuteSaveNotes. Only when that call succeeds are the new values copied onto the Event object
 * and the parent asked to close. On failure an error toast is shown and the dialog stays open.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Events;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Events;

[Authorize]
public partial class EventNotesDialog
{
    private string? _comment;
    private DateTime? _time;
    /// <summary>
    /// Null means no tag is chosen.
    /// </summary>
    private Guid? _selectedTagId;

    [Parameter, EditorRequired]
    public TmEventOrUserAction Event { get; set; } = null!;

    [Parameter]
    public EventCallback OnCloseRequested { get; set; }

    [Inject]
    private IInfrastructure Infrastructure { get; set; } = null!;

    [Inject]
    private IOikHttpApi Api { get; set; } = null!;

    private class TagOption
    {
        public Guid? Id { get; }
        public string Name { get; }

        public TagOption(Guid? id, string name)
        {
            Id = id;
            Name = name;
        }
    }

    private List<TagOption> _tagList = new();

    protected override void OnInitialized()
    {
        _comment = Event.NoteComment;
        _time = Event.NoteTime;
        // Tags are listed in their OrderIx order.
        _tagList = Infrastructure.EventTags.Values.OrderBy(t => t.OrderIx)
            .Select(t => new TagOption(t.Id, t.Name)).ToList();

        // With no tags defined, the list stays empty and _selectedTagId stays null, so saving
        // sends no tag.
        if (_tagList.Count > 0)
        {
            // add general default option on the beginning list
            _tagList.Insert(0, new TagOption(null, L.EventsArchive__Notes_TagNotSpecified));

            _selectedTagId = Event.NoteTagId;
        }
    }

    private async Task Cancel()
    {
        await OnCloseRequested.InvokeAsync();
    }

    private async Task ClearNotes()
    {
        // Clearing is done only after the user confirms.
        if (!await Infrastructure.ConfirmAsync(new ConfirmDialogModel(L.EventsArchive__Notes_ConfirmClear,
                L.EventsArchive__Notes_IssueClear)))
        {
            return;
        }

        if (await ExecuteSaveNotes(comment: null, time: null, tagId: null))
        {
            Event.NoteComment = null;
            Event.NoteTime = null;
            Event.NoteTagId = null;
            Event.NoteTagName = null;

            await OnCloseRequested.InvokeAsync();
        }
    }

    private async Task SaveNotes()
    {
        // An empty comment is sent and stored as null.
        string? nonEmptyComment = string.IsNullOrEmpty(_comment) ? null : _comment;

        if (await ExecuteSaveNotes(nonEmptyComment, _time, _selectedTagId))
        {
            Event.NoteComment = nonEmptyComment;
            Event.NoteTime = _time;
            Event.NoteTagId = _selectedTagId;
            // The tag name is looked up from the selected id, and becomes null when the id is
            // missing from EventTags.
            Event.NoteTagName = _selectedTagId.HasValue
                && Infrastructure.EventTags.TryGetValue(_selectedTagId.Value, out EventTag? tag)
                    ? tag.Name : null;

            await OnCloseRequested.InvokeAsync();
        }
    }

    private async Task<bool> ExecuteSaveNotes(string? comment, DateTime? time, Guid? tagId)
    {
        try
        {
            // The event is identified by Elix, UserActionId and Time.
            await Api.SetEventNotes(Event.Elix, Event.UserActionId, Event.Time, comment, time, tagId);
            return true;
        }
        catch (Exception exc)
        {
            // Any exception is shown as a toast, and false keeps the event unchanged.
            Infrastructure.ShowToastError(string.Format(L.Command_Error, exc.Message));
            return false;
        }
    }
}
