/*
 * Checkable lookup entry pairing a TmFlags value with a display name; two factories build the flag
 * choices for status tags and for analog tags, each call producing new, unchecked entries.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Belbeno.Oik.Tm.Interfaces;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.TmBrowser.Misc;

public class TmTagLookupFlag(TmFlags flag, string name) : PropertyChangedBase
{
    bool isChecked = false;

    /// <summary>
    /// Read-only, so an entry's flag and name are fixed at construction and only IsChecked changes.
    /// </summary>
    public TmFlags Flag { get; } = flag;
    public string Name { get; } = name;
    public bool IsChecked
    {
        get => isChecked;
        set
        {
            // Equal-value sets return early, so bindings see PropertyChanged only on a real
            // change.
            if (isChecked == value)
                return;
            isChecked = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsChecked)));
        }
    }

    public static IEnumerable<TmTagLookupFlag> CreateCollectionForTmStatus()
    {
        // Nine flags; the first six and UnAck also appear in the analog list, while ApsManual and
        // SouceCommand appear only here.
        return [
            new TmTagLookupFlag(TmFlags.NotActual, "Неактуальное значение (NT)"),
            new TmTagLookupFlag(TmFlags.Invalid, "Недействительное значение (IV)"),
            new TmTagLookupFlag(TmFlags.Reserve, "Взят с резерва"),
            new TmTagLookupFlag(TmFlags.RangeOutage, "Несоответствие норм. режиму"),
            new TmTagLookupFlag(TmFlags.Blocked, "Заблокировано оператором"),
            new TmTagLookupFlag(TmFlags.Manual, "Установлено вручную"),
            new TmTagLookupFlag(TmFlags.ApsManual, "АПС"),
            new TmTagLookupFlag(TmFlags.SouceCommand, "Есть источники ТУ"),
            new TmTagLookupFlag(TmFlags.UnAck, "Неквитирован")
        ];
    }

    public static IEnumerable<TmTagLookupFlag> CreateCollectionForTmAnalog()
    {
        // Twelve flags: the four threshold-state flags and AnalogSourceCommand take the place of
        // the status-only ones, and UnAck is last in both lists.
        return [
            new TmTagLookupFlag(TmFlags.NotActual, "Неактуальное значение (NT)"),
            new TmTagLookupFlag(TmFlags.Invalid, "Недействительное значение (IV)"),
            new TmTagLookupFlag(TmFlags.Reserve, "Взят с резерва"),
            new TmTagLookupFlag(TmFlags.RangeOutage, "Несоответствие норм. режиму"),
            new TmTagLookupFlag(TmFlags.Blocked, "Заблокировано оператором"),
            new TmTagLookupFlag(TmFlags.Manual, "Установлено вручную"),
            new TmTagLookupFlag(TmFlags.AlarmHighState, "Активна уставка ОС"),
            new TmTagLookupFlag(TmFlags.WarningHighState, "Активна уставка ПС2"),
            new TmTagLookupFlag(TmFlags.WarningLowState, "Активна уставка ПС1"),
            new TmTagLookupFlag(TmFlags.AlarmLowState, "Активна уставка АС"),
            new TmTagLookupFlag(TmFlags.AnalogSourceCommand, "Есть источники ТУ"),
            new TmTagLookupFlag(TmFlags.UnAck, "Неквитирован")
        ];
    }
}
