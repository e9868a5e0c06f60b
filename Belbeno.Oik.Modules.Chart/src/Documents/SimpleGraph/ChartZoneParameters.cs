/*
 * Turns an analog signal's limit settings into five horizontal chart bands (upper alarm, upper
 * warning, normal, lower warning, lower alarm) plus axis bounds. The constructor does all the work
 * once: it asks ChartParameters.Create for the limits, and if that gives null it leaves every band
 * invalid and both axis bounds null. Each band is valid only when its own defining value is set,
 * and a band side with no limit falls back to float.MaxValue or float.MinValue. ChartZone is a
 * change-notifying holder whose setters raise PropertyChanged only when the value really changes;
 * Visible is never set here and stays false.
 */
using AppBaseNs.DataPresentation;
using Caliburn.Micro;
using System.Collections.Generic;
using System.ComponentModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Chart.Documents.SimpleGraph;

/// <summary>
/// Параметры зон тренда
/// </summary>
public class ChartZoneParameters
{
    /// <summary>
    /// Параметры зон графика
    /// </summary>
    /// <param name="analogTechParameters">Параметры сигнала</param>
    public ChartZoneParameters(TmAnalogTechParameters? analogTechParameters)
    {
        // A null result here is the only case that makes the whole set invalid; the early return
        // then keeps all five bands at their constructed IsValid false.
        var param = ChartParameters.Create(analogTechParameters);
        IsZoneValid = param != null;

        if (!IsZoneValid)
            return;
        
        MinAxis = param.Min;
        MaxAxis = param.Max;
        
        RedTop.IsValid = param.MaxAlarm != null;
        if (RedTop.IsValid)
        {
            // The upper red band runs from float.MaxValue down to MaxAlarm, so here From holds the
            // upper edge, while YellowTop and YellowLow put the warning limit in From.
            RedTop.From = float.MaxValue;
            RedTop.To = param.MaxAlarm!.Value;
            RedTop.Line = param.MaxAlarm!.Value;
        }

        YellowTop.IsValid = param.MaxWarning != null;
        if (YellowTop.IsValid)
        {
            YellowTop.From = param.MaxWarning!.Value;
            // With no alarm limit the band stays open upward: MaxWarning 80 and MaxAlarm null give
            // From 80, To float.MaxValue.
            YellowTop.To = param.MaxAlarm ?? float.MaxValue;
            YellowTop.Line = param.MaxWarning!.Value;
        }

        Green.IsValid = param.Nominal != null;
        if (Green.IsValid)
        {
            // Green's validity depends only on Nominal; its edges come from the nearest inner
            // limits. Example: MaxWarning null, MaxAlarm 100, MinWarning 10 give From 100, To 10.
            // With no limits at all both edges are NaN and only Line carries a value.
            var validZone = param.MaxWarning != null || param.MaxAlarm != null || param.MinWarning != null || param.MinAlarm != null;
            Green.From = validZone ? param.MaxWarning ?? param.MaxAlarm ?? float.MaxValue : float.NaN;
            Green.To = validZone ? param.MinWarning ?? param.MinAlarm  ?? float.MinValue : float.NaN;
            Green.Line = param.Nominal!.Value;
        }

        YellowLow.IsValid = param.MinWarning != null;
        if (YellowLow.IsValid)
        {
            YellowLow.From = param.MinWarning!.Value;
            // Mirrors YellowTop: MinWarning 20 with no MinAlarm gives From 20, To float.MinValue.
            YellowLow.To = param.MinAlarm ?? float.MinValue;
            YellowLow.Line = param.MinWarning!.Value;
        }

        RedLow.IsValid = param.MinAlarm != null;
        if (RedLow.IsValid)
        {
            // Mirrors RedTop: From is the open edge float.MinValue and To the alarm limit.
            RedLow.From = float.MinValue;
            RedLow.To = param.MinAlarm!.Value;
            RedLow.Line = param.MinAlarm!.Value;
        }
    }

    #region Параметры

    /// <summary>
    /// Зоны мониторинга
    /// </summary>
    public IEnumerable<ChartZone> AllZones => new[] { RedTop, YellowTop, Green, YellowLow, RedLow };

    /// <summary>
    /// Красная зона верха
    /// </summary>
    public ChartZone RedTop { get; } = new(false);

    /// <summary>
    /// Желтая зона верха
    /// </summary>
    public ChartZone YellowTop { get; } = new(false);

    /// <summary>
    /// Зеленая зона
    /// </summary>
    public ChartZone Green { get; } = new(false);

    /// <summary>
    /// Желтая зона низа
    /// </summary>
    public ChartZone YellowLow { get; } = new(false);

    /// <summary>
    /// Красная зона низа
    /// </summary>
    public ChartZone RedLow { get; } = new(false);

    /// <summary>
    /// Минимальное значение оси
    /// </summary>
    public float? MinAxis { get; }

    /// <summary>
    /// Максимальное значение оси
    /// </summary>
    public float? MaxAxis { get; }

    /// <summary>
    /// Зоны есть и сигнал уставки корректный
    /// </summary>
    public bool IsZoneValid { get; }

    #endregion Параметры

    #region Вложенные классы

    /// <summary>
    /// Зоны графика
    /// </summary>
    public class ChartZone : PropertyChangedBase
    {
        #region Поля

        private bool visible;
        private bool isValid;
        private float? from;
        private float? to;
        private float? line;

        #endregion Поля

        #region Конструктор

        /// <summary>
        /// Конструктор
        /// </summary>
        public ChartZone(bool isValid)
        {
            // Goes through the setter; since the field already starts false, new(false) raises no
            // event.
            IsValid = isValid;
        }

        #endregion Конструктор

        #region Свойства

        /// <summary>
        /// Зона видима
        /// </summary>
        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                    return;

                visible = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Visible)));
            }
        }

        /// <summary>
        /// Зона действительна
        /// </summary>
        public bool IsValid
        {
            get => isValid;
            set
            {
                if (isValid == value)
                    return;

                isValid = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsValid)));
            }
        }

        /// <summary>
        /// Нижняя граница зоны
        /// </summary>
        public float? From
        {
            get => @from;
            set
            {
                // object.Equals is used rather than == so that null equals null and NaN equals
                // NaN; re-assigning Green's NaN edges raises no event, whereas == would report a
                // change every time.
                if (Equals(@from, value))
                    return;

                @from = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(From)));
            }
        }

        /// <summary>
        /// Верхняя граница зоны
        /// </summary>
        public float? To
        {
            get => to;
            set
            {
                if (Equals(to, value))
                    return;

                to = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(To)));
            }
        }

        /// <summary>
        /// Черта для графика
        /// </summary>
        public float? Line
        {
            get => line;
            set
            {
                if (Equals(line, value))
                    return;

                line = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Line)));
            }
        }

        #endregion Свойства

    }

    #endregion Вложенные классы
}
