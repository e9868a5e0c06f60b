/*
 * Turns map placemarks holding GeoJSON geometry into Telerik map shapes, and ties each shape, its
 * optional label and its placemark together so any one can be reached from another.
 * CreateVisualPlacemark picks the shape kind from the geometry and colors it from the placemark's
 * layer, and CreatePlacemarkLabel adds a label only for named placemarks. LinkPlacemarkWithVisuals
 * must run before the Find methods, since they only read the links it stores.
 */
using System.Linq;
using Belbeno.Oik.Modules.Map.V2Model;
using Belbeno.Oik.Tm.Utils;
using Telerik.Windows.Controls.Map;


namespace Belbeno.Oik.Modules.Map.Util
{
	public static class MapUtil
	{
		/// <summary>
		/// Creates a <see cref="MapShapeData"/> in a type depending on the instance of <paramref name="placemark"/>.
		/// If no type matches, returns null.
		/// Assigns colors to the corresponding visual, depending on the assotiated layer.
		/// </summary>
		/// <param name="placemark"></param>
		/// <returns></returns>
		public static MapShapeData CreateVisualPlacemark(this MapPlacemark placemark, bool useLineAreaToHighlight)
		{
			MapShapeData visualPlacemark;
			// Set per geometry kind: points and polygons always get a transparent fill, while
			// lines and collections follow useLineAreaToHighlight.
			bool transparentFill;

			switch (placemark.Feature.Geometry)
			{
				// Placemark is a Point
				case GeoJSON.Net.Geometry.Point point:
					// The offsets are half the height (+0.00005 latitude) and minus half the width
					// (-0.0000875 longitude) of a 0.0001 by 0.000175 degree box.
					visualPlacemark = new EllipseData
					{
						// Location is the center of the ellipse, so we have to offset it
						Location = GeoJsonPositionToLocation(position: point.Coordinates, latitudeOffset: .00005 * 2 / 2d, longitudeOffset: -.00005 * 3.5 / 2d),
						Width = .00005 * 3.5,
						Height = .00005 * 2
					};
					transparentFill = true;
					break;

				// Placemark is a Polygon
				case GeoJSON.Net.Geometry.Polygon polygon:
					LocationCollection visualPolygonPoints = new LocationCollection();
					// Every ring, outer and inner alike, is flattened in order into one point
					// list, so holes are not kept apart from the outline.
					visualPolygonPoints.AddRange(from c in polygon.Coordinates from p in c.Coordinates select GeoJsonPositionToLocation(p));
					visualPlacemark = new PolygonData() { Points = visualPolygonPoints };
					transparentFill = true;
					break;

				// Placemark is a LineString
				case GeoJSON.Net.Geometry.LineString linestring:
					LocationCollection visualLinestringPoints = new LocationCollection();
					visualLinestringPoints.AddRange(from p in linestring.Coordinates select GeoJsonPositionToLocation(p));
					visualPlacemark = new PolylineData() { Points = visualLinestringPoints };
					transparentFill = useLineAreaToHighlight;
					break;

				// Placemark is a GeometryCollection
				case GeoJSON.Net.Geometry.GeometryCollection geometryCollection:
					PathGeometryData geometryCollectionData = new PathGeometryData();
					// Only LineString members are drawn, each as an open figure; any other
					// geometry in the collection is skipped without notice.
					foreach (var collectionElement in geometryCollection.Geometries)
					{
						// We deal with bunches of linestring
						if (collectionElement is GeoJSON.Net.Geometry.LineString collectionElementLineString)
						{
							var collectionElementLineStringCoordinates = collectionElementLineString.Coordinates;
							PathFigureData collectionFigureData = new PathFigureData
							{
								IsClosed = false,
								StartPoint = GeoJsonPositionToLocation(collectionElementLineStringCoordinates.ElementAt(0))
							};
							for (int i = 1; i < collectionElementLineStringCoordinates.Count; i++)
							{
								collectionFigureData.Segments.Add(new LineSegmentData() { Point = GeoJsonPositionToLocation(collectionElementLineStringCoordinates.ElementAt(i)) });
							}
							geometryCollectionData.Figures.Add(collectionFigureData);
						}
					}
					visualPlacemark = new PathData() { Data = geometryCollectionData };
					transparentFill = useLineAreaToHighlight;
					break;

				// Any other geometry kind, such as MultiPolygon, yields no shape and callers get
				// null.
				default:
					return null;
			}

			// Without a layer the shape keeps its default z-order and fills, and no colors are
			// set.
			if (placemark.Layer is not null)
			{
				visualPlacemark.ZIndex = placemark.Layer.ZIndex;
				var c = placemark.Layer.Color;
				visualPlacemark.ShapeFill = new MapShapeFill()
				{
					Stroke = new System.Windows.Media.SolidColorBrush(c),
					StrokeThickness = 3
				};
                var h = placemark.Layer.HoverColor;
				visualPlacemark.HighlightFill = new MapShapeFill()
				{
					Stroke = new System.Windows.Media.SolidColorBrush(h),
					StrokeThickness = 3
				};
				if (transparentFill)
				{
					visualPlacemark.ShapeFill.Fill = System.Windows.Media.Brushes.Transparent;
					// Alpha 51 out of 255 gives the hover color about 20 percent opacity, so
					// hovering tints the area while the normal fill stays clear.
					visualPlacemark.HighlightFill.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(51, h.R, h.G, h.B));
				}
			}

