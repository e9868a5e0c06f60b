/*
 * Search hit that pairs a placemark with the matched text and a relevance score, all fixed by the
 * constructor.
 */
namespace Belbeno.Oik.Modules.Map.V2Model;

    public class MapSearchResult
    {
        public MapPlacemark Placemark { get; }
        public string Text { get; }
        public float Relevance { get; }

        public MapSearchResult(MapPlacemark placemark, string text, float relevance)
        {
            Placemark = placemark;
            Text = text;
            Relevance = relevance;
        }
    }
