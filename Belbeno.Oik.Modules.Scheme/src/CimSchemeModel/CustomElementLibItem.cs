/*
 * Immutable record of a custom scheme element: an identifier, integer width and height, and
 * separate SkiaSharp paths stored as PathOn and PathOff.
 */
using SkiaSharp;
using System;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    public class CustomElementLibItem
    {
        public Guid Id { get; }
        public int Width { get; }
        public int Height { get; }
        public SKPath PathOn { get; }
        public SKPath PathOff { get; }

        public CustomElementLibItem(Guid id, int width, int height, SKPath pathOn, SKPath pathOff)
        {
            Id = id;
            Width = width;
            Height = height;
            PathOn = pathOn;
            PathOff = pathOff;
        }
    }
}
