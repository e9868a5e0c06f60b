/*
 * Turns analog retro samples into chart points and drops each sample marked unreliable; null or
 * empty input gives an empty array, other input a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;


namespace AppBaseNs.DataPresentation;

public static class ChartPointUtil
{
    public static IReadOnlyCollection<ChartPoint> CreateFromITmAnalogRetro(IReadOnlyCollection<ITmAnalogRetro>? points)
    {
        if (points.IsNullOrEmpty())
        {
            return Array.Empty<ChartPoint>();
        }

        return points
            .Where(p => !p.IsUnreliable)
            .Select(p => new ChartPoint(p.Time, p.Value))
            .ToList();
    }
}
