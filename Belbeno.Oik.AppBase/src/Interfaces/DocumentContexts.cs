using System;
using System.Collections.Generic;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.TmServices;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// What the shell hands a report document it opens: the data the report shows (one kind per
    /// report specialty), the switch form's id, and the report's and tab's names.
    /// </summary>
    public class ReportContext
    {
        public Guid Id { get; set; }
        public List<TmAddr> TmAddrList { get; set; }
        public List<TmEvent> Events { get; set; }
        public List<TmUnionEventProxy> UnionEvents { get; set; }
        public List<TmAlert> Alerts { get; set; }
        public List<TmStatus> Statuses { get; set; }
        public List<TmAnalog> Analogs { get; set; }
        public List<Placard> Placards { get; set; }
        public List<OperjRecordDto> OperjRecords { get; set; }
        public FrequencyControlResult ControlResult { get; set; }
        public string ReportName { get; set; }
        public string TabName { get; set; }
    }

    /// <summary>
    /// A chart's state: its series (addresses, special names, visibility), source, data mode, time
    /// span or interval, live mode and what it shows. The shell opens a chart with it; the chart
    /// saves its state in it. A mode left null (a context saved before it existed) keeps the chart's own.
    /// </summary>
    public class ChartContext
    {
        public string DisplayName { get; set; }
        public List<TmAddr> TmAddrList { get; set; }
        public List<string> SpecialNames { get; set; }
        public List<bool> VisiblilityList { get; set; }
        public ChartSourceType? ChartSourceType { get; set; }
        public ChartDataMode? DataMode { get; set; }
        public ChartTimeSpan? ChartTimeSpan { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool LiveMode { get; set; }
        public bool? MultiSeriesMode { get; set; }
        public bool? TechParamsVisible { get; set; }
        public bool? IsTableVisible { get; set; }
        public bool IsMinMaxVisible { get; set; }
        public bool IsInstantValuesMode { get; set; }
        public bool? IsPointsVisible { get; set; }
        public bool? IsSeriesPanelVisible { get; set; }
    }

    /// <summary>What the map is opened with: the placemark or address to show, and whether it is in edit mode.</summary>
    public class MapV2Context
    {
        public Guid? PlacemarkToHighlight { get; set; }
        public TmAddr TmAddrToHighlight { get; set; }
        public bool IsEditMode { get; set; }
    }

    /// <summary>The events archive opened with a filter, run at once or only filled in.</summary>
    public partial class EventsFilterDocumentContext
    {
        public TmEventFilter Filter { get; set; }
        public bool ExecuteQuery { get; set; }
    }
}
