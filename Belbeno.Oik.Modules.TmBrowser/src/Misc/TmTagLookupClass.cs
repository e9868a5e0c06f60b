/*
 * Checkable lookup entry pairing a tag class id with a name; the factories build choice lists for
 * status or analog tags from the data context's class dictionaries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Belbeno.Oik.Tm.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Misc;

public class TmTagLookupClass(int id, string name) : PropertyChangedBase
{
    bool isChecked = false;

    public int Id { get; } = id;
    public string Name { get; } = name;
    public bool IsChecked
    {
        get => isChecked;
        set
        {
            if (isChecked == value)
                return;
            isChecked = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsChecked)));
        }
    }

    public static IEnumerable<TmTagLookupClass> CreateCollectionForTmStatus(IInfrastructure infr)
    {
        // The id -1 entry comes first, then one entry per dictionary value; the result is lazy, so
        // the dictionary is read and new entries are made on each enumeration.
        return new[] { new TmTagLookupClass(-1, "<не указан>") }
            .Concat(infr.DataContext.TmStatusesClasses.Select(cl => new TmTagLookupClass(cl.Value.Id, cl.Value.Name)));
    }

    public static IEnumerable<TmTagLookupClass> CreateCollectionForTmAnalog(IInfrastructure infr)
    {
        // Same shape as the status list, drawn from the analog classes.
        return new[] { new TmTagLookupClass(-1, "<не указан>") }
            .Concat(infr.DataContext.TmAnalogsClasses.Select(cl => new TmTagLookupClass(cl.Value.Id, cl.Value.Name)));
    }
}
