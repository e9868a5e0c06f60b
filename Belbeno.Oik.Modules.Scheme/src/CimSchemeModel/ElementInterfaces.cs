using System.Collections.Generic;
using static Belbeno.Oik.Modules.Scheme.Model.Util;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    /// <summary>
    /// Implemented by elements that show an analog value as text.
    /// </summary>
    public interface IAnalogElement
    {
        string MainText { get; }
        void UpdateText();
        /// <summary>
        /// Takes the new color and leaves the element alone when it already has that color.
        /// </summary>
        void UpdateColorIfChanged(SKColor newColor);
    }

    /// <summary>
    /// Implemented by elements whose look depends on the network topology.
    /// </summary>
    public interface IDependableOnTopologyElement
    {
        void UpdateTopology();
    }

    public interface IDeviceElement
    {
        bool IsOnByDefault { set; }
    }

    public interface IFigureElement
    {
        byte Weight { set; }
        int FigureWidth { set; }
        int FigureHeight { set; }
    }

    public interface IResizableElement
    {
        void Resize();
    }

    /// <summary>
    /// Takes a list of points for elements drawn from several coordinates.
    /// </summary>
    public interface IXyComplexElement
    {
        List<Xy> Xy { set; }
    }

    /// <summary>
    /// An element placed by its centre X, Y, unlike the elements spanning X1, Y1 to X2, Y2.
    /// </summary>
    public interface IXyElement
    {
    }

    /// <summary>
    /// A grounding device: the normally-off mark follows the grounding setting, not the non-grounding one.
    /// </summary>
    public interface IGroundingDeviceElement
    {
    }
}
