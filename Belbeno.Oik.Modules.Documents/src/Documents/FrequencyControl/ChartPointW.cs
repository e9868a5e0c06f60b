/*
 * Immutable time and value pair for one chart point; both are set only in the constructor.
 */
using System;

using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Documents.Documents.FrequencyControl
{
    public class ChartPointW : PropertyChangedBase
    {
        public DateTime Time { get; }
        public float Value { get; }

        public ChartPointW(DateTime time, float value)
        {
            Time = time;
            Value = value;
        }
    }
}
