/*
 * Base for documents and tags: a fixed Guid identity plus a Name that raises change notification.
 * Equality and hashing use Id only, so objects with equal Ids but different names count as equal.
 */
using System;
using Tin.Core;

namespace Belbeno.Oik.Modules.Documents.Data;

internal abstract class ObjectBase(Guid id, string name) : LightModel
{
    private string _name = name;

    /// <summary>
    /// Идентификатор элемента
    /// </summary>
    public Guid Id { get; } = id;

    /// <summary>
    /// Наименование элемента
    /// </summary>
    public string Name
    {
        get => _name;
        set
        {
            // Ordinal comparison, so a rename that only changes letter case still raises a
            // notification.
            if (string.Equals(_name, value, StringComparison.Ordinal))
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        return obj is ObjectBase other && Equals(other);
    }

    /// <inheritdoc/>
    public bool Equals(ObjectBase? other)
    {
        return Id == other?.Id;
    }
}
