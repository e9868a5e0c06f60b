using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.DataServices;
using System.Collections.Generic;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Плакатная запись
    /// </summary>
    public class Placard
    {
        /// <summary>
        /// Id
        /// </summary>
        public System.Guid Id { get; }

        /// <summary>
        /// Id типа плаката
        /// </summary>
        public int TypeId { get; set; }

        /// <summary>
        /// Тип плаката. Если null - тип исчез из справочника или ID - NULL.
        /// </summary>
        public PlacardType Type { get; set; }

        /// <summary>
        /// Дата и время создания плаката
        /// </summary>
        public System.DateTime CreatedTime { get; set; }

        /// <summary>
        /// Имя автора плаката
        /// </summary>
        public string Operator { get; set; }


        /// <summary>
        /// Порядковый номер (плаката)
        /// </summary>
        public int? Index { get; set; }


        /// <summary>
        /// Комментарий (плаката)
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Присоединение
        /// </summary>
        public Tob Tob { get; set; }

        /// <summary>
        /// Положение текста плаката относительно точки привязки
        /// </summary>
        public PlacardPosition Position { get; set; }

        /// <summary>
        /// Смещение позиции плаката по X.
        /// </summary>
        public int OffsetX { get; set; }
        /// <summary>
        /// Смещение позиции плаката по Y.
        /// </summary>
        public int OffsetY { get; set; }
        /// <summary>
        /// Имя сумещеной точке схемы.
        /// </summary>
        public string EquipmentName { get; set; }

        /// <summary>
        /// Имя типа плаката (синхронное свойство к <see cref="Type"/>)
        /// </summary>
        public string TypeName => Type?.Name;

        /// <summary>
        /// Иконка типа плаката (синхронное свойство к <see cref="Type"/>)
        /// </summary>
        public byte[] TypeIcon => Type?.Icon;

        /// <summary>
        /// Путь и имя файла на схеме, к которому
        /// относится плакат.
        /// </summary>
        public string LocationScheme { get; set; }

        /// <summary>
        /// Наименование объекта, на схемах которого присутствует плакат.
        /// </summary>
        public string LocationObject
        {
            get
            {
                // Precedence: Tob.Name first, then EquipmentName, then Tob.NameOrDefault. For
                // example, with Tob null and EquipmentName empty, the result is null.
                if (string.IsNullOrEmpty(Tob?.Name))
                {
                    if (string.IsNullOrEmpty(EquipmentName))
                        return Tob?.NameOrDefault;
                    return EquipmentName;
                }

                return Tob.Name;
            }
        }

        #region Масштаб плаката

        /// <summary>
        /// Масштаб плаката
        /// </summary>
        public float Scale { get; set; } = 1.0f;

        #endregion Масштаб плаката

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр класса <see cref="Placard"/> с указанным <see cref="Id"/>.
        /// </summary>
        /// <param name="id"><see cref="Id"/> плакатной записи</param>
        public Placard(System.Guid id)
        {
            // Use this constructor when loading existing records. The parameterless one generates
            // a new Id on every call.
            Id = id;
        }

        /// <summary>
        /// Создает новый экземпляр класса <see cref="Placard"/>.
        /// </summary>
        public Placard()
            : this(System.Guid.NewGuid())
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Присоединяет информацию о типе плаката
        /// </summary>
        /// <param name="placardTypes">Словарь с информацией по типам плакатов</param>
        /// <returns><see langword="true"/>, если тип найден и присоединен.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="placardTypes"/> содержит <see langword="null"/></exception>
        public bool TryAttachType(IReadOnlyDictionary<int, PlacardType> placardTypes)
        {
            // Throws ArgumentNullException for a null dictionary, as the exception tag above
            // states.
            System.ArgumentNullException.ThrowIfNull(placardTypes);

            // An unknown TypeId leaves Type as it was, so an earlier attached type is not cleared
            // and TypeName and TypeIcon keep their values.
            if (!placardTypes.TryGetValue(TypeId, out var t)) return false;

            // TypeName and TypeIcon are derived from Type, so attaching the type also fills them.
            Type = t;

            return true;
        }

        #endregion Methods
    }
}
