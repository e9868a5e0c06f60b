/*
 * Picks sampling steps, axis label formats and intervals, zoom limits, step labels and series
 * colours for charts from the length of the shown time range. GetActualStep divides the range in
 * seconds by a dot budget and rounds up to a graduation step through GetRange;
 * ChartLegacyMode.ResolveDataMode compares that step with averageStepMin to choose cut data or
 * averages. The step dictionaries feed GetStepNames, and GetStepText turns seconds back into
 * labels of the same form. All state is static, and the dot budgets are public mutable fields, so
 * changing them shifts every later step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Chart.Documents.SimpleGraph
{
    /// <summary>
    /// Вычисление графика
    /// </summary>
    public static class ScaleCalculate
    {
        /// <summary>
        /// Live charts get half the points, so their steps come out coarser for the same range.
        /// </summary>
        public static int maxDotsPerChart = 2400;
        public static int maxDotsPerChartLive = 1200;

        public const int stepInstant = 1;
        /// <summary>
        /// Used three ways: as the smallest averaging step, as the seconds-per-minute divisor in
        /// GetStepText, and as the minimum minutes in GetMaxZoom.
        /// </summary>
        public const int averageStepMin = 60;
        public const int numberFractions = 1;
        public const string DefaultFormat = "dd MMM HH:mm:ss";

        public static readonly Dictionary<string, int> customStepsFull = new()
        {
            { "Авто", 0 }, { "1 с", 1 }, { "15 с", 15 }, { "30 с", 30 }, { "1 мин", 60 }, { "5 мин", 5 * 60 }, { "30 мин", 30 * 60 }, { "1 ч", 3600 }, { "3 ч", 3 * 3600 },
        };
        public static readonly Dictionary<string, int> customStepsSmallRange = new()
        {
            { "Авто", 0 }, { "1 с", 1 }, { "15 с", 15 }, { "30 с", 30 }, { "1 мин", 60 },
        };
        public static readonly Dictionary<string, int> customStepsMediumRange = new()
        {
            { "Авто", 0 }, { "1 с", 1 }, { "15 с", 15 }, { "30 с", 30 }, { "1 мин", 60 }, { "5 мин", 5 * 60 },
        };
        public static readonly Dictionary<string, int> customStepsLargeRange = new()
        {
            { "Авто", 0 }, { "1 мин", 60 }, { "5 мин", 5 * 60 }, { "30 мин", 30 * 60 }, { "1 ч", 3600 }, { "3 ч", 3 * 3600 }
        };

        private static readonly int[] scaleSeparatorsLabel = { 4 * 60, 24 * 60, 7 * 24 * 60, 35 * 24 * 60, 60 * 24 * 60 };

        private static readonly string[] labelFormats = { "HH:mm:ss", "HH:mm", "dd MMM HH:mm", "dd MMM", "dd.MM.yy" };

        private static readonly int[] graduationStep = { 1, 5, 15, 30, 1 * 60, 10 * 60, 1 * 3600, 3 * 3600 };

        private static readonly int[] graduationStepAverage = { 1 * 60, 10 * 60, 1 * 3600, 3 * 3600 };

        /// <summary>
        /// Returns the first index whose separator is not below value, checking all but the last;
        /// anything larger gets the last index. Example with graduationStep: 36 passes 1, 5, 15, 30
        /// and stops at 60, index 4.
        /// </summary>
        private static int GetRange(float value, int[] scaleSeparators)
        {
            for (var i = 0; i < scaleSeparators.Count() - 1; i++)
            {
                if (value <= scaleSeparators[i])
                    return i;
            }

            return scaleSeparators.Count() - 1;
        }

        /// <summary>
        /// Получить формат метки графика
        /// </summary>
        /// <param name="numberOfMinutes">Количество минут на таймлайне</param>
        public static string GetLabelFormat(int numberOfMinutes)
        {
            const int oneDay = 24 * 60;

            switch (numberOfMinutes)
            {
                case <= 18:
                    return "HH:mm:ss";
                case > 18 and <= 6 * 60:
                    return "HH:mm";
                case > 6 * 60 and <= oneDay * 6:
                    return "dd MMM HH:mm";
                case > oneDay * 6 and <= oneDay * 60:
                    return "dd MMM";
                case > oneDay * 60:
                    return "dd.MM.yy";
            }

            return DefaultFormat;
        }

        /// <summary>
        /// Получить интервал метки графика
        /// </summary>
        /// <param name="numberOfMinutes">Количество минут на таймлайне</param>
        public static int GetLabelInterval(int numberOfMinutes)
        {
            const int oneDay = 24 * 60;

            // Only spans over 6 hours up to 6 days (3) and over 24 up to 60 days (2) get an
            // interval above 1; everything else, negative input included, gets 1.
            switch (numberOfMinutes)
            {
                case <= 6 * 60:
                    return 1;
                case > 6 * 60 and <= oneDay * 6:
                    return 3;
                case > oneDay * 6 and <= oneDay * 24:
                    return 1;
                case > oneDay * 24 and <= oneDay * 60:
                    return 2;
            }

            return 1;
        }

        /// <summary>
        /// Максимальное значение графика
        /// </summary>
        /// <param name="numberOfMinutes">Количество минут на таймлайне</param>
        public static System.Windows.Size GetMaxZoom(int numberOfMinutes)
        {
            var totalMinutes = numberOfMinutes;
            // The range is raised to at least 60 minutes, divided by 5 in integers and capped at
            // 400: 30 min gives 12, a day 288, 3000 min 400.
            if (numberOfMinutes < averageStepMin) totalMinutes = averageStepMin;
            var maxX = Math.Min(totalMinutes / 5, 400);
            var maxY = 1;

            return new System.Windows.Size(maxX, maxY);
        }

        /// <summary>
        /// Получить шаг по количеству секунд на таймлайне
        /// </summary>
        /// <param name="numberOfSeconds">Количество секунд на таймлайне</param>
        /// <param name="liveMode">Режим реального времени</param>
        /// <param name="averageMode">Средний режим</param>
        public static int GetActualStep(int numberOfSeconds, bool liveMode, bool averageMode = false)
        {
            var stepArray = averageMode ? graduationStepAverage : graduationStep;
            // One day (86400 s) gives 36, hence step 60; live mode gives 72, hence 600. Zero or
            // negative ranges give step 1. Without averaging, ranges up to 72000 s give a step
            // below 60, which ResolveDataMode treats as cut data.
            var range = GetRange((float)numberOfSeconds / (liveMode ? maxDotsPerChartLive : maxDotsPerChart), stepArray);
            return stepArray[range];
        }

        /// <summary>
        /// Получить текст шага по количеству секунд на таймлайне
        /// </summary>
        /// <param name="numberOfSeconds">Количество секунд на таймлайне</param>
        public static string GetStepText(int numberOfSeconds)
        {
            if (numberOfSeconds < averageStepMin)
                return $"{numberOfSeconds} с";

            // Division truncates: 90 gives "1 мин" and 5400 gives "1 ч".
            return numberOfSeconds < 3600 ? $"{numberOfSeconds / averageStepMin} мин" : $"{numberOfSeconds / 3600} ч";
        }

        /// <summary>
        /// Получить все таймлайны
        /// </summary>
        /// <param name="timeSpan">Временной интервал для выборки</param>
        /// <param name="averageMode">Средний режим</param>
        public static IEnumerable<string> GetStepNames(TimeSpan timeSpan, bool averageMode)
        {
            // Up to 3 hours uses the small set, up to 48 the medium, longer the large. Average
            // mode drops steps under 60 s but keeps the 0 entry, so a 2-hour span yields "Авто"
            // and "1 мин".
            var pack = timeSpan.TotalHours switch
            {
                <= 3 => customStepsSmallRange,
                <= 48 => customStepsMediumRange,
                _ => customStepsLargeRange
            };

            return pack
                .Where(step => step.Value == 0 || !averageMode || step.Value >= averageStepMin)
                .Select(step => step.Key);
        }

        #region Цвета

        /// <summary>
        /// Parsed once when the class is first used; colorsSeries holds eleven entries, indexes 0
        /// to 10.
        /// </summary>
        public static readonly Color baseColor = (Color)ColorConverter.ConvertFromString("#06aed5")!;

        public static readonly Color[] colorsSeries =
        {
            (Color)ColorConverter.ConvertFromString("#00B900")!,
            (Color)ColorConverter.ConvertFromString("#d5ae06")!,
            (Color)ColorConverter.ConvertFromString("#B87ACC")!,
            (Color)ColorConverter.ConvertFromString("#FF9980")!,
            (Color)ColorConverter.ConvertFromString("#B8876E")!,
            (Color)ColorConverter.ConvertFromString("#808080")!,
            (Color)ColorConverter.ConvertFromString("#C2B3FF")!,
            (Color)ColorConverter.ConvertFromString("#94D494")!,
            (Color)ColorConverter.ConvertFromString("#DBCE91")!,
            (Color)ColorConverter.ConvertFromString("#E6C773")!,
            (Color)ColorConverter.ConvertFromString("#C0D194")!
        };

        #endregion Цвета

    }
}
