/*
 * Holds a widget's scene position, factory and document keys, and an overlay that Scene.AddWidget
 * leaves unset.
 */
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Models
{
    public class SceneWidget
    {
        public float X { get; set; }
        public float Y { get; set; }
        public VarKey FactoryId { get; set; }
        public VarKey DocId { get; set; }

        public IOverlayDocument Overlay { get; set; }
    }
}
