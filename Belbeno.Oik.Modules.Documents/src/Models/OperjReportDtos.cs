/*
 * Flat, init-only shapes for report output, covering telemetry statuses, telemetry analogs and
 * placards, plus extension methods that build them from the telemetry and placard models. The
 * telemetry address appears both as its string form and as separate channel, RTU and point
 * numbers. The display flags are joined into one comma-separated string, so a report can bind to
 * plain values.
 */
using System;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Documents.Models
{
    /// <summary>
    /// Init-only properties mean an instance is filled by its object initializer and is not changed
    /// afterwards.
    /// </summary>
    internal class ReportTmStatusDto
    {
        public string TmAddr { get; init; }

        public int TmAddrCh { get; init; }

        public int TmAddrRtu { get; init; }

        public int TmAddrPoint { get; init; }

        public string Name { get; init; }

        public int Importance { get; init; }

        public int Status { get; init; }

        public TmFlags Flags { get; init; }

        public TmS2Flags S2Flags { get; init; }

        public DateTime? ChangeTime { get; init; }

        public string ValueToDisplay { get; init; }

        public string FlagsToDisplay { get; init; }
    }

    internal class ReportTmAnalogDto
    {
        public string TmAddr { get; init; }

        public int TmAddrCh { get; init; }

        public int TmAddrRtu { get; init; }

        public int TmAddrPoint { get; init; }

        public string Name { get; init; }

        public string Unit { get; init; }

        public float Value { get; init; }

        public TmFlags Flags { get; init; }

        public DateTime? ChangeTime { get; init; }

        public string ValueToDisplay { get; init; }

        public string FlagsToDisplay { get; init; }
    }

    internal class ReportPlacardDto
    {
        public Guid Id { get; init; }

        public DateTime CreatedTime { get; init; }

        public string Operator { get; init; }

        public int? Index { get; init; }

        public string Comment { get; init; }

        public string TypeName { get; init; }

        public string LocationScheme { get; init; }

        public string LocationObject { get; init; }
    }

    internal static class ReportItemMapperExtensions
    {
        /// <summary>
        /// The address is split three ways so reports can sort or group by channel, RTU or point
        /// without parsing the string form. Several display flags are joined with commas and no
        /// spaces, so two flags A and B become "A,B".
        /// </summary>
        public static ReportTmStatusDto MapToReportDto(this TmStatus src) => new ReportTmStatusDto
        {
            TmAddr = src.TmAddr.ToString(),
            TmAddrCh = src.TmAddr.Ch,
            TmAddrRtu = src.TmAddr.Rtu,
            TmAddrPoint = src.TmAddr.Point,
            Name = src.Name,
            Importance = src.Importance,
            Status = src.Status,
            Flags = src.Flags,
            S2Flags = src.S2Flags,
            ChangeTime = src.ChangeTime,
            ValueToDisplay = src.ValueToDisplay,
            FlagsToDisplay = string.Join(",", src.FlagsToDisplay),
        };

        /// <summary>
        /// Same as the status mapping minus importance, status and S2 flags, plus the unit and the
        /// raw float value next to the formatted ValueToDisplay.
        /// </summary>
        public static ReportTmAnalogDto MapToReportDto(this TmAnalog src) => new ReportTmAnalogDto
        {
            TmAddr = src.TmAddr.ToString(),
            TmAddrCh = src.TmAddr.Ch,
            TmAddrRtu = src.TmAddr.Rtu,
            TmAddrPoint = src.TmAddr.Point,
            Name = src.Name,
            Unit = src.Unit,
            Value = src.Value,
            Flags = src.Flags,
            ChangeTime = src.ChangeTime,
            ValueToDisplay = src.ValueToDisplay,
            FlagsToDisplay = string.Join(",", src.FlagsToDisplay),
        };

        /// <summary>
        /// Placards are copied field for field; Index stays nullable and Comment is passed through
        /// as is.
        /// </summary>
        public static ReportPlacardDto MapToReportDto(this Placard src) => new ReportPlacardDto
        {
            Id = src.Id,
            CreatedTime = src.CreatedTime,
            Operator = src.Operator,
            Index = src.Index,
            Comment = src.Comment,
            TypeName = src.TypeName,
            LocationScheme = src.LocationScheme,
            LocationObject = src.LocationObject,
        };
    }
}
