/*
 * View model for a dialog that edits the note of a union event, made up of a comment, a time and a
 * tag. SetInput loads the event, fills Tags and copies the stored note into the editable
 * properties. TagId and SelectedTag update each other through the OnTagIdChanged and
 * OnSelectedTagChanged hooks, and the equality checks in their setters end the loop. CanSaveNotes
 * compares the edits with the stored note. Saving and clearing both close the dialog with true,
 * and clearing blanks all fields first.
 */
namespace Belbeno.Oik.Modules.Events.Dialogs;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using Caliburn.Micro;
using Interfaces;

[Export(typeof(IEventNotesEditor))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class EventNotesEditorViewModel : Document, IEventNotesEditor
{
    /// <summary>
    /// Title header; a click outside the dialog does not close it.
    /// </summary>
    public override DialogOptions GetDialogOptions() =>
        new(DialogHeaderType.Title, false) { CloseWhenClickOutside = false };

    public TmUnionEventProxy UnionEvent
    {
        get => _unionEvent;
        set
        {
            if (Equals(_unionEvent, value))
            {
                return;
            }

            _unionEvent = value;
            // Both CanSaveNotes and CanClearNotes read UnionEvent, so both are re-raised when it
            // changes.
            OnPropertyChanged(nameof(CanSaveNotes));
            OnPropertyChanged(nameof(CanClearNotes));
            OnPropertyChanged(nameof(UnionEvent));
        }
    }

    public string Comment
    {
        get => _comment;
        set
        {
            // The comparison is ordinal and case-sensitive, so null and an empty string count as
            // different values.
            if (string.Equals(_comment, value, StringComparison.Ordinal))
            {
                return;
            }

            _comment = value;
            OnPropertyChanged(nameof(CanSaveNotes));
            OnPropertyChanged(nameof(Comment));
        }
    }

    public DateTime? Time
    {
        get => _time;
        set
        {
            if (_time == value)
            {
                return;
            }

            _time = value;
            OnPropertyChanged(nameof(CanSaveNotes));
            OnPropertyChanged(nameof(Time));
        }
    }

    public Guid? TagId
    {
        get => _tagId;
        set
        {
            if (_tagId == value)
            {
                return;
            }

            // The value is stored before OnTagIdChanged runs. Example: TagId = G selects tag G,
            // whose callback sets TagId to G again and returns early. An id with no matching tag
            // makes SelectedTag null, which sets TagId to null, which in turn selects the
            // placeholder.
            _tagId = value;
            OnPropertyChanged(nameof(CanSaveNotes));
            OnTagIdChanged();
            OnPropertyChanged(nameof(TagId));
        }
    }

    public CustomEventTag SelectedTag
    {
        get => _selectedTag;
        set
        {
            if (Equals(_selectedTag, value))
            {
                return;
            }

            _selectedTag = value;
            OnSelectedTagChanged();
            OnPropertyChanged(nameof(SelectedTag));
        }
    }

    public bool CanSaveNotes
    {
        get
        {
            // True as soon as the comment, time or tag differs from the note stored on the event.
            // Right after SetInput it is false.
            return Comment != UnionEvent.NoteComment ||
                   Time != UnionEvent.NoteTime ||
                   TagId != UnionEvent.NoteTagId;
        }
    }

    public bool CanClearNotes => UnionEvent.HasNote;

    public IObservableCollection<CustomEventTag> Tags { get; } = new BindableCollection<CustomEventTag>();

    [ImportingConstructor]
    public EventNotesEditorViewModel(IInfrastructure infr)
    {
        _infr = infr;
    }

    public IEventNotesEditor SetOwner(IEventsArchiveDocument owner)
    {
        _owner = owner;
        return this;
    }

    public IEventNotesEditor SetInput(TmUnionEventProxy unionEvent)
    {
        UnionEvent = unionEvent;
        Tags.Clear();
        // Tags are sorted by OrderIx and wrapped as CustomEventTag items for the picker.
        Tags.AddRange(_infr.DataContext.EventTags.Values.OrderBy(t => t.OrderIx).Select(t => new CustomEventTag(t.Id, t.Name)));
        if (Tags.Count > 0)
        {
            // The placeholder has a null Id, so choosing it means no tag. It is added only when at
            // least one real tag exists.
            Tags.Insert(0, new CustomEventTag(null, "<не указан>"));
            SelectedTag = Tags.ElementAtOrDefault(0);
        }

        // These are assigned after Tags is filled so that TagId can find its matching entry.
        Comment = UnionEvent.NoteComment;
        Time = UnionEvent.NoteTime;
        TagId = UnionEvent.NoteTagId;

        return this;
    }

    public void OnSelectedTagChanged()
    {
        TagId = SelectedTag?.Id;
    }

    public void OnTagIdChanged()
    {
        SelectedTag = Tags.FirstOrDefault(t => t.Id == TagId);
    }

    public void DoCancel()
    {
        TryClose(false);
    }

    /// <summary>
    /// A declined confirmation leaves every field unchanged and the dialog open.
    /// </summary>
    public async void ClearNotes()
    {
        var confirm = await GetRelevantModalService().ConfirmAsync("Подтвердите удаление всех заметок для события", "Удалить заметки");
        if (!confirm)
        {
            return;
        }

        // Blanking all three fields and closing with true removes the note.
        Comment = null;
        Time = null;
        TagId = null;
        TryClose(true);
    }

    public void SaveNotes()
    {
        // The edited values stay in Comment, Time and TagId. DoCancel closes with false instead.
        TryClose(true);
    }

    private readonly IInfrastructure _infr;
    private IEventsArchiveDocument _owner;
    private TmUnionEventProxy _unionEvent;
    private string _comment;
    private DateTime? _time;
    private Guid? _tagId;
    private CustomEventTag _selectedTag;
}

/// <summary>
/// One entry in the tag picker; a null Id marks the placeholder.
/// </summary>
public class CustomEventTag
{
    public CustomEventTag(Guid? id, string name)
    {
        Id = id;
        Name = name;
    }

    public Guid? Id { get; set; }
    public string Name { get; set; }
}
