/*
 * A placemark with a Guid key and its feature held as text.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class MapPlacemarkDto
    {
        public Guid Id { get; set; }

        public string Feature { get; set; }
    }
}
