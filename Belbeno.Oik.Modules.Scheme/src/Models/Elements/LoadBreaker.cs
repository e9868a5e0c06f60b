using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.Models.Elements
{
    /// <summary>
    /// Выключатель нагрузки
    /// </summary>
    public class LoadBreaker : Element, IXyElement, IDeviceElement, IDependableOnTopologyElement
    {
        #region Properties
        public override int Width => 12;

        public override int Height => 16;

        public override bool IsRotateEnabled => true;

        public override bool IsMirrorEnabled => false;

        /// <summary>
        /// Состояние по умолчанию 
        /// 0 - ВКЛ, 
        /// 1 - ОТКЛ
        /// </summary>
        public byte DefaultState { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Painting is handed to a Breaker built on each call, so this symbol looks exactly like a
        /// breaker with the same colour, state and rotation.
        /// </summary>
        public override void Paint(SKCanvas canvas)
        {
            // Bindings are copied to the Breaker, so its status comes from TmReference, Bindings and
            // DefaultState.
            var br = new Breaker
            {
                Color = Color,
                TmReference = TmReference,
                Bindings = Bindings,
                DefaultState = DefaultState,
                RotateAngle = RotateAngle
            };

            br.Paint(canvas);
        }

        #endregion
    }
}
