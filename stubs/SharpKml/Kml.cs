// Stand-in for SharpKml (SharpKml.Core): the KML reading the map module's import uses
// (KmlFile.Load, Flatten, Placemark with geometry and extended data), parsed with System.Xml.Linq.
using System.Globalization;
using System.Xml.Linq;
using SharpKml.Base;
using SharpKml.Dom;

namespace SharpKml.Base
{
    /// <summary>
    /// Unlike SharpKml's Vector, this one has no altitude, so a third coordinate value is dropped
    /// when parsing.
    /// </summary>
    public sealed class Vector
    {
        public Vector(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }
}

namespace SharpKml.Dom
{
    public class Element
    {
        readonly List<Element> _children = new();

        public IEnumerable<Element> Children => _children;

        internal void AddChild(Element child) => _children.Add(child);
    }

    public class Feature : Element { public string Name { get; set; } public ExtendedData ExtendedData { get; set; } }

    public class Placemark : Feature { public Geometry Geometry { get; set; } }

    public abstract class Geometry : Element { }

    public class Point : Geometry { public Vector Coordinate { get; set; } }

    public class CoordinateCollection : List<Vector> { }

    public class LineString : Geometry { public CoordinateCollection Coordinates { get; set; } = new(); }
    public class LinearRing : Geometry { public CoordinateCollection Coordinates { get; set; } = new(); }
    public class OuterBoundary : Element { public LinearRing LinearRing { get; set; } }

    /// <summary>
    /// Only the outer boundary is kept here; SharpKml's Polygon also has inner boundaries, which
    /// this stub never reads.
    /// </summary>
    public class Polygon : Geometry { public OuterBoundary OuterBoundary { get; set; } }

    public class MultipleGeometry : Geometry { public List<Geometry> Geometry { get; } = new(); }

    public class Data : Element { public string Name { get; set; } public string Value { get; set; } }
    public class SimpleData : Element { public string Name { get; set; } public string Text { get; set; } }
    public class SchemaData : Element { public List<SimpleData> SimpleData { get; } = new(); }

    public class ExtendedData : Element
    {
        public List<Data> Data { get; } = new();
        public List<SchemaData> SchemaData { get; } = new();
    }
}

namespace SharpKml.Engine
{
    public sealed class KmlFile
    {
        KmlFile(Element root) => Root = root;

        public Element Root { get; }

        /// <summary>
        /// Unlike SharpKml, Document and Folder become plain Elements without name or type, and
        /// only Document, Folder and Placemark children are kept, so styles and other features are
        /// not read.
        /// </summary>
        public static KmlFile Load(TextReader reader) => new(Read(XDocument.Load(reader).Root));

        static string Text(XElement e, string name) => e.Elements().FirstOrDefault(x => x.Name.LocalName == name)?.Value?.Trim();

        static XElement Child(XElement e, string name) => e.Elements().FirstOrDefault(x => x.Name.LocalName == name);

        static CoordinateCollection Coords(XElement e)
        {
            var text = Text(e, "coordinates") ?? "";
            var list = new CoordinateCollection();
            foreach (var tuple in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                var p = tuple.Split(',');
                if (p.Length < 2) continue;
                double D(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                list.Add(new Vector(D(p[1]), D(p[0])));
            }
            return list;
        }

        static Geometry ReadGeometry(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "Point": return new Point { Coordinate = Coords(e).FirstOrDefault() };
                case "LineString": return new LineString { Coordinates = Coords(e) };
                case "LinearRing": return new LinearRing { Coordinates = Coords(e) };
                case "Polygon":
                    var polygon = new Polygon();
                    var outer = Child(e, "outerBoundaryIs");
                    if (outer != null && Child(outer, "LinearRing") is { } ring)
                        polygon.OuterBoundary = new OuterBoundary { LinearRing = new LinearRing { Coordinates = Coords(ring) } };
                    return polygon;
                case "MultiGeometry":
                    var multi = new MultipleGeometry();
                    foreach (var g in e.Elements().Select(ReadGeometry).Where(g => g != null))
                        multi.Geometry.Add(g);
                    return multi;
                // Geometry kinds other than these five, such as Model or gx:Track, give null here,
                // so a placemark carrying only them has no Geometry, whereas SharpKml reads them.
                default: return null;
            }
        }

        static ExtendedData ReadExtendedData(XElement e)
        {
            var data = new ExtendedData();
            foreach (var d in e.Elements().Where(x => x.Name.LocalName == "Data"))
                data.Data.Add(new Data { Name = (string)d.Attribute("name"), Value = Text(d, "value") });
            foreach (var s in e.Elements().Where(x => x.Name.LocalName == "SchemaData"))
            {
                var schemaData = new SchemaData();
                foreach (var sd in s.Elements().Where(x => x.Name.LocalName == "SimpleData"))
                    schemaData.SimpleData.Add(new SimpleData { Name = (string)sd.Attribute("name"), Text = sd.Value });
                data.SchemaData.Add(schemaData);
            }
            return data;
        }

        static Element Read(XElement e)
        {
            if (e.Name.LocalName == "Placemark")
            {
                var placemark = new Placemark { Name = Text(e, "name") };
                if (Child(e, "ExtendedData") is { } ext) placemark.ExtendedData = ReadExtendedData(ext);
                placemark.Geometry = e.Elements().Select(ReadGeometry).FirstOrDefault(g => g != null);
                return placemark;
            }
            var element = new Element();
            foreach (var child in e.Elements().Where(x => x.Name.LocalName is "Document" or "Folder" or "Placemark"))
                element.AddChild(Read(child));
            return element;
        }
    }

    public static class ElementExtensions
    {
        /// <summary>The element and all its descendants, depth first.</summary>
        public static IEnumerable<Element> Flatten(this Element element)
        {
            yield return element;
            foreach (var child in element.Children)
                foreach (var e in child.Flatten())
                    yield return e;
        }
    }
}
