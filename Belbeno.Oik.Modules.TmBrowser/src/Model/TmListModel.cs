/*
 * Holds a tag list's id, name and public flag as a bindable model, and builds one from a DTO. Each
 * setter stores the value and raises a change notification only when the value really differs, so
 * bound views refresh once per real change.
 */
using AppBaseNs.DataServices;
using Caliburn.Micro;
using System;

namespace Belbeno.Oik.Modules.TmBrowser.Model;

public class TmTagList: Tin.Core.ModelBase
{
    private Guid id;
    private string name;
    private bool isPublic;

    public Guid Id
    {
        get => id;
        set
        {
            if (id == value) return;
            id = value;
            OnPropertyChanged(nameof(Id));
        }
    }

    public string Name
    {
        get => name;
        set
        {
            // Ordinal comparison means a rename that only changes letter case still counts as a
            // change and notifies.
            if (string.Equals(name, value, StringComparison.Ordinal)) return;
            name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public bool IsPublic
    {
        get => isPublic;
        set
        {
            if (isPublic == value) return;
            isPublic = value;
            OnPropertyChanged(nameof(IsPublic));
        }
    }
}

internal static class TmTagListMapperExtensions
{
    /// <summary>
    /// Assigning through the setters on a fresh instance raises notifications, but nothing is bound
    /// to it yet.
    /// </summary>
    public static TmTagList MapToEntity(this TmTagListDto dto) =>
        new()
        {
            Id = dto.Id,
            Name = dto.Name,
            IsPublic = dto.IsPublic
        };
}
