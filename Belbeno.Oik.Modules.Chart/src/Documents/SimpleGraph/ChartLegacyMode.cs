using System;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Chart.Documents.SimpleGraph
{
    /// <summary>
    /// Старые константы, которые продолжают жить в активном коде графиков.
    /// </summary>
    public static class ChartLegacyMode
    {
        /// <summary>
        /// Same text as the "1 с" key in the ScaleCalculate step tables, so it can be used as a
        /// lookup key there.
        /// </summary>
        public const string SlicesStepName = "1 с";

        /// <summary>
        /// Источник графика предназначен для работы со срезами.
        /// </summary>
        public static bool IsSlicesSource(ChartSourceType? source)
        {
            return source == ChartSourceType.DbCrews;
        }

        /// <summary>
        /// Нормализует тип источника с учетом возможности работы с БДИ.
        /// </summary>
        public static ChartSourceType NormalizeSource(ChartSourceType source, bool impulseArchiveEnabled)
        {
            // Without the impulse archive every source is forced to DbAverage, slices included.
            if (!impulseArchiveEnabled)
                return ChartSourceType.DbAverage;

            // With the impulse archive, a slices source is redirected to DbImpulse; other sources
            // pass through unchanged.
            return IsSlicesSource(source)
                ? ChartSourceType.DbImpulse
                : source;
        }

        /// <summary>
        /// Определяет режим данных для графика.
        /// </summary>
        public static ChartDataMode ResolveDataMode(ChartContext context, TimeSpan span)
        {
            // An explicit mode on the context wins over every rule below; the order of the
            // remaining checks sets their priority.
            if (context.DataMode is { } mode)
                return mode;
            
            if (IsSlicesSource(context.ChartSourceType))
                return ChartDataMode.CutData;

            if (context.IsInstantValuesMode == true)
                return ChartDataMode.InstantValues;
            
            // Live views without an explicit or instant mode always get slices, whatever the span.
            if (context.LiveMode)
                return ChartDataMode.CutData;

            // Example: a 1-day span is 86400 s; 86400 / 2400 = 36, which gives step 60, not below
            // averageStepMin, so AverageValues. A 1-hour span gives 1.5, step 5, so CutData.
            var newStep = ScaleCalculate.GetActualStep((int)span.TotalSeconds, liveMode: false);

            return
                newStep < ScaleCalculate.averageStepMin
                ? ChartDataMode.CutData
                : ChartDataMode.AverageValues;
        }
    }
}
