/*
 * Tiled map provider that uses one shared Mercator projection and keeps its tile sources in
 * MapSources, keyed by each source's UniqueId.
 */
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Misc;

public class MapProvider : TiledProvider
{
	private readonly MercatorProjection _projection = new();

	public MapProvider()
	{
	}

	public override ISpatialReference SpatialReference
	{
		get
		{
			return _projection;
		}
	}

	/// <summary>
	/// Returns the created source so the caller can keep working with it.
	/// </summary>
	public MapSource AddSource(int sourceId, string tileUrlFormat, int maxZoomLevel = 18)
	{
		var source = new MapSource(sourceId, tileUrlFormat, maxZoomLevel);
		MapSources.Add(source.UniqueId, source);
		
		return source;
	}

	public void AddSource(IMapSource source)
	{
		MapSources.Add(source.UniqueId, source);
	}
}
