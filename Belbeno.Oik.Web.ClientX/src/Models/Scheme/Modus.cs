/*
 * Gathers fixed values for drawing scheme elements: size constants, byte-backed enums naming
 * element variants and options, and two read-only lookup tables. Apart from the two static
 * dictionaries, everything is a constant or an enum. GetScale is the only computation, turning a
 * signed power into a factor that doubles every two steps. OldVersionTextPaddings maps the
 * integers -5 through 7 to pairs of ints, and Z maps element type names to ushort values from 0 to
 * 99.
 */
using System;
using System.Collections.Generic;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    public static class Modus
    {
        /// <summary>
        /// BusBarWeight is the only int constant and the others are float, so expressions mixing it
        /// with them are computed in float.
        /// </summary>
        public const int BusBarWeight = 5;
        public const float EarthHeight = 6;
        public const float EarthBasicWidth = 12;
        public const float DrawoutContactSize = 4;
        public const float DrawoutContactPadding = 5;
        public const float DrawoutSpecialContactPadding = 8;
        public const float DrawoutReversedContactPadding = 10;
        public const float DrawoutTrolleyHeight = 48;
        public const float DefaultFontSize = 8;

        public const string Eol = "#x9";

        /// <summary>
        /// Returns 2 raised to half of scalePower: 2 gives 2, 1 gives about 1.414, and -2 gives
        /// 0.5. Dividing by 2.0 rather than 2 keeps odd powers from truncating; integer division
        /// would turn 1 into 0 and yield 1. Zero short-circuits to exactly 1 without calling
        /// Math.Pow.
        /// </summary>
        public static float GetScale(sbyte scalePower)
        {
            return scalePower == 0 ? 1 : (float) Math.Pow(2, scalePower / 2.0);
        }

        public enum ArrowType : byte
        {
            Single = 1,

            Double = 2
        }

        /// <summary>
        /// Member names do not match their values: BoosterType2 is 1 and BoosterType3 is 2.
        /// </summary>
        public enum BoosterType : byte
        {
            BoosterType2 = 1,

            BoosterType3 = 2
        }

        /// <summary>
        /// Values start at 1, so default(BreakerType), which is 0, matches no named member. The
        /// same holds for every enum here whose first member is 1 or, as in LinkType, 2.
        /// </summary>
        public enum BreakerType : byte
        {
            Oil = 1,

            Air = 2,

            Vacuum = 3,

            Cf6 = 4
        }

        /// <summary>
        /// Only Key is given a value, so Ordinal and Red follow as 2 and 3.
        /// </summary>
        public enum ButtonType : byte
        {
            Key = 1,

            Ordinal,

            Red
        }

        public enum CapacitorBankType : byte
        {
            Default = 1,

            Small1 = 2,

            Small2 = 3,

            Big = 4
        }

        public enum CoilType : byte
        {
            Common = 1,

            Core
        }

        /// <summary>
        /// Implicit numbering makes Tube 2, Valve 3, Sphere 4, Arc 5 and Common 6.
        /// </summary>
        public enum DischargerType : byte
        {
            SparkGap = 1,

            Tube,

            Valve,

            Sphere,

            Arc,

            Common
        }

        /// <summary>
        /// Unlike TextAlignment, these start at 0, so Left is 0 here while TextAlignment.Left is 1.
        /// Casting one to the other by number lands on the neighbouring member, for example Center
        /// here becomes TextAlignment.Left.
        /// </summary>
        public enum ExtraHorizontalAlignment : byte
        {
            Left = 0,

            Center = 1,

            Right = 2
        }

        /// <summary>
        /// TextVerticalAlignment has the same offset: Top is 0 here and 1 there.
        /// </summary>
        public enum ExtraVerticalAlignment : byte
        {
            Top = 0,

            Center = 1,

            Bottom = 2
        }

        /// <summary>
        /// None at 0 makes it the default. Left is 3 and Right is 4 here, while WindingConnector
        /// has Right at 2 and Left at 4, so Up is the only direction with the same number in both.
        /// </summary>
        public enum FlowDirection : byte
        {
            None = 0,

            Up = 1,

            Down = 2,

            Left = 3,

            Right = 4
        }

        public enum ForkType : byte
        {
            Bus = 1,

            Section = 2,

            CablePack = 3
        }

        /// <summary>
        /// Ktp1 holds 3, not 1; Ktp is the member with value 1.
        /// </summary>
        public enum KtpType : byte
        {
            Ktp = 1,

            Mtp = 2,

            Ktp1 = 3,

            Rp = 4
        }

        public enum LineStyle : byte
        {
            Solid = 1,

            Dash = 2,

            Dot = 3,

            DashDot = 4
        }

        /// <summary>
        /// No member has value 1: Air is 2 and Cable is 3, so a stored 1 casts to an unnamed value.
        /// </summary>
        public enum LinkType : byte
        {
            Air = 2,

            Cable = 3
        }

        public enum MotorType : byte
        {
            Direct = 1,

            Sync = 2,

            Async = 3,

            Motor = 4
        }

        public enum MuftType : byte
        {
            End = 1,

            EndDirect = 2,

            EndBranch = 3,

            LineJoint = 4,

            LineBranch = 5
        }

        public enum OldDisconnectorType : byte
        {
            Disconnector = 1,

            Separator,

            ShortCircuitor
        }

        public enum OldGeneratorType : byte
        {
            Generator = 1,

            Compensator,

            CapacitorBank
        }

        /// <summary>
        /// Members after Ovs1 are numbered implicitly from 2 to 6. DischargerCommon is 5 and
        /// DischargerArc is 6, the reverse of Common 6 and Arc 5 in DischargerType.
        /// </summary>
        public enum OvervoltageSuppressorType : byte
        {
            Ovs1 = 1,

            DischargerTube,

            DischargerValve,

            Ovs2,

            DischargerCommon,
            DischargerArc
        }

        public enum PipeConnectorType : byte
        {
            Default = 1,

            Flanged = 2,

            Union = 3,

            Muft = 4
        }

        public enum PipePlugType : byte
        {
            Default = 1,

            Flanged = 2,

            Threaded = 3
        }

        public enum PointType : byte
        {
            Junction = 1,

            BusBar = 2,

            Bearing = 3
        }

        public enum ReactanceType : byte
        {
            Single = 1,

            Double = 2
        }

        public enum SubscriptAlignment : byte
        {
            AbsLeft = 1,

            Left = 2,

            Center = 3,

            Right = 4,

            AbsRight = 5
        }

        public enum SubscriptPosition : byte
        {
            Left = 1,

            Top = 2,

            Right = 3,

            Bottom = 4,

            Center = 5
        }

        public enum TextAlignment : byte
        {
            Left = 1,

            Center = 2,

            Right = 3,
        }

        /// <summary>
        /// Each member is a single bit, so styles combine with |; for example Bold | Underline is
        /// 5. Normal is 0, so HasFlag(TextStyles.Normal) is true for any value, and plain text is
        /// the value equal to Normal.
        /// </summary>
        [Flags] //используется для выполнения побитовых операций (создания битовых масок)
        public enum TextStyles : byte
        {
            Normal = 0,
            Bold = 1,
            Italic = 2,
            Underline = 4,
            StrikeOut = 8
        }

        public enum TextVerticalAlignment : byte
        {
            Top = 1,

            Center = 2,

            Bottom = 3,
        }

        /// <summary>
        /// Uses the same bit layout as TextStyles: Auto | Split is 9, and None is 0 with no bit
        /// set.
        /// </summary>
        [Flags] //используется для выполнения побитовых операций (создания битовых масок)
        public enum TransformerModes : byte
        {
            None = 0,
            Auto = 1,
            AutoN = 2,
            Sn = 4,
            Split = 8
        }

        /// <summary>
        /// Directions run clockwise from Up at 1 to Left at 4, with None at 0 as the default.
        /// </summary>
        public enum WindingConnector : byte
        {
            None = 0,

            Up = 1,

            Right = 2,

            Down = 3,

            Left = 4
        }

        public enum WindingScheme : byte
        {
            None = 0,

            Wye = 1,

            Delta = 2,

            WyeWithZero = 3,

            DeltaOpened = 4,

            ThreePhases = 5,

            WyeWithNeutral = 6
        }

        public enum WindingTapArrow : byte
        {
            None = 0,

            Linear = 1,

            NonLinear = 2,

            Tuning = 3
        }

        public enum ZtpType : byte
        {
            Ztp1 = 1,

            Ztp2 = 2,
        }

        /// <summary>
        /// Each key from -5 to 7 maps to a pair of ints, and neither element decreases as the key
        /// rises: key 0 gives 7 and 5, and key 7 gives 66 and 53. The indexer throws
        /// KeyNotFoundException for any key outside that range, while TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<int, int[]> OldVersionTextPaddings = new()
        {
            {-5, new[] {1, 1}},
            {-4, new[] {2, 1}},
            {-3, new[] {2, 2}},
            {-2, new[] {3, 2}},
            {-1, new[] {5, 4}},
            {0, new[] {7, 5}},
            {1, new[] {8, 7}},
            {2, new[] {12, 11}},
            {3, new[] {16, 16}},
            {4, new[] {24, 21}},
            {5, new[] {33, 29}},
            {6, new[] {48, 39}},
            {7, new[] {66, 53}}
    };

        /// <summary>
        /// Maps element type names to ushort values, and many names share one: Breaker and
        /// Disconnector are both 20, and Label and Text are both 99. Lookups use the default string
        /// comparer, so they are case-sensitive, and "busbar" is not found although "BusBar" maps
        /// to 4. Several keys join a stem to an enum member name, as in ForkBus, MuftEndBranch or
        /// Ztp1, and only that exact spelling is found.
        /// </summary>
        public static readonly Dictionary<string, ushort> Z = new()
        {
            {"Substrate", 0},
            {"Container", 0},
            {"LinkAir", 1},
            {"LinkCable", 1},
            {"Rectangle", 1},
            {"Arc", 2},
            {"Arrow", 2},
            {"Circle", 2},
            {"Line", 2},
            {"Image", 3},
            {"AirLine", 3},
            {"CableLine", 3},
            {"CommunicationLine", 3},
            {"ForkBus", 3},
            {"ForkCablePack", 3},
            {"ForkSection", 3},
            {"Junction", 3},
            {"PipeLine", 3},
            {"PipePlug", 3},
            {"PipePlugFlanged", 3},
            {"PipePlugThreaded", 3},
            {"PipeConnector", 3},
            {"PipeConnectorFlanged", 3},
            {"PipeConnectorUnion", 3},
            {"PipeConnectorMuft", 3},
            {"BusBar", 4},
            {"Bearing", 5},
            {"Capacitor", 5},
            {"CapacitorBank", 5},
            {"CapacitorBankBigCapacitors", 5},
            {"CapacitorBankSmallCapacitors", 5},
            {"Coil", 5},
            {"CoilCore", 5},
            {"Compensator", 5},
            {"CurrentTransformer", 5},
            {"DischargerArc", 5},
            {"DischargerArcWithEarthing", 5},
            {"DischargerCommon", 5},
            {"DischargerCommonWithEarthing", 5},
            {"DischargerSparkGap", 5},
            {"DischargerSphere", 5},
            {"DischargerTube", 5},
            {"DischargerTubeWithEarthing", 5},
            {"DischargerValve", 5},
            {"DischargerValveWithEarthing", 5},
            {"Earthing", 5},
            {"Filter", 5},
            {"Fuse", 5},
            {"Generator", 5},
            {"Ktp", 5},
            {"Ktp1", 5},
            {"MotorAsync", 5},
            {"MotorDirect", 5},
            {"MotorSync", 5},
            {"Mtp", 5},
            {"MuftEnd", 5},
            {"MuftEndBranch", 5},
            {"MuftEndDirect", 5},
            {"MuftLineBranch", 5},
            {"MuftLineJoint", 5},
            {"OvervoltageSuppressor", 5},
            {"OvervoltageSuppressor1WithEarthing", 5},
            {"OvervoltageSuppressor2WithEarthing", 5},
            {"Reactance", 5},
            {"ReactanceDouble", 5},
            {"ReactanceShunting", 5},
            {"Rp", 5},
            {"VoltageTransformer", 5},
            {"Ztp1", 5},
            {"Ztp2", 5},
            {"Substation", 5},
            {"Transformer", 10},
            {"Board", 19},
            {"Lamp", 19},
            {"Blinker", 19},
            {"ButtonKey", 19},
            {"ButtonRed", 19},
            {"ButtonOrdinal", 19},
            {"Handle", 19},
            {"Breaker", 20},
            {"Chassis", 20},
            {"Disconnector", 20},
            {"DrawoutBreaker", 20},
            {"DrawoutContact", 20},
            {"DrawoutDisconnector", 20},
            {"DrawoutFuse", 20},
            {"DrawoutSeparator", 20},
            {"FuseDisconnector", 20},
            {"GroundDisconnector", 20},
            {"LoadBreaker", 20},
            {"Pump", 20},
            {"Separator", 20},
            {"ShortCircuitor", 20},
            {"Valve", 20},
            {"DoublePoleSwitch", 20},
            {"NonIntersection", 30},
            {"Fastening", 30},
            {"Point", 30},
            {"PointBearing", 30},
            {"PointBusBar", 30},
            {"DigitalDevice", 99},
            {"Label", 99},
            {"Table", 99},
            {"Text", 99},
        };
    }
}
