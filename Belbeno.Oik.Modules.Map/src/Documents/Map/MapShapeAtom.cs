using AppBaseNs.Resources;
using Telerik.Windows.Controls.Map;
using JetBrains.Annotations;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    /// <summary>
    /// «Группирующий» атом формы. Представляет собой набор элементов, из которых
    /// собирается элемент карты подтипа <see cref="MapGeometryEntity"/>.
    /// </summary>
    [PublicAPI]
    public class MapShapeAtom : MapAtom
    {
        [CanBeNull] private MapShapeData _shapeData;


        /// <summary>
        /// Данные элемента формы. Определяет собственно атомарные линии,
        /// образующие квази-сплошной контур формы.
        /// </summary>
        [CanBeNull]
        public MapShapeData ShapeData
        {
            get => _shapeData;
            set
            {
                if (Equals(_shapeData, value))
                    return;
                _shapeData = value;
                NotifyOfPropertyChange(nameof(ShapeData));
            }
        }

        /// <summary>
        /// Shape atoms have no point location or scaling settings. Only ZoomRange and ZIndex are
        /// read from their root attributes.
        /// </summary>
        public override MapAtomType AtomType => MapAtomType.GeometryShape;

        /// <summary>
        /// «Родительский» элемент карты, которому принадлежит данный атом.
        /// </summary>
        public new MapGeometryEntity Owner => (MapGeometryEntity) base.Owner;


        /// <summary>
        /// The owner must be a MapGeometryEntity, because the Owner property casts to that type.
        /// </summary>
        public MapShapeAtom([NotNull] MapGeometryEntity owner)
            : base(owner)
        {
        }
    }
}