			return visualPlacemark;
		}

		public static MapPlacemarkLabel CreatePlacemarkLabel(this MapPlacemark placemark, MapShapeData visualPlacemark)
		{
			// Null or empty names give no label, so callers must accept a null label.
			if (string.IsNullOrEmpty(placemark.Name))
			{
				return null;
			}
			return MapPlacemarkLabel.Create(placemark, visualPlacemark);
		}

		/// <summary>
		/// Links softly <paramref name="placemark"/> and <paramref name="visualPlacemark"/>, for fast access at runtime.
		/// </summary>
		/// <param name="placemark"></param>
		/// <param name="visualPlacemark"></param>
		public static void LinkPlacemarkWithVisuals(MapPlacemark placemark, MapShapeData visualPlacemark, MapPlacemarkLabel visualLabel)
		{
			placemark.VisualPlacemark = visualPlacemark;
			placemark.VisualLabel = visualLabel;

			// The owner is stored under the "_owner" key in the shape's extended data, which is
			// how FindPlacemarkFromVisual gets back from a shape to its placemark.
			ExtendedPropertySet extendedPropertySet = new ExtendedPropertySet();
			extendedPropertySet.RegisterProperty(propertyKey: "_owner", propertyName: "Owner", propertyType: typeof(MapPlacemark), value: placemark);
			visualPlacemark.ExtendedData = new ExtendedData(extendedPropertySet: extendedPropertySet);

			if (visualLabel is not null)
			{
				visualLabel.Placemark = placemark;
			}
		}

		public static MapPlacemark FindPlacemarkFromVisual(MapShapeData visualPlacemark)
		{
			// Only a null shape is handled; a shape never passed to LinkPlacemarkWithVisuals may
			// have no extended data to read.
			return visualPlacemark?.ExtendedData.GetValue("_owner") as MapPlacemark;
		}
		public static MapPlacemarkLabel FindLabelFromVisual(MapShapeData visualPlacemark)
		{
			// Goes through the placemark, so the result is null when the shape has no owner or the
			// placemark has no label.
			return FindPlacemarkFromVisual(visualPlacemark)?.VisualLabel;
		}

		public static MapPlacemark FindPlacemarkFromLabel(MapPlacemarkLabel visualLabel)
		{
			// The label must not be null, since its Placemark is read directly.
			return visualLabel.Placemark;
		}

		private static Location GeoJsonPositionToLocation(GeoJSON.Net.Geometry.IPosition position)
		{
			return new Location(position.Latitude, position.Longitude);
		}
		private static Location GeoJsonPositionToLocation(GeoJSON.Net.Geometry.IPosition position, double latitudeOffset, double longitudeOffset)
		{
			return new Location(position.Latitude + latitudeOffset, position.Longitude + longitudeOffset);
		}
	}
}
