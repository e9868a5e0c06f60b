/*
 * Code-behind for the analog parameter editor view, exposing InvalidateCanvas so code holding the
 * view interface can request a redraw.
 */
using System.Windows;
using System.Windows.Controls;
using SkiaSharp.Views.WPF;
using SkiaSharp;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs.TmAnalogTechParametersEditor
{
    public partial class TmAnalogTechParametersEditorView : UserControl, ITmAnalogTechParametersEditorView
    {
        public TmAnalogTechParametersEditorView()
        {
            InitializeComponent();
        }


        public void InvalidateCanvas()
        {
            // InvalidateVisual schedules a new render pass of the Canvas element.
            Canvas.InvalidateVisual();
        }
    }
}
