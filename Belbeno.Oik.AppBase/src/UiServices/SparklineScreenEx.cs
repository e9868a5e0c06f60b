/*
 * Loads an analog tag's properties through the data API and passes its technical parameters, a
 * name-and-unit caption and its micro-series points to the base sparkline. UpdatePoints uses the
 * TmAnalog set by a successful UpdateParameters call.
 */
namespace AppBaseNs.UiServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

public class SparklineScreenEx(IOikDataApi api) : SparklineScreen(AppearanceType.Widget)
{
    private readonly IOikDataApi _api = api;
    public TmAnalog TmAnalog { get; private set; }

    public async Task<bool> UpdateParameters(TmaStruct tmaStruct)
    {
        if (tmaStruct.Type != TmaType.Analog)
            return false;

        TmAnalog = new TmAnalog(tmaStruct.Ch, tmaStruct.Rtu, tmaStruct.Point);
        await _api.UpdateTagPropertiesAndClassData(TmAnalog);
        UpdateParameters(TmAnalog.TechParameters, $"{TmAnalog.Name}, {TmAnalog.Unit}");
        return true;
    }

    public async Task UpdatePoints()
    {
        var series = await _api.GetAnalogsMicroSeries([TmAnalog]);
        // With no series this yields null points; otherwise the first series is reversed before it
        // is drawn.
        var points = series?.FirstOrDefault()?.Reverse().ToArray();
        UpdatePoints(points);
    }
}
