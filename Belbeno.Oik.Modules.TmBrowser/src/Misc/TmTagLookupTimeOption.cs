/*
 * Checkable lookup entry pairing an optional TmTagFilterTimeOption with a display name;
 * CreateCollection returns three choices, a null option followed by After and Before.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Belbeno.Oik.Tm.Interfaces;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.TmBrowser.Misc;

public class TmTagLookupTimeOption(TmTagFilterTimeOption? option, string name) : PropertyChangedBase
{
    bool isChecked = false;

    public TmTagFilterTimeOption? Option { get; } = option;
    public string Name { get; } = name;
    public bool IsChecked
    {
        get => isChecked;
        set
        {
            // Unchanged values return early, so no redundant PropertyChanged is raised.
            if (isChecked == value)
                return;
            isChecked = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsChecked)));
        }
    }
    /// <summary>
    /// Each call builds new, unchecked entries.
    /// </summary>
    public static IEnumerable<TmTagLookupTimeOption> CreateCollection()
    {
        return [
            new TmTagLookupTimeOption(null, "Любое"),
            new TmTagLookupTimeOption(TmTagFilterTimeOption.After, "Позднее чем"),
            new TmTagLookupTimeOption(TmTagFilterTimeOption.Before, "Ранее чем"),
        ];
    }
}
