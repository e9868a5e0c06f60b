/*
 * A Telerik tiled provider using a Mercator projection, serving a single map source registered
 * under the key "1".
 */
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.V2Model;

    public class MapV2Provider : TiledProvider
    {
        public override ISpatialReference SpatialReference { get; } = new MercatorProjection();

        public MapV2Provider(IMapSource source)
        {
            MapSources.Add("1", source);
        }
    }
