using AppBaseNs.DataPresentation;

using Belbeno.Oik.Tm.Interfaces;

using System;

namespace AppBaseNs.DataPresentation
{
    /// <summary>
    /// Screen row for a placard. Besides the stored fields, it holds type name, icon, location and
    /// equipment name used for display and positioning.
    /// </summary>
    public class PlacardItem
    {
        /// <summary>
        /// Идентификатор записи
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Тип информационной пометки, под которым она сохранена в БД
        /// </summary>
        public int TypeId { get; set; }

        /// <summary>
        /// Время создания записи
        /// </summary>
        public DateTime CreatedTime { get; set; }

        /// <summary>
        /// Обобщающее наименование объекта информационной пометки (напр, фамилия оператора)
        /// </summary>
        public string? Operator { get; set; }

        /// <summary>
        /// Порядковый номер записи табло
        /// </summary>
        public int? Index { get; set; }

        /// <summary>
        /// Прикрепленный комментарий
        /// </summary>
        public string Comment { get; set; } = null!;

        /// <summary>
        /// Объект функции (подразделение, объект или место телеизмерения)
        /// </summary>
        public Tob Tob { get; set; }

        /// <summary>
        /// Наименование типа информационной пометки
        /// </summary>
        public string? TypeName { get; set; }

        /// <summary>
        /// Иконка типа информационной пометки
        /// </summary>
        public byte[] TypeIcon { get; set; } = null!;

        /// <summary>
        /// Каркас позиционирования объекта информационной пометки
        /// </summary>
        public string? LocationScheme { get; set; }

        /// <summary>
        /// Объект, на который нужно позиционироваться в каркасе позиционирования
        /// </summary>
        public string? LocationObject { get; set; }

        /// <summary>
        /// Наименование объекта, который определяет привязка
        /// </summary>
        public string? EquipmentName { get; set; }
    }
}
