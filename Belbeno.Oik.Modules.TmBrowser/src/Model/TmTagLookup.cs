/*
 * Builds option rows for tag filter forms. Each row pairs a value with a display name and a
 * checkable IsChecked flag that raises change notification. Class lists come from the data
 * context's status or analog class dictionaries, behind a leading -1 'not specified' row. The time
 * and archive state lists are fixed arrays whose first row holds null, meaning 'any'.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.Model
{
    /// <summary>
    /// Класс для вывода на табличную форму списка классов ТС для фильтрации выборки
    /// </summary>
    public class TmTagLookupClass : Tin.Core.ModelBase
    {
        #region Public properties

        public int Id { get; }

        public string Name { get; }

        /// <summary>
        /// Change notification fires only on a real change, so setting the same value again does
        /// nothing.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Fields

        private bool _isChecked;

        #endregion

        public TmTagLookupClass(int id, string name)
        {
            Name = name;
            Id = id;
        }

        #region Static methods

        /// <summary>
        /// Row -1 ('not specified') comes first, then one row per entry of TmStatusesClasses, with
        /// Id and Name taken from each entry's Value. The sequence is lazy: each enumeration builds
        /// new instances, so callers must materialize it before IsChecked values can be kept.
        /// </summary>
        public static IEnumerable<TmTagLookupClass> CreateCollectionForTmStatus(IInfrastructure infr) =>
            new[] { new TmTagLookupClass(-1, "<не указан>") }
            .Concat(infr.DataContext.TmStatusesClasses.Select(cl => new TmTagLookupClass(cl.Value.Id, cl.Value.Name)));

        /// <summary>
        /// Same shape and the same lazy behaviour as CreateCollectionForTmStatus, but over
        /// TmAnalogsClasses.
        /// </summary>
        public static IEnumerable<TmTagLookupClass> CreateCollectionForTmAnalog(IInfrastructure infr) =>
            new[] { new TmTagLookupClass(-1, "<не указан>") }
            .Concat(infr.DataContext.TmAnalogsClasses.Select(cl => new TmTagLookupClass(cl.Value.Id, cl.Value.Name)));

        #endregion
    }

    /// <summary>
    /// Класс для вывода на форму списка вариантов параметра "время суток"
    /// </summary>
    public class TmTagLookupTimeOption : Tin.Core.ModelBase
    {
        #region Public properties

        /// <summary>
        /// Null means no time restriction ('Any'); otherwise the value is Later or Earlier.
        /// </summary>
        public TmTagFilterTimeOption? Option { get; }

        public string Name { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Fields

        private bool _isChecked;

        #endregion

        public TmTagLookupTimeOption(TmTagFilterTimeOption? option, string name)
        {
            Name = name;
            Option = option;
        }

        #region Static methods

        /// <summary>
        /// A new array on every call, so checked states are never shared between forms.
        /// </summary>
        public static IEnumerable<TmTagLookupTimeOption> CreateCollection() => new[]
        {
            new TmTagLookupTimeOption(null, "Любое"),
            new TmTagLookupTimeOption(TmTagFilterTimeOption.Later, "Позднее чем"),
            new TmTagLookupTimeOption(TmTagFilterTimeOption.Earlier, "Ранее чем"),
        };

        #endregion
    }

    /// <summary>
    /// Класс для вывода на форму списка состояний в архивном сигнале
    /// </summary>
    public class TmStatusLookupS2Status : Tin.Core.ModelBase
    {
        #region Public properties

        /// <summary>
        /// Null means any state; the codes are those listed in CreateCollection: 0 break, 1 off, 2
        /// on, 3 fault.
        /// </summary>
        public int? S2Status { get; }

        public string Name { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Fields

        private bool _isChecked;

        #endregion

        public TmStatusLookupS2Status(int? s2Status, string name)
        {
            Name = name;
            S2Status = s2Status;
        }

        #region Static methods

        /// <summary>
        /// Rows are in display order, not numeric order: any, off (1), on (2), break (0), fault
        /// (3).
        /// </summary>
        public static IEnumerable<TmStatusLookupS2Status> CreateCollection() => new[]
        {
            new TmStatusLookupS2Status(null, "Любое"),
            new TmStatusLookupS2Status(1, "Отключен"),
            new TmStatusLookupS2Status(2, "Включен"),
            new TmStatusLookupS2Status(0, "Обрыв"),
            new TmStatusLookupS2Status(3, "Неисправность"),
        };

        #endregion
    }
}
