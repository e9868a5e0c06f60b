/*
 * Code-behind for the tech-parameters editor. It builds the XAML tree and lets the view model
 * force a redraw of the Canvas element.
 */
using Belbeno.Oik.Modules.Scheme.Interfaces;
using System.Windows.Controls;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;

namespace Belbeno.Oik.Modules.Scheme.Screens.TmAnalogTechParametersEditor
{
    public partial class TmAnalogTechParametersEditorView : UserControl, ITmAnalogTechParametersEditorView
    {
        public TmAnalogTechParametersEditorView() => InitializeComponent();
        public void InvalidateCanvas() => Canvas.InvalidateVisual();   
    }
}
