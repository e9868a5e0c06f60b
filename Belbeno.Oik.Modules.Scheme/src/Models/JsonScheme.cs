/*
 * Plain data classes shaped like a JSON scheme document. A JsonScheme carries voltage levels,
 * detail levels and pages, each page carries a list of JsonType, and each JsonType holds a list of
 * JsonElement under I. The classes hold no logic and do no checks. Nullable value types let a
 * field that was left out stay null rather than read as 0, and strings and lists are null when
 * absent. Colours arrive as strings and are not parsed here.
 */
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Scheme.Models
{
    /// <summary>
    /// Root object; every property has a public setter so a JSON deserializer can fill it, and any
    /// of the three lists may be null if the document omits it.
    /// </summary>
    public class JsonScheme
    {
        public string Version { get; set; }
        public string FullVersion { get; set; }
        public List<JsonVoltageLevel> VoltageLevels { get; set; }
        public List<JsonDetailLevel> DetailLevels { get; set; }
        public List<JsonPage> Pages { get; set; }
    }

    /// <summary>
    /// Page settings; Flags, Level and both sizes are nullable, so code reading them has to pick
    /// its own default for a missing value.
    /// </summary>
    public class JsonPage
    {
        public int? Flags { get; set; }
        public int? Level { get; set; }
        public string Title { get; set; }
        public string BgCol { get; set; }
        public int? SizeX { get; set; }
        public int? SizeY { get; set; }
        public IList<JsonType> Types { get; set; }
    }

    public class JsonVoltageLevel
    {
        public string N { get; set; }
        public string Col { get; set; }
    }

    public class JsonDetailLevel
    {
        public int? Id { get; set; }
        public string N { get; set; }
        public float? MinScale { get; set; }
    }

    /// <summary>
    /// Id is a plain ushort rather than nullable, so a type with no Id reads as 0 and cannot be
    /// told apart from an explicit 0.
    /// </summary>
    public class JsonType
    {
        public ushort Id { get; set; }
        public List<JsonElement> I { get; set; }
    }

    /// <summary>
    /// One flat shape shared by every element, so for any given element most fields are null; the
    /// small numeric types bound what each field can hold, e.g. an sbyte field only -128 to 127.
    /// </summary>
    public class JsonElement
    {
        public byte? Sub { get; set; }
        public int? Id { get; set; }
        public int? X1 { get; set; }
        public int? Y1 { get; set; }
        public int? X2 { get; set; }
        public int? Y2 { get; set; }
        public int? X { get; set; }
        public int? Y { get; set; }
        public ushort? Z { get; set; }
        public sbyte? Sc { get; set; }
        public short? Rot { get; set; }
        public byte? Mir { get; set; }
        public int? Dl { get; set; }
        public string U { get; set; }
        public string Col { get; set; }
        public string BgCol { get; set; }
        public string BrdCol { get; set; }
        public string VCol { get; set; }
        public string UCol { get; set; }
        public sbyte? Acc { get; set; }
        public byte? Size { get; set; }
        public string Unit { get; set; }
        public string T { get; set; }
        public byte? Styl { get; set; }
        public byte? Al { get; set; }
        public short? Angle { get; set; }
        public byte? WCount { get; set; }
        public byte? Weight { get; set; }
        public byte? St { get; set; }
        public string Ts { get; set; }
        public string Ti { get; set; }
        public string Tii { get; set; }
        public byte? TiiV { get; set; }
        public byte? TiiL { get; set; }
        public string Tob { get; set; }
        public string AZone { get; set; }
        public byte? TrMode { get; set; }
        public string OnCol { get; set; }
        public string OffCol { get; set; }
        public string OnBgCol { get; set; }
        public string OffBgCol { get; set; }
        public string OnT { get; set; }
        public string OffT { get; set; }
        /// <summary>
        /// Xy, W and Subscr are nested objects rather than scalars, and each may be null when the
        /// element has none.
        /// </summary>
        public List<JsonElementXyValues> Xy { get; set; }
        public List<JsonElementWinding> W { get; set; }
        public JsonElementSubscript Subscr { get; set; }
    }

    public class JsonElementXyValues
    {
        public int? X { get; set; }
        public int? Y { get; set; }
    }

    public class JsonElementWinding
    {
        public string U { get; set; }
        public byte? Conn { get; set; }
        public byte? Sch { get; set; }
    }

    public class JsonElementSubscript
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
}
