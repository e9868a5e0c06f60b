/*
 * Checkable lookup entry pairing an optional S2 status code with a display name, raising change
 * notification when IsChecked changes; CreateCollection builds the fixed choice list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.TmBrowser.Misc;

public class TmStatusLookupS2Status(int? s2Status, string name) : PropertyChangedBase
{
    bool isChecked = false;

    public int? S2Status { get; } = s2Status;
    public string Name { get; } = name;
    public bool IsChecked
    {
        get => isChecked;
        set
        {
            // Setting the same state returns early and raises no PropertyChanged.
            if (isChecked == value)
                return;
            isChecked = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsChecked)));
        }
    }

    public static IEnumerable<TmStatusLookupS2Status> CreateCollection()
    {
        // The null entry comes first; each call builds new unchecked entries, so lists never share
        // check marks.
        return [
            new TmStatusLookupS2Status(null, "Любое"),
            new TmStatusLookupS2Status(1, "Отключен"),
            new TmStatusLookupS2Status(2, "Включен"),
            new TmStatusLookupS2Status(0, "Обрыв"),
            new TmStatusLookupS2Status(3, "Неисправность"),
        ];
    }
}
