/*
 * Formats a latitude or longitude as invariant-culture text with five decimals, so 55.1234567
 * becomes "55.12346".
 */
using System.Globalization;

namespace Belbeno.Oik.Modules.Map.Util;

    public static class MapExtensions
    {
        public static string ToCoordString(this double latitudeOrLongitude) =>
            latitudeOrLongitude.ToString("F5", CultureInfo.InvariantCulture);
    }
