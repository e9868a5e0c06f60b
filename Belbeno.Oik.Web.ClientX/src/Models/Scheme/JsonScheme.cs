/*
 * Holds the JSON shapes of a scheme: scheme-wide voltage levels, detail levels and images, and per
 * page its size, flags and elements grouped by type. Scene's constructor deserializes the whole
 * text, then reads one page by index. Every field may be missing, and Scene supplies a default for
 * each value it reads. Colour strings are either hex text or a voltage-level name, resolved by
 * Scene.GetColor.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    // The scheme document as the API serves it (api/scheme/{id}.json), read by Scene; the table
    // cells are in JsonSchemeTableCell.cs.
    public class JsonScheme
    {
        public string Version { get; set; }
        public string FullVersion { get; set; }
        public List<JsonSchemeVoltageLevel> VoltageLevels { get; set; }
        public List<JsonSchemeDetailLevel> DetailLevels { get; set; }
        public List<JsonSchemeImage> Images { get; set; }
        public List<JsonSchemePage> Pages { get; set; }
    }

    public class JsonSchemePage
    {
        /// <summary>
        /// Scene casts this to SchemeFlags. The ModelPassive flag turns on parent bindings.
        /// </summary>
        public int? Flags { get; set; }
        public int? Level { get; set; }
        public string Title { get; set; }
        public string BgCol { get; set; }
        /// <summary>
        /// The page size is also the default image size in Scene.PaintToStream.
        /// </summary>
        public int? SizeX { get; set; }
        public int? SizeY { get; set; }
        public List<JsonSchemeType> Types { get; set; }
    }

    public class JsonSchemeVoltageLevel
    {
        /// <summary>
        /// Voltage levels are looked up by this name from element U fields, winding U fields and
        /// colour strings. Entries without a name or colour are dropped.
        /// </summary>
        public string N { get; set; } // название.
        public string Col { get; set; } // цвет.
    }

    public class JsonSchemeDetailLevel
    {
        /// <summary>
        /// An entry without an Id or a name is dropped. An element whose Dl matches a level with
        /// Hidden set is not created.
        /// </summary>
        public int? Id { get; set; }
        public string N { get; set; }
        public float?MinScale { get; set; }
        public bool? Hidden { get; set; }
    }

    public class JsonSchemeImage
    {
        /// <summary>
        /// The base64 text is decoded once into ImageCache, keyed by this hash. Image elements name
        /// the hash.
        /// </summary>
        public string Hash { get; set; }
        public string B64 { get; set; }
    }

    public class JsonSchemeType
    {
        /// <summary>
        /// Scene casts this number to ModusElement to choose the element class, and each element's
        /// Sub refines the choice.
        /// </summary>
        public ushort Id { get; set; }
        public List<JsonSchemeElement> I { get; set; }
    }


    public class JsonSchemeElement
    {
        /// <summary>
        /// Subtype. It selects a variant class and, for arrows, the arrow type.
        /// </summary>
        public byte? Sub { get; set; }
        public int? Id { get; set; }
        public int? X1 { get; set; }
        public int? Y1 { get; set; }
        public int? X2 { get; set; }
        public int? Y2 { get; set; }
        public int? X { get; set; }
        public int? Y { get; set; }
        public ushort? Z { get; set; }
        /// <summary>
        /// Scale power. Scene scales the element's drawing by Modus.GetScale of it when it is not
        /// 0.
        /// </summary>
        public sbyte? Sc { get; set; }
        public short? Rot { get; set; }
        public byte? Mir { get; set; }
        public int? Dl { get; set; }
        public string U { get; set; }
        public string N { get; set; }
        public string Col { get; set; }
        public string BgCol { get; set; }
        public string BrdCol { get; set; }
        public string VCol { get; set; }
        public string UCol { get; set; }
        public sbyte? Acc { get; set; }
        public sbyte? Size { get; set; }
        public string Unit { get; set; }
        public string T { get; set; }
        public byte? Styl { get; set; }
        public byte? Al { get; set; }
        public byte? VAl { get; set; }
        public short? Angle { get; set; }
        public byte? Flow { get; set; }
        public string FlowCol { get; set; }
        public string Format { get; set; }
        public byte? WCount { get; set; }
        public byte? Weight { get; set; }
        /// <summary>
        /// Read as the line style for drawn shapes (default 1) and as the default state of device
        /// elements (also default 1).
        /// </summary>
        public byte? St { get; set; }
        /// <summary>
        /// Status and analog addresses as text. Ts is tried first, and when neither parses and
        /// parent bindings are on, Tob is parsed as a parent object.
        /// </summary>
        public string Ts { get; set; }
        public string Ti { get; set; }
        public string Tob { get; set; }
        public string AZone { get; set; }
        public byte? TrMode { get; set; }
        public string OnCol { get; set; }
        public string OffCol { get; set; }
        public string OnBgCol { get; set; }
        public string OffBgCol { get; set; }
        public string OnT { get; set; }
        public string OffT { get; set; }
        public string Hash { get; set; }

        /// <summary>
        /// Массив координат верщин полигона или полилинии.
        /// </summary>
        public List<int[]> Xy { get; set; }

        /// <summary>
        /// Параметры обмоток трансформатора.
        /// </summary>
        public List<JsonSchemeElementWinding> W { get; set; }

        /// <summary>
        /// Содержимое подстрочки.
        /// </summary>
        public JsonSchemeElementSubscript Subscr { get; set; }

        public string DLead { get; set; }

        public string DArea { get; set; }

        public string DCont { get; set; }

        /// <summary>
        /// Ссылка, связанная с техническим объектом (обычно, ссылка на другую схему).
        /// </summary>
        public string Link { get; set; }

        public byte? PeNone { get; set; }

        public byte? EHal { get; set; }

        public byte? EVal { get; set; }

        public string PosN { get; set; }

        public byte? PosNShow { get; set; }

        public string PosNCol { get; set; }
        public byte? FlPos { get; set; }
        public string FlCol { get; set; }
        public JsonSchemeTableSizes TableSizes { get; set; }
        /// <summary>
        /// Indexed [column, row]. Scene copies it cell by cell into the table with the same shape.
        /// </summary>
        public JsonSchemeTableCell[,] TableCells { get; set; }
    }

    public class JsonSchemeElementWinding
    {
        public string U { get; set; }
        public byte? Conn { get; set; }
        public byte? Sch { get; set; }
        public byte? Tap { get; set; }
    }

    public class JsonSchemeElementSubscript
    {
        public string T { get; set; }
        public byte? Pos { get; set; }
        public byte? Al { get; set; }
        public short? Rot { get; set; }
        public string Col { get; set; }
        public string BgCol { get; set; }
        public sbyte? Sc { get; set; }
        public byte? Styl { get; set; }
        public byte? Size { get; set; }
    }

    public class JsonSchemeTableSizes
    {
        /// <summary>
        /// Column widths and row heights, passed to the table unchanged.
        /// </summary>
        public List<int> W { get; set; }
        public List<int> H { get; set; }
    }
}
