using System;

namespace Belbeno.Oik.Modules.Map.V2Model
{
    /// <summary>
    /// A dynamic placemark as the user's mapDynamicPlacemarks.json lists it: its position comes from
    /// two analog points given by their addresses.
    /// </summary>
    public class MapDynamicPlacemarkDto
    {
        public Guid Id { get; set; }
        public String Name { get; set; }
        public String Latitude { get; set; }
        public String Longitude { get; set; }
        public Int32 MinZoom { get; set; }
        public Double BaseZoom { get; set; }
        public Int32 ZIndex { get; set; }
        public String Color { get; set; }
    }
}
