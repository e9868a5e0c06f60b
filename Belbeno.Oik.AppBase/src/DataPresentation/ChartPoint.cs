/*
 * Immutable time and value sample for charts, set once in the constructor.
 */
using System;
using Caliburn.Micro;

namespace AppBaseNs.DataPresentation;

public class ChartPoint : PropertyChangedBase
{
    public DateTime Time { get; }

    public double Value { get; }

    public ChartPoint(DateTime time, double value)
    {
        Time = time;
        Value = value;
    }
}
