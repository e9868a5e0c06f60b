using System;
using System.Globalization;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Misc;

/// <summary>
/// Tile source of a map source row (oik map sources: id and tile URL template with {zoom}, {x} and
/// {y}); its UniqueId is the source id, so the provider keeps one source per row.
/// </summary>
public class MapSource : TiledMapSource
{
	private readonly string _urlTemplate;

	public MapSource(int sourceId, string urlTemplate, int maxZoomLevel = 18) :
		base(1, maxZoomLevel, 256, 256)
	{
		_urlTemplate = urlTemplate;
		UniqueId = sourceId.ToString(CultureInfo.InvariantCulture);
	}

	public override void Initialize()
	{
		RaiseInitializeCompleted();
	}

	protected override Uri GetTile(int tileLevel, int tilePositionX, int tilePositionY)
	{
		return new Uri(_urlTemplate
			.Replace("{zoom}", ConvertTileToZoomLevel(tileLevel).ToString(CultureInfo.InvariantCulture))
			.Replace("{x}", tilePositionX.ToString(CultureInfo.InvariantCulture))
			.Replace("{y}", tilePositionY.ToString(CultureInfo.InvariantCulture)));
	}
}
