/*
 * Answers the Telerik map's virtualization requests with the items to draw for the requested
 * region. It walks the owner's placemarks and skips any whose layer is hidden or whose minimum
 * zoom is above the request's MinZoom. The visual shape is added when its bounds touch the region.
 * The label is checked on its own, against the layer's label visibility and label zoom threshold.
 * The collected list is handed back through CompleteItemsRequest.
 */
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2
{
	public class MapV2PlacemarkVirtualizationSource : IMapItemsVirtualizationSource
	{
		private readonly MapV2DocumentViewModel _owner;

		public MapV2PlacemarkVirtualizationSource(MapV2DocumentViewModel owner)
		{
			_owner = owner;
		}

		public void MapItemsRequest(object sender, MapItemsRequestEventArgs eventArgs)
		{
			var allShapesInBounds = new List<object>();
			var bounds = eventArgs.Region;
			var minZoom = eventArgs.MinZoom;

			foreach (var placemark in _owner.Placemarks)
			{
				if (!placemark.Layer.IsVisible || placemark.Layer.MinZoomLevel > minZoom)
					continue;

				// The centre and two corners are tested, and also whether the shape's bounds overlap
				// the region, so a large shape that covers the region is returned too.
				if (bounds.Contains(placemark.VisualPlacemark.GeoBounds.Center) ||
				    bounds.Contains(placemark.VisualPlacemark.GeoBounds.Northeast) ||
				    bounds.Contains(placemark.VisualPlacemark.GeoBounds.Southwest) ||
				    Overlaps(bounds, placemark.VisualPlacemark.GeoBounds))
				{
					allShapesInBounds.Add(placemark.VisualPlacemark);
				}

				// The label does not depend on the region test, so a label can be returned for a
				// shape that lies outside the region.
				if (placemark.VisualLabel != null && placemark.Layer.IsLabelVisible && placemark.Layer.LabelMinZoomLevel <= minZoom)
					allShapesInBounds.Add(placemark.VisualLabel);
			}

			eventArgs.CompleteItemsRequest(allShapesInBounds);
		}

		/// <summary>
		/// Two rectangles overlap when their latitude ranges intersect and their longitude ranges
		/// intersect, with the edges counted. For example, latitudes 10–20 and 20–30 touch at 20,
		/// which counts as an overlap.
		/// </summary>
		private static bool Overlaps(LocationRect a, LocationRect b)
		{
			return a.Southwest.Latitude <= b.Northeast.Latitude && b.Southwest.Latitude <= a.Northeast.Latitude &&
			       a.Southwest.Longitude <= b.Northeast.Longitude && b.Southwest.Longitude <= a.Northeast.Longitude;
		}
	}
}
