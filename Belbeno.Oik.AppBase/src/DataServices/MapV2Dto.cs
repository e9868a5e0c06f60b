/*
 * Map view state with the centre latitude and longitude as doubles and an int zoom.
 */
namespace AppBaseNs.DataServices
{
    public class MapV2Dto
    {
        public double CenterLatitude { get; set; }

        public double CenterLongitude { get; set; }

        public int Zoom { get; set; }
    }
}
