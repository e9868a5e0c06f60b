/*
 * Pairs a TmFlags value with a display label and a checkable state, and builds two preset lists of
 * such entries: one for status tags and one for analog tags. IsChecked notifies only on a real
 * change, so a bound checkbox list can track which flags the user picked. Each factory call
 * creates new, unchecked instances, so ticks in one list never show up in another.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Model
{
    public class TmTagLookupFlag: Tin.Core.ModelBase
    {
        /// <summary>
        /// Every entry starts unchecked, whichever factory made it.
        /// </summary>
        private bool isChecked = false;

        public TmFlags Flag { get; }
        public string Name { get; }
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if(isChecked == value) return;
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Flag and Name are fixed at construction; only IsChecked can change later.
        /// </summary>
        public TmTagLookupFlag(TmFlags flag, string name)
        {
            Flag = flag;
            Name = name;
        }

        /// <summary>
        /// Nine entries: the six quality flags shared with the analog list, then Automatik,
        /// TuSourcesExist and NotConfirmed, in the order a bound list shows them.
        /// </summary>
        public static IEnumerable<TmTagLookupFlag> CreateCollectionForTmStatus()
        {
            var result = new List<TmTagLookupFlag>();
            result.Add(new(TmFlags.NoActual, "Неактуальное значение (NT)"));
            result.Add(new(TmFlags.Invalid, "Недействительное значение (IV)"));
            result.Add(new(TmFlags.Reserved, "Взят с резерва"));
            result.Add(new(TmFlags.NormValueMismatch, "Несоответствие норм. режиму"));
            result.Add(new(TmFlags.Blocked, "Заблокировано оператором"));
            result.Add(new(TmFlags.ManualUpdate, "Установлено вручную"));
            result.Add(new(TmFlags.Automatik, "АПС"));
            result.Add(new(TmFlags.TuSourcesExist, "Есть источники ТУ"));
            result.Add(new(TmFlags.NotConfirmed, "Неквитирован"));
            return result;
        }

        /// <summary>
        /// Twelve entries: the same six leading flags, four setpoint flags, then Automatik and
        /// NotConfirmed. There is no TuSourcesExist entry here.
        /// </summary>
        public static IEnumerable<TmTagLookupFlag> CreateCollectionForTmAnalog()
        {
            var result = new List<TmTagLookupFlag>();
            result.Add(new(TmFlags.NoActual, "Неактуальное значение (NT)"));
            result.Add(new(TmFlags.Invalid, "Недействительное значение (IV)"));
            result.Add(new(TmFlags.Reserved, "Взят с резерва"));
            result.Add(new(TmFlags.NormValueMismatch, "Несоответствие норм. режиму"));
            result.Add(new(TmFlags.Blocked, "Заблокировано оператором"));
            result.Add(new(TmFlags.ManualUpdate, "Установлено вручную"));
            result.Add(new(TmFlags.StatementActiveOS, "Активна уставка ОС"));
            result.Add(new(TmFlags.StatementActivePS2, "Активна уставка ПС2"));
            result.Add(new(TmFlags.StatementActivePS1, "Активна уставка ПС1"));
            result.Add(new(TmFlags.StatementActiveAS, "Активна уставка АС"));
            result.Add(new(TmFlags.Automatik, "Есть источники ТУ"));
            result.Add(new(TmFlags.NotConfirmed, "Неквитирован"));
            return result;
        }
    }
}
