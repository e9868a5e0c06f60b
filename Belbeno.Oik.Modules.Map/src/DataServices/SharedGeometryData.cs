using JetBrains.Annotations;

namespace Belbeno.Oik.Modules.Map.DataServices
{
    /// <summary>
    /// Данные геометрии объекта карты, представляемого как один элемент типа
    /// <see cref="MapGeometryEntity"/> и его подтипов.
    /// </summary>
    [PublicAPI]
    public class SharedGeometryData : SharedEntityData
    {
        /// <summary>
        /// Текст геометрии.
        /// </summary>
        public string GeometryText { get; set; }


        /// <summary>
        /// Applies the base entity data first, then replaces the geometry text with the one from
        /// the DTO.
        /// </summary>
        public override void ApplyData(MapEntityDto dto)
        {
            base.ApplyData(dto);
            GeometryText = dto.GeometryText;
        }
    }
}
