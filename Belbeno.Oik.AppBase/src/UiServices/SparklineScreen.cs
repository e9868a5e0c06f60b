/*
 * Backs a small line chart: it holds chart parameters, a bindable list of points and a tooltip
 * that describes the time span shown. UpdateParameters stores the tooltip's first line but does
 * not rebuild the tooltip, so the new line only appears on the next UpdatePoints call. Each point
 * update refills the collection with notifications suspended, rebuilds the tooltip, raises
 * HasPoints and asks the attached view to redraw. The view is handed its model when it loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;


// ReSharper disable once CheckNamespace
namespace AppBaseNs.UiServices;

public class SparklineScreen : InnerScreenLight, ISparklineScreen
{
    private const string TooltipTimeFormat = "HH:mm:ss";

    private string _toolTipFirstLine;
    private string _toolTip;


    public IObservableCollection<ChartPoint> Points { get; }

    public ChartParameters Parameters { get; private set; }

    public bool HasPoints => Points.Count > 0;

    public string ToolTip
    {
        get { return _toolTip; }
        set { SetPropertyValue(ref _toolTip, value); }
    }


    public AppearanceType AppearanceType { get; }

    public ResourceDescriptor Stroke { get; }


    protected ISparklineScreenView View => base.View as ISparklineScreenView;



    public SparklineScreen(AppearanceType appearanceType)
    {
        AppearanceType = appearanceType;
        OverrideViewType(typeof(SparklineScreenView));

        Points = new BindableCollection<ChartPoint>();

        // The DataGrid appearance gets the second stroke brush, and every other appearance gets
        // the first.
        if (appearanceType == AppearanceType.DataGrid)
        {
            Stroke = BrushDescriptors.SparklineStrokeBrush2;
        }
        else
        {
            Stroke = BrushDescriptors.SparklineStrokeBrush1;
        }
    }


    protected override void OnViewLoaded(object view)
    {
        View.OnModelLoaded(this);
    }


    public void UpdateParameters(TmAnalogTechParameters analogTechParameters, string toolTipFirstLine = null)
    {
        Parameters = ChartParameters.Create(analogTechParameters);

        _toolTipFirstLine = toolTipFirstLine;

        NotifyOfPropertyChange(() => Parameters);
    }


    public void UpdatePoints(IList<ITmAnalogRetro> points)
    {
        // Unreliable samples are dropped, and null input becomes an empty array, so the chart is
        // cleared rather than left stale.
        var arr = points?.Where(p => p.IsUnreliable == false)
                         .Select(p => new ChartPoint(p.Time, p.Value))
                         .ToArray()
                  ?? Array.Empty<ChartPoint>();

        UpdatePoints(arr);
    }

    public void UpdatePoints(IList<ChartPoint> points)
    {
        // Suspending notifications lets the clear and the bulk add surface as one Refresh instead
        // of an event per item.
        Points.IsNotifying = false;
        Points.Clear();

        if (points != null)
        {
            Points.AddRange(points);
        }

        Points.IsNotifying = true;
        Points.Refresh();

        // With two or more points, the tooltip spans the first and last points in list order, so
        // 10:00:00 and 10:05:00 give "От 10:00:00 до 10:05:00". With fewer points, only the first
        // line is shown.
        if (points != null && points.Count > 1)
        {
            var prefix = !String.IsNullOrEmpty(_toolTipFirstLine) ? $"{_toolTipFirstLine}{Environment.NewLine}" : null;
            ToolTip = $"{prefix}От {points.First().Time.ToString(TooltipTimeFormat)} до {points.Last().Time.ToString(TooltipTimeFormat)}";
        }
        else
        {
            ToolTip = _toolTipFirstLine;
        }

        // HasPoints is computed, so its change has to be raised by hand.
        NotifyOfPropertyChange(() => HasPoints);
        Redraw();
    }


    public void Redraw()
    {
        // Before the view loads, View is null and redrawing does nothing.
        View?.Redraw();
    }
}
