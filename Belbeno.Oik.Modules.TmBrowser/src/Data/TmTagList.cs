/*
 * Tag-list model holding an id, a name and a public flag. Each setter returns early on an equal
 * value, and otherwise stores it and raises OnPropertyChanged.
 */
using System;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.TmBrowser.Data;

public class TmTagList : Tin.Core.ModelBase
{
    private Guid _id;

    public Guid Id
    {
        get => _id;
        set
        {
            if (_id == value)
            {
                return;
            }

            _id = value;
            OnPropertyChanged();
        }
    }

    private string _name;

    public string Name
    {
        get => _name;
        set
        {
            // Ordinal comparison, so names that differ only in letter case count as a change and
            // raise a notification.
            if (string.Equals(_name, value, StringComparison.Ordinal))
            {
                return;
            }

            _name = value;
            OnPropertyChanged();
        }
    }

    private bool _isPublic;

    public bool IsPublic
    {
        get => _isPublic;
        set
        {
            if (_isPublic == value)
            {
                return;
            }

            _isPublic = value;
            OnPropertyChanged();
        }
    }
}
