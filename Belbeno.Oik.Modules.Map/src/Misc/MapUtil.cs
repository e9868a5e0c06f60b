/*
 * Shared map helpers: zoom limits and clamping, z-index and font-size constants, and an attached
 * property that carries a MapEntity on visual elements. It also parses and serializes single
 * locations and location collections in the invariant culture. Lookups go from map items or
 * framework elements to their MapEntity, MapAtom or AnchorPoint; the element helpers read
 * DataContext and hand it to the item helpers, so both paths resolve the same types. A weakly
 * cached list of four BoxSpots is shared among callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Utils;

using Telerik.Windows.Controls.Map;
using Tin.Core;

using Location = Telerik.Windows.Controls.Map.Location;
using WeakReference
    = System.WeakReference<System.Collections.Generic.List<Belbeno.Oik.Modules.Map.Misc.BoxSpot>>;

namespace Belbeno.Oik.Modules.Map.Misc {
    internal static class MapUtil {
        /// <summary>
        /// Every zoom value that passes through CoerceZoom, ToZoomRange or ToZoom ends up between
        /// ZoomMin and ZoomMax inclusive.
        /// </summary>
        public const int ZoomMin = 1;
        public const int ZoomMax = 20;

        //задавать отдельные индексы для всех типов объектов требуется
        //из-за бага способа подсветки при наведении указателя мыши:
        //в пределах одного Z-слоя подсветка остается на предыдущем объекте
        public const int PointZIndex = 100;
        public const int ShapeZIndex = 10;

        public const double TextDefaultFontSize = 16;
        public const double MarkerDefaultFontSize = 32;

        /// <summary>
        /// Defaults to null, and GetMapEntity casts whatever is stored, so only MapEntity values
        /// belong here.
        /// </summary>
        public static readonly DependencyProperty MapEntityProperty
            = DependencyProperty.RegisterAttached(
                "MapEntity",
                typeof(MapEntity),
                typeof(MapUtil),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// Holds the list only weakly: once no caller keeps it, it can be collected, and
        /// GetBoxSpots then rebuilds it.
        /// </summary>
        private static WeakReference _boxSpots;

        public static MapEntity GetMapEntity(DependencyObject obj) {
            return (MapEntity)obj.GetValue(MapEntityProperty);
        }

        public static void SetMapEntity(DependencyObject obj, MapEntity value) {
            obj.SetValue(MapEntityProperty, value);
        }

        #region Location parsing

        //Location.Parse не работает на русской системе,
        //так как в регионализации Россия в качестве разделителя
        //вместо "запятой" задается "точка с запятой"
        public static Location ParseLocation(string text)
        {
            // InvariantCulture makes '.' the decimal separator whatever the system culture is. The
            // swap that follows pairs with SerializeLocation, which writes Longitude before
            // Latitude.
            var location = Location.Parse(text, CultureInfo.InvariantCulture);

            //поменять местами широту и долготу
            location = new Location(location.Longitude, location.Latitude);
            return location;
        }

        public static bool TryParseLocation(string text, out Location location)
        {
            // On any exception the out value stays Location.Empty and false is returned; the
            // one-argument overload returns that value, so its callers test IsEmpty.
            location = Location.Empty;

            try { location = ParseLocation(text); return true; }
            catch (Exception) { return false; }
        }

        public static Location TryParseLocation(string text)
        {
            TryParseLocation(text, out var location);
            return location;
        }

        public static string SerializeLocation(Location location)
        {
            // An empty location serializes to null rather than to text.
            if (location.IsEmpty) return null;

            var formatProvider = CultureInfo.InvariantCulture;

            //мы не можем serialize текстом "123,123"
            //потому что в EN-культуре это интерпретируется как два значения (123 и 123),
            //а на RU-культуре - это одно значение (123123)
            string delimiter
                = formatProvider.GetFormat(typeof(NumberFormatInfo))
                                is NumberFormatInfo nfi
                            && nfi.NumberDecimalSeparator == ","
                    ? ";" //RU
                    : ","; //EN
            // With InvariantCulture the decimal separator is '.', so the delimiter is ','; for
            // example, Longitude 37.5 and Latitude 55.7 give "37.5,55.7".
            return location.Longitude.ToString(formatProvider) + delimiter
                + location.Latitude.ToString(formatProvider);
        }

        #endregion

        /// <summary>
        /// Parse failures propagate as exceptions; the Try overloads turn them into false and a
        /// null collection.
        /// </summary>
        public static LocationCollection ParseLocationCollection(string text) {
            //ReSharper disable once RedundantArgumentDefaultValue
            return LocationCollection.Parse(text, true); //строгий формат
        }

        public static bool TryParseLocationCollection(
            string text,
            out LocationCollection collection
        ) {
            collection = null;

            try { collection = ParseLocationCollection(text); return true; }
            catch (Exception) { return false; }
        }

        public static LocationCollection TryParseLocationCollection(string text) {
            TryParseLocationCollection(text, out var collection);
            return collection;
        }

        public static string SerializeLocationCollection(LocationCollection location) {
            // Both null and empty collections serialize to null.
            if (location.IsNullOrEmpty()) return null;

            return location.ToString(CultureInfo.InvariantCulture, true); //строгий формат
        }

        /// <summary>
        /// Clamps to the inclusive range: 0 becomes 1, 25 becomes 20, and 12 stays 12.
        /// </summary>
        public static int CoerceZoom(int value) {
            if (value < ZoomMin) return ZoomMin;
            if (value > ZoomMax) return ZoomMax;

            return value;
        }

        public static ZoomRange ToZoomRange(int zoomMin, int zoomMax) {
            //нормализовать диапазон
            zoomMin = CoerceZoom(zoomMin);
            zoomMax = CoerceZoom(zoomMax);
            // After clamping, an inverted range collapses to its upper bound: (15, 3) becomes (3,
            // 3), and (0, 30) becomes (1, 20).
            if (zoomMin > zoomMax) zoomMin = zoomMax;

            return new ZoomRange(zoomMin, zoomMax);
        }

        public static int ToZoomMin(double value) {
            return ToZoom(value, ZoomMin);
        }

        public static int ToZoomMax(double value) {
            return ToZoom(value, ZoomMax);
        }

        /// <summary>
        /// NaN and infinities skip conversion and yield the clamped default. Other values go
        /// through ConvertUtils.ToInt with the same default and are clamped afterwards, so
        /// ToZoomMin and ToZoomMax differ only in their fallback.
        /// </summary>
        public static int ToZoom(double value, int defaultValue) {
            if (double.IsNaN(value) || double.IsInfinity(value))
                return CoerceZoom(defaultValue);

            return CoerceZoom(ConvertUtils.ToInt(value, defaultValue));
        }

        /// <summary>
        /// Returns the element itself when its DataContext is one of the types the item lookups
        /// understand. Otherwise it asks WpfTreeUtility.FindAncestor with "MapItemHost" and 15. A
        /// non-FrameworkElement gives null.
        /// </summary>
        public static FrameworkElement UpToRelevantElement(object element) {
            if (!(element is FrameworkElement c)) return null;

            //если текущий элемент не представляет интереса, поискать в визуальном предке
            //(например, запрос может прийти из Polygon, тогда как достаточно работать с PushPin)
            return IsRelevantDataContext(c.DataContext)
                    ? c
                    : WpfTreeUtility.FindAncestor(c, "MapItemHost", 15);
        }

        /// <summary>
        /// Lists the same four types that MapItemToEntity handles, so the two must change together.
        /// </summary>
        private static bool IsRelevantDataContext(object dataContext) {
            return dataContext is MapAtom
                || dataContext is MapEntity
                || dataContext is MapShapeData
                || dataContext is AnchorPoint;
        }

        public static bool TryMapItemToEntity(
            object item,
            out MapEntity entity
        ) {
            entity = MapItemToEntity(item);
            return entity != null;
        }

        public static MapEntity MapItemToEntity(object item) {
            // An atom maps to its Owner, and a shape to the entity stored in its ExtendedData
            // under MapShapeEntity.ExtendedDataEntityFieldName, or null without ExtendedData. An
            // anchor point maps to its owner's Entity, and anything else gives null.
            switch (item) {
                case MapAtom atom: return atom.Owner;
                case MapEntity entity: return entity;
                case MapShapeData data: //shape
                    return (MapEntity)data.ExtendedData?.GetValue(
                        MapShapeEntity.ExtendedDataEntityFieldName);
                case AnchorPoint point: //point
                    return point.Owner.Entity;
            }

            return null;
        }

        public static bool TryMapItemToAtom(
            object item,
            out MapAtom atom
        ) {
            atom = MapItemToAtom(item);
            return atom != null;
        }

        public static MapAtom MapItemToAtom(object item) {
            switch (item) {
                // Only a MapAtom itself qualifies; entities, shapes and anchor points give null.
                case MapAtom atom: return atom;
            }

            return null;
        }

        public static bool TryElementToAnchor(
            object element,
            out AnchorPoint anchor
        ) {
            anchor = ElementToAnchor(element);
            return anchor != null;
        }

        /// <summary>
        /// Takes the AnchorPoint straight from DataContext with no ancestor search.
        /// </summary>
        public static AnchorPoint ElementToAnchor(object element) {
            if (!(element is FrameworkElement fe)) return null;

            return fe.DataContext as AnchorPoint;
        }

        public static MapEntity ElementToEntity(object element) {
            if (!(element is FrameworkElement fe)) return null;

            return MapItemToEntity(fe.DataContext);
        }

        public static MapAtom ElementToAtom(object element) {
            if (!(element is FrameworkElement fe)) return null;

            return MapItemToAtom(fe.DataContext);
        }

        /// <summary>
        /// The first call creates the list and wraps it. Later calls return the same instance while
        /// it is alive, so callers share it and see each other's changes. A collected list is
        /// recreated and set back into the same weak reference.
        /// </summary>
        public static List<BoxSpot> GetBoxSpots() {
            if (_boxSpots == null) {
                var bs = CreateBoxSpots();
                _boxSpots = new WeakReference(bs);
                return bs;
            }
            if (_boxSpots.TryGetTarget(out var cachedBoxSpots)) {
                return cachedBoxSpots;
            }
            else {
                var bs = CreateBoxSpots();
                _boxSpots.SetTarget(bs);
                return bs;
            }
        }

        /// <summary>
        /// Always builds a new list of four spots, in this order: left-top, center-top,
        /// center-bottom and center-center.
        /// </summary>
        public static List<BoxSpot> CreateBoxSpots() {
            var list = new List<BoxSpot>();

            list.Add(new BoxSpot(BoxSpot.GenerateId(HorizontalAlignment.Left, VerticalAlignment.Top))
                { DisplayName = "Верхний левый угол" });
            list.Add(new BoxSpot(BoxSpot.GenerateId(HorizontalAlignment.Center, VerticalAlignment.Top))
                { DisplayName = "Середина верхней стороны" });
            list.Add(new BoxSpot(BoxSpot.GenerateId(HorizontalAlignment.Center, VerticalAlignment.Bottom))
                { DisplayName = "Середина нижней стороны" });
            list.Add(new BoxSpot(BoxSpot.GenerateId(HorizontalAlignment.Center, VerticalAlignment.Center))
                { DisplayName = "Центр" });

            return list;
        }
    }
}
