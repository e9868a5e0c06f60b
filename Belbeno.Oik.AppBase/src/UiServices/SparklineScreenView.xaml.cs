/*
 * Code-behind of the sparkline view: it keeps its model once loaded and gives the widget
 * appearance a background bound by resource reference, so it follows theme changes. Redraw
 * requests do nothing here.
 */
using System;
using System.Windows;
using AppBaseNs.Interfaces;


// ReSharper disable once CheckNamespace
namespace AppBaseNs.UiServices;

public partial class SparklineScreenView : ISparklineScreenView
{
    private ISparklineScreen _viewModel;


    public SparklineScreenView()
    {
        InitializeComponent();
    }


    void ISparklineScreenView.OnModelLoaded(ISparklineScreen viewModel)
    {
        _viewModel = viewModel;

        // A null model throws here.
        ArgumentNullException.ThrowIfNull(_viewModel, "ISparklineScreen");

        if (viewModel.AppearanceType == AppearanceType.Widget)
        {
            SetResourceReference(BackgroundProperty, AppBaseNs.Resources.CrKeys.BgColor);
        }
    }

    void ISparklineScreenView.Redraw()
    {
    }
}
