/*
 * Builds read-only chart limits from analog technical parameters, and the private constructor
 * leaves Create as the only way to get an instance.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataPresentation;

public class ChartParameters
{
    #region public properties

    public float? Min { get; private set; }

    public float? Max { get; private set; }

    public float? Nominal { get; private set; }

    public float? MinAlarm { get; private set; }

    public float? MinWarning { get; private set; }

    public float? MaxWarning { get; private set; }

    public float? MaxAlarm { get; private set; }

    #endregion

    private ChartParameters() { }

    public static ChartParameters? Create(TmAnalogTechParameters? analogTechParameters)
    {
        // A null input yields null rather than an instance with every limit empty.
        if (analogTechParameters == null)
        {
            return null;
        }

        var chartParameters = new ChartParameters()
        {
            Min = analogTechParameters.Min,
            Max = analogTechParameters.Max,
            Nominal = analogTechParameters.Nominal
        };

        // The four alarm and warning bounds are copied only when HasAlarm is set, otherwise they
        // stay null, while Min, Max and Nominal are always copied.
        if (analogTechParameters.HasAlarm)
        {
            chartParameters.MinAlarm = analogTechParameters.MinAlarm;
            chartParameters.MinWarning = analogTechParameters.MinWarning;
            chartParameters.MaxWarning = analogTechParameters.MaxWarning;
            chartParameters.MaxAlarm = analogTechParameters.MaxAlarm;
        }

        return chartParameters;
    }
}
