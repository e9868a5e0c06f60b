/*
 * Shared constants, enums and font setup for the scheme model. On first use of the class,
 * DefaultFontFamily is resolved by probing a short list of preferred families against the
 * platform's default typeface. OverrideDefaultFontFamily can later replace that name and passes
 * the result on to FontUtil. GetScale turns a signed scale power into a size factor, which
 * ElementSubscript applies when sizing captions. The two dictionaries are fixed lookup tables, one
 * keyed by integer and one by name, and the nested enums give the byte or ushort codes stored
 * elsewhere in the model.
 */
using Belbeno.Oik.Modules.Scheme.Model;
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
    public static class Modus
    {
        /// <summary>
        /// SkiaSharp hands back its default typeface when a family is not installed, so a candidate
        /// whose resolved family differs from the fallback's counts as found; candidates are tried
        /// in array order. If none differs, including when every candidate is missing, the
        /// fallback's own family name is returned.
        /// </summary>
        static string GetDefaultFontFamily()
        {
            var fallback = SKTypeface.FromFamilyName(null, SKTypefaceStyle.Normal);
            foreach (var name in PossibleDefaultFontFamilies)
            {
                var typeface = SKTypeface.FromFamilyName(name, SKTypefaceStyle.Normal);
                if (typeface.FamilyName != fallback.FamilyName)
                    return typeface.FamilyName;
            }
            return fallback.FamilyName;
        }

        public static void OverrideDefaultFontFamily(string fontFamily, bool isEmbeddedFont)
        {
            // A null family falls back to the first preferred family installed; the typefaces the
            // elements draw with come from FontUtil, set up here too.
            DefaultFontFamily = fontFamily ?? GetDefaultFontFamily();
            // FontUtil receives the resolved name, never the possibly null argument.
            FontUtil.SetupDefaultFont(DefaultFontFamily, isEmbeddedFont);
        }

        /// <summary>
        /// Each step of scalePower multiplies by ScaleBase: 2 gives 1.4² = 1.96 and -1 gives 1 /
        /// 1.4 ≈ 0.714; 0 returns exactly 1 without calling Math.Pow.
        /// </summary>
        public static float GetScale(sbyte scalePower)
        {
            if (scalePower == 0)
                return 1;

            return (float)Math.Pow(ScaleBase, scalePower);
        }

        public const int BusBarWeight = 5;
        /// <summary>
        /// Base for GetScale; changing it resizes every caption whose scale power is not 0.
        /// </summary>
        public const float ScaleBase = 1.4f;
        public const float EarthHeight = 6f;
        public const float EarthBasicWidth = 12f;
        public const float DrawoutContactSize = 4f;
        public const float DrawoutContactPadding = 5f;
        public const float DrawoutTrolleyHeight = 48f;
        public const float DefaultFontSize = 8f;
        public const string Eol = "#x9";

        /// <summary>
        /// Array order is the order GetDefaultFontFamily tries them in; the first one found
        /// installed wins.
        /// </summary>
        static readonly string[] PossibleDefaultFontFamilies =
            {
                "Arial Unicode MS",
                "Lucida Sans Unicode",
                "Arial",
            };

        /// <summary>
        /// Declared after PossibleDefaultFontFamilies, so in static field initialization order that
        /// array is already set when GetDefaultFontFamily iterates over it.
        /// </summary>
        public static string DefaultFontFamily { get; private set; } = GetDefaultFontFamily();

        /// <summary>
        /// Keys are every integer from -5 to 7, each mapped to a two-element array; reading any
        /// other key with the indexer throws KeyNotFoundException. Readonly fixes only the
        /// reference, so entries and arrays can still be changed.
        /// </summary>
        public static readonly Dictionary<int, int[]> OldVersionTextPaddings = new Dictionary<int, int[]>
        {
            { -5, new[] { 1, 1 } },
            { -4, new[] { 2, 1 } },
            { -3, new[] { 2, 2 } },
            { -2, new[] { 3, 2 } },
            { -1, new[] { 5, 4 } },
            { 0, new[] { 7, 5 } },
            { 1, new[] { 8, 7 } },
            { 2, new[] { 12, 11 } },
            { 3, new[] { 16, 16 } },
            { 4, new[] { 24, 21 } },
            { 5, new[] { 33, 29 } },
            { 6, new[] { 48, 39 } },
            { 7, new[] { 66, 53 } },
        };

        /// <summary>
        /// Maps a name to a ushort from 0 to 99, with many names sharing a value: the Breaker,
        /// Disconnector, Separator and Drawout names are all 20, and Text, Label and DigitalDevice
        /// are 99. The default comparer is case-sensitive, and the indexer throws for a name not
        /// listed.
        /// </summary>
        public readonly static Dictionary<string, ushort> Z = new Dictionary<string, ushort>
        {
            {"Container", 0 },
            {"LinkAir", 1 },
            {"LinkCable", 1 },
            {"Arrow", 2 },
            {"Circle", 2 },
            {"Line", 2 },
            {"Rectangle", 2 },
            {"AirLine", 3 },
            {"CableLine", 3 },
            {"ForkBus", 3 },
            {"ForkCablePack", 3 },
            {"ForkSection", 3 },
            {"Junction", 3 },
            {"BusBar", 4 },
            {"Bearing", 5 },
            {"Capacitor", 5 },
            {"CapacitorBank", 5 },
            {"CapacitorBankBigCapacitors", 5 },
            {"CapacitorBankSmallCapacitors", 5 },
            {"Chassis", 5 },
            {"Coil", 5 },
            {"Compensator", 5 },
            {"CurrentTransformer", 5 },
            {"DischargerArc", 5 },
            {"DischargerSparkGap", 5 },
            {"DischargerSphere", 5 },
            {"DischargerTube", 5 },
            {"DischargerValve", 5 },
            {"DischargerWithEarthing", 5 },
            {"DrawoutContact", 5 },
            {"DrawoutFuse", 5 },
            {"Earthing", 5 },
            {"Filter", 5 },
            {"Fuse", 5 },
            {"Generator", 5 },
            {"MotorAsync", 5 },
            {"MotorDirect", 5 },
            {"MotorSync", 5 },
            {"MuftEnd", 5 },
            {"MuftEndBranch", 5 },
            {"MuftEndDirect", 5 },
            {"MuftLineBranch", 5 },
            {"MuftLineJoint", 5 },
            {"OvervoltageSuppressor", 5 },
            {"OvervoltageSuppressorWithEarthing", 5 },
            {"Reactance", 5 },
            {"ReactanceDouble", 5 },
            {"ReactanceShunting", 5 },
            {"VoltageTransformer", 5 },
            {"Transformer", 10 },
            {"Breaker", 20 },
            {"Disconnector", 20 },
            {"GroundDisconnector", 20 },
            {"Separator", 20 },
            {"LoadBreaker", 20 },
            {"DrawoutBreaker", 20 },
            {"DrawoutDisconnector", 20 },
            {"DrawoutSeparator", 20 },
            {"NonIntersection", 30 },
            {"Point", 30 },
            {"PointBearing", 30 },
            {"PointBusBar", 30 },
            {"Text", 99 },
            {"Label", 99 },
            {"DigitalDevice", 99 }
        };

        /// <summary>
        /// Most byte enums here start at 1, leaving 0 unnamed, so a zero read from data is not a
        /// defined member; the ones that do name 0 set it explicitly.
        /// </summary>
        public enum ArrowType : byte
        {
            Single = 1,
            Double,
        }

        public enum BoosterType : byte
        {
            BoosterType2 = 1,
            BoosterType3,
        }

        /// <summary>
        /// A breaker's subtype: the scheme settings give each kind its own breaker style.
        /// </summary>
        public enum BreakerType : byte
        {
            Oil = 1,
            Air,
            Vacuum,
            Cf6,
        }

        public enum CapacitorBankType : byte
        {
            Default = 1,
            Small1,
            Small2,
            Big,
        }

        public enum DischargerType : byte
        {
            SparkGap = 1,
            Tube,
            Valve,
            Sphere,
            Arc,
        }

        /// <summary>
        /// Codes are assigned one by one and grouped by kind rather than by number, so they are not
        /// a sequence; each value is distinct, and a new member needs its own unused explicit
        /// value.
        /// </summary>
        public enum Element : ushort
        {
            Breaker = 41,
            LoadBreaker = 42,
            DrawoutBreaker = 43,

            OldDisconnector = 45,
            OldDisconnector2 = 46,
            DrawoutDisconnector = 49,
            DrawoutSeparator = 50,
            GroundDisconnector = 54,

            Board = 102,
            Automation = 103,

            Lamp = 106,

            Disconnector = 162,
            ShortCircuitorWithoutEarth = 163,
            Separator = 164,
            ShortCircuitor = 398,

            MoldedCircuitBreaker = 399,
            ReclosingDevice = 89,

            Pump = 263,
            Shutter = 270,
            Valve = 289,

            Booster = 6,

            Point = 7,

            NonIntersection = 14,
            Fork = 26,

            OvervoltageSuppressor = 29,

            Earthing = 31,

            Muft = 32,

            Coil = 33,

            CurrentTransformer = 34,

            Discharger = 35,

            OldGenerator = 36,

            Reactance = 37,

            Motor = 39,

            Transformer = 47,

            Chassis = 51,
            DrawoutContact = 52,

            VoltageTransformer = 55,

            Bearing = 146,

            DrawoutFuse = 154,

            OvervoltageSuppressorWithEarthing = 168,

            TransformerUncommon = 169,

            CapacitorBank = 172,

            Generator = 173,

            Compensator = 174,

            Fuse = 203,

            Ktp = 385,
            Ztp = 386,

            Capacitor = 388,

            Filter = 389,

            ReactanceShunting = 397,

            Line = 1,
            Arrow = 2,
            Rectangle = 3,
            Circle = 4,
            Junction = 21,
            AirLine = 22,
            CableLine = 23,
            BusBar = 24,
            Link = 28,
            Container = 310,

            Text = 5,
            Label = 17,
            DigitalDevice = 133,
            DigitalDevice2 = 134,
            Table = 313,
        }

        public enum ForkType : byte
        {
            Bus = 1,
            Section,
            CablePack,
        }

        public enum KtpType : byte
        {
            Ktp = 1,
            Mtp,
            Ktp1,
            Rp,
        }

        public enum LineStyle : byte
        {
            Solid = 1,
            Dash,
            Dot,
            DashDot
        }

        public enum LinkType : byte
        {
            /// <summary>
            /// Starts at 2, so 0 and 1 are undefined.
            /// </summary>
            Air = 2,
            Cable = 3,
        }

        public enum MotorType : byte
        {
            Direct = 1,
            Sync,
            Async,
        }

        public enum MuftType : byte
        {
            End = 1,
            EndDirect,
            EndBranch,
            LineJoint,
            LineBranch,
        }

        public enum OldDisconnectorType : byte
        {
            Disconnector = 1,
            Separator,
            ShortCircuitor,
        }

        public enum OldGeneratorType : byte
        {
            Generator = 1,
            Compensator,
            CapacitorBank,
        }

        public enum OvervoltageSuppressorType : byte
        {
            Default = 1,
            Discharger,
        }

        public enum PointType : byte
        {
            Junction = 1,
            BusBar,
            Bearing,
        }

        public enum ReactanceType : byte
        {
            Single = 1,
            Double,
        }

        public enum SubscriptAlignment : byte
        {
            /// <summary>
            /// OutLeft shares AbsLeft's value, so code matching AbsLeft also handles OutLeft. Any
            /// value outside 1 to 5 sends ElementSubscript's AlongSide to its (0, 0) arm.
            /// </summary>
            AbsLeft = 1,
            Left,
            Center,
            Right,
            AbsRight,
            OutLeft = AbsLeft,
        }

        public enum SubscriptPosition : byte
        {
            /// <summary>
            /// Neither 0 nor anything above 5 is named, and ElementSubscript.PrepareBound returns
            /// without setting a bound for such a value.
            /// </summary>
            Left = 1,
            Top,
            Right,
            Bottom,
            Center,
        }

        public enum FlowDirection : byte
        {
            None = 0,
            Up = 1,
            Down = 2,
            Left = 3,
            Right = 4
        }

        public enum ExtraHorizontalAlignment : byte
        {
            /// <summary>
            /// These two start at 0 while TextVerticalAlignment and TextAlignment start at 1, so
            /// Center is 1 here but 2 there; converting between them by number shifts the meaning.
            /// </summary>
            Left = 0,
            Center = 1,
            Right = 2
        }

        public enum ExtraVerticalAlignment : byte
        {
            Top = 0,
            Center = 1,
            Bottom = 2
        }

        public enum TextVerticalAlignment : byte
        {
            Top = 1,
            Center = 2,
            Bottom = 3
        }

        public enum WindingTapArrow : byte
        {
            None = 0,
            Linear = 1,
            NonLinear = 2,
            Tuning = 3
        }

        public enum TextAlignment : byte
        {
            Left = 1,
            Center,
            Right,
        }

        /// <summary>
        /// Members combine bitwise, e.g. Bold | Italic is 3; ElementSubscript reads only the Bold
        /// and Italic bits when choosing a typeface.
        /// </summary>
        [Flags]
        public enum TextStyles : byte
        {
            Normal = 0,
            Bold = 1,
            Italic = 2,
            Underline = 4,
            StrikeOut = 8,
        }

        /// <summary>
        /// Also combinable bits, so a value of 5 means Auto together with Sn.
        /// </summary>
        [Flags]
        public enum TransformerModes : byte
        {
            None = 0,
            Auto = 1,
            AutoN = 2,
            Sn = 4,
            Split = 8,
        }

        public enum WindingConnector : byte
        {
            None = 0,
            Up,
            Right,
            Down,
            Left,
        }

        public enum WindingScheme : byte
        {
            None = 0,
            Wye,
            Delta,
            WyeWithZero,
            DeltaOpened,
            ThreePhases,
            WyeWithNeutral,
        }

        public enum ZtpType : byte
        {
            Ztp1 = 1,
            Ztp2,
        }
    }
}
