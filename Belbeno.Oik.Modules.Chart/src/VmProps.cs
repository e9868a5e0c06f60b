using System.Runtime.InteropServices;
using System.ComponentModel;
// ReSharper disable ConvertToSingletonProperty

namespace Belbeno.Oik.Modules.Chart
{
	/// <summary>
	/// Contains cached property changed event args for all properties that are set in code.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("PropertyChanged.Fody", "4.1.0.0")]
	[System.Diagnostics.DebuggerNonUserCode]
	internal static class VmProps
	{
		// ReSharper disable InconsistentNaming
		internal static readonly PropertyChangedEventArgs _timeSpan = new PropertyChangedEventArgs("_timeSpan");
		internal static readonly PropertyChangedEventArgs ActualDateEnd = new PropertyChangedEventArgs("ActualDateEnd");
		internal static readonly PropertyChangedEventArgs ActualDateStart = new PropertyChangedEventArgs("ActualDateStart");
		internal static readonly PropertyChangedEventArgs Caption = new PropertyChangedEventArgs("Caption");
		internal static readonly PropertyChangedEventArgs ChartSourceType = new PropertyChangedEventArgs("ChartSourceType");
		internal static readonly PropertyChangedEventArgs CntSeries = new PropertyChangedEventArgs("CntSeries");
		internal static readonly PropertyChangedEventArgs ColorSeries = new PropertyChangedEventArgs("ColorSeries");
		internal static readonly PropertyChangedEventArgs Config = new PropertyChangedEventArgs("Config");
		internal static readonly PropertyChangedEventArgs CurrentOscillogram = new PropertyChangedEventArgs("CurrentOscillogram");
		internal static readonly PropertyChangedEventArgs CurrentValue = new PropertyChangedEventArgs("CurrentValue");
		internal static readonly PropertyChangedEventArgs CurrentValueTime = new PropertyChangedEventArgs("CurrentValueTime");
		internal static readonly PropertyChangedEventArgs DataMode = new PropertyChangedEventArgs("DataMode");
		internal static readonly PropertyChangedEventArgs DataModeList = new PropertyChangedEventArgs("DataModeList");
		internal static readonly PropertyChangedEventArgs DataModeName = new PropertyChangedEventArgs("DataModeName");
		internal static readonly PropertyChangedEventArgs DataModeShortName = new PropertyChangedEventArgs("DataModeShortName");
		internal static readonly PropertyChangedEventArgs DateEnd = new PropertyChangedEventArgs("DateEnd");
		internal static readonly PropertyChangedEventArgs DateStart = new PropertyChangedEventArgs("DateStart");
		internal static readonly PropertyChangedEventArgs DisplayMax = new PropertyChangedEventArgs("DisplayMax");
		internal static readonly PropertyChangedEventArgs DisplayMin = new PropertyChangedEventArgs("DisplayMin");
		internal static readonly PropertyChangedEventArgs EffectiveStep = new PropertyChangedEventArgs("EffectiveStep");
		internal static readonly PropertyChangedEventArgs EnableChangeChart = new PropertyChangedEventArgs("EnableChangeChart");
		internal static readonly PropertyChangedEventArgs ErrorMessage = new PropertyChangedEventArgs("ErrorMessage");
		internal static readonly PropertyChangedEventArgs From = new PropertyChangedEventArgs("From");
		internal static readonly PropertyChangedEventArgs FullName = new PropertyChangedEventArgs("FullName");
		internal static readonly PropertyChangedEventArgs GlobalMaxTime = new PropertyChangedEventArgs("GlobalMaxTime");
		internal static readonly PropertyChangedEventArgs GlobalMinTime = new PropertyChangedEventArgs("GlobalMinTime");
		internal static readonly PropertyChangedEventArgs HasSeries1 = new PropertyChangedEventArgs("HasSeries1");
		internal static readonly PropertyChangedEventArgs HasSeries2 = new PropertyChangedEventArgs("HasSeries2");
		internal static readonly PropertyChangedEventArgs HasSeries3 = new PropertyChangedEventArgs("HasSeries3");
		internal static readonly PropertyChangedEventArgs HasSeries4 = new PropertyChangedEventArgs("HasSeries4");
		internal static readonly PropertyChangedEventArgs Index = new PropertyChangedEventArgs("Index");
		internal static readonly PropertyChangedEventArgs Interval = new PropertyChangedEventArgs("Interval");
		internal static readonly PropertyChangedEventArgs IntervalTemplate = new PropertyChangedEventArgs("IntervalTemplate");
		internal static readonly PropertyChangedEventArgs IsAKF = new PropertyChangedEventArgs("IsAKF");
		internal static readonly PropertyChangedEventArgs IsAllInOneChartVisible = new PropertyChangedEventArgs("IsAllInOneChartVisible");
		internal static readonly PropertyChangedEventArgs IsAverageMode = new PropertyChangedEventArgs("IsAverageMode");
		internal static readonly PropertyChangedEventArgs IsBusy = new PropertyChangedEventArgs("IsBusy");
		internal static readonly PropertyChangedEventArgs IsButtonStopVisible = new PropertyChangedEventArgs("IsButtonStopVisible");
		internal static readonly PropertyChangedEventArgs IsCatalogHintVisible = new PropertyChangedEventArgs("IsCatalogHintVisible");
		internal static readonly PropertyChangedEventArgs IsCatalogLoaded = new PropertyChangedEventArgs("IsCatalogLoaded");
		internal static readonly PropertyChangedEventArgs IsDataModeVisible = new PropertyChangedEventArgs("IsDataModeVisible");
		internal static readonly PropertyChangedEventArgs IsDeleteEnable = new PropertyChangedEventArgs("IsDeleteEnable");
		internal static readonly PropertyChangedEventArgs IsEnabledChart = new PropertyChangedEventArgs("IsEnabledChart");
		internal static readonly PropertyChangedEventArgs IsEnableSteps = new PropertyChangedEventArgs("IsEnableSteps");
		internal static readonly PropertyChangedEventArgs IsInstantValuesMode = new PropertyChangedEventArgs("IsInstantValuesMode");
		internal static readonly PropertyChangedEventArgs IsLineMainVisible = new PropertyChangedEventArgs("IsLineMainVisible");
		internal static readonly PropertyChangedEventArgs IsLiveMode = new PropertyChangedEventArgs("IsLiveMode");
		internal static readonly PropertyChangedEventArgs IsMinMaxMainVisible = new PropertyChangedEventArgs("IsMinMaxMainVisible");
		internal static readonly PropertyChangedEventArgs IsMinMaxVisible = new PropertyChangedEventArgs("IsMinMaxVisible");
		internal static readonly PropertyChangedEventArgs IsMulti = new PropertyChangedEventArgs("IsMulti");
		internal static readonly PropertyChangedEventArgs IsMultiChartVisible = new PropertyChangedEventArgs("IsMultiChartVisible");
		internal static readonly PropertyChangedEventArgs IsMultiSeriesMode = new PropertyChangedEventArgs("IsMultiSeriesMode");
		internal static readonly PropertyChangedEventArgs IsMultiVisible = new PropertyChangedEventArgs("IsMultiVisible");
		internal static readonly PropertyChangedEventArgs IsMultiVisibleStat = new PropertyChangedEventArgs("IsMultiVisibleStat");
		internal static readonly PropertyChangedEventArgs IsPeriodicUpdateEnabled = new PropertyChangedEventArgs("IsPeriodicUpdateEnabled");
		internal static readonly PropertyChangedEventArgs IsPointMainVisible = new PropertyChangedEventArgs("IsPointMainVisible");
		internal static readonly PropertyChangedEventArgs IsPointsVisible = new PropertyChangedEventArgs("IsPointsVisible");
		internal static readonly PropertyChangedEventArgs IsReady = new PropertyChangedEventArgs("IsReady");
		internal static readonly PropertyChangedEventArgs IsRetroMode = new PropertyChangedEventArgs("IsRetroMode");
		internal static readonly PropertyChangedEventArgs IsSeriesPanelVisible = new PropertyChangedEventArgs("IsSeriesPanelVisible");
		internal static readonly PropertyChangedEventArgs IsShowTimePicker = new PropertyChangedEventArgs("IsShowTimePicker");
		internal static readonly PropertyChangedEventArgs IsSingleSeries = new PropertyChangedEventArgs("IsSingleSeries");
		internal static readonly PropertyChangedEventArgs IsStatus = new PropertyChangedEventArgs("IsStatus");
		internal static readonly PropertyChangedEventArgs IsStepVisible = new PropertyChangedEventArgs("IsStepVisible");
		internal static readonly PropertyChangedEventArgs IsTableVisible = new PropertyChangedEventArgs("IsTableVisible");
		internal static readonly PropertyChangedEventArgs IsTechParamsVisible = new PropertyChangedEventArgs("IsTechParamsVisible");
		internal static readonly PropertyChangedEventArgs IsThisModeEnabled = new PropertyChangedEventArgs("IsThisModeEnabled");
		internal static readonly PropertyChangedEventArgs IsUnreliable = new PropertyChangedEventArgs("IsUnreliable");
		internal static readonly PropertyChangedEventArgs IsUnreliableText = new PropertyChangedEventArgs("IsUnreliableText");
		internal static readonly PropertyChangedEventArgs IsValid = new PropertyChangedEventArgs("IsValid");
		internal static readonly PropertyChangedEventArgs IsVisible = new PropertyChangedEventArgs("IsVisible");
		internal static readonly PropertyChangedEventArgs IsVisibleCurrentValue = new PropertyChangedEventArgs("IsVisibleCurrentValue");
		internal static readonly PropertyChangedEventArgs LabelFormat = new PropertyChangedEventArgs("LabelFormat");
		internal static readonly PropertyChangedEventArgs LastValueWithUnit = new PropertyChangedEventArgs("LastValueWithUnit");
		internal static readonly PropertyChangedEventArgs Line = new PropertyChangedEventArgs("Line");
		internal static readonly PropertyChangedEventArgs MaxY = new PropertyChangedEventArgs("MaxY");
		internal static readonly PropertyChangedEventArgs MaxZoom = new PropertyChangedEventArgs("MaxZoom");
		internal static readonly PropertyChangedEventArgs MinY = new PropertyChangedEventArgs("MinY");
		internal static readonly PropertyChangedEventArgs multiZoom = new PropertyChangedEventArgs("multiZoom");
		internal static readonly PropertyChangedEventArgs PanOffset = new PropertyChangedEventArgs("PanOffset");
		internal static readonly PropertyChangedEventArgs Parameters = new PropertyChangedEventArgs("Parameters");
		internal static readonly PropertyChangedEventArgs Points = new PropertyChangedEventArgs("Points");
		internal static readonly PropertyChangedEventArgs PosMain = new PropertyChangedEventArgs("PosMain");
		internal static readonly PropertyChangedEventArgs Progress = new PropertyChangedEventArgs("Progress");
		internal static readonly PropertyChangedEventArgs RetroList = new PropertyChangedEventArgs("RetroList");
		internal static readonly PropertyChangedEventArgs RetroName = new PropertyChangedEventArgs("RetroName");
		internal static readonly PropertyChangedEventArgs RetroSteps = new PropertyChangedEventArgs("RetroSteps");
		internal static readonly PropertyChangedEventArgs RowHeight1 = new PropertyChangedEventArgs("RowHeight1");
		internal static readonly PropertyChangedEventArgs RowHeight2 = new PropertyChangedEventArgs("RowHeight2");
		internal static readonly PropertyChangedEventArgs RowHeight3 = new PropertyChangedEventArgs("RowHeight3");
		internal static readonly PropertyChangedEventArgs RowHeight4 = new PropertyChangedEventArgs("RowHeight4");
		internal static readonly PropertyChangedEventArgs Series = new PropertyChangedEventArgs("Series");
		internal static readonly PropertyChangedEventArgs SeriesList = new PropertyChangedEventArgs("SeriesList");
		internal static readonly PropertyChangedEventArgs SeriesName = new PropertyChangedEventArgs("SeriesName");
		internal static readonly PropertyChangedEventArgs SnapMode = new PropertyChangedEventArgs("SnapMode");
		internal static readonly PropertyChangedEventArgs StepCaption = new PropertyChangedEventArgs("StepCaption");
		internal static readonly PropertyChangedEventArgs StepList = new PropertyChangedEventArgs("StepList");
		internal static readonly PropertyChangedEventArgs StepName = new PropertyChangedEventArgs("StepName");
		internal static readonly PropertyChangedEventArgs Stroke = new PropertyChangedEventArgs("Stroke");
		internal static readonly PropertyChangedEventArgs TechZoneParams = new PropertyChangedEventArgs("TechZoneParams");
		internal static readonly PropertyChangedEventArgs TemplateName = new PropertyChangedEventArgs("TemplateName");
		internal static readonly PropertyChangedEventArgs TimeColumn = new PropertyChangedEventArgs("TimeColumn");
		internal static readonly PropertyChangedEventArgs TmAnalog = new PropertyChangedEventArgs("TmAnalog");
		internal static readonly PropertyChangedEventArgs To = new PropertyChangedEventArgs("To");
		internal static readonly PropertyChangedEventArgs Unit = new PropertyChangedEventArgs("Unit");
		internal static readonly PropertyChangedEventArgs Value = new PropertyChangedEventArgs("Value");
		internal static readonly PropertyChangedEventArgs ValueWithUnit = new PropertyChangedEventArgs("ValueWithUnit");
		internal static readonly PropertyChangedEventArgs Visible = new PropertyChangedEventArgs("Visible");
		internal static readonly PropertyChangedEventArgs VisiblilityStates = new PropertyChangedEventArgs("VisiblilityStates");
		internal static readonly PropertyChangedEventArgs Zoom = new PropertyChangedEventArgs("Zoom");
		internal static readonly PropertyChangedEventArgs ZoomMain = new PropertyChangedEventArgs("ZoomMain");
		internal static readonly PropertyChangedEventArgs ZoomMode = new PropertyChangedEventArgs("ZoomMode");
		// ReSharper restore InconsistentNaming
	}
}
