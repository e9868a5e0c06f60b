using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    public class CimEquipmentInfo
    {
        /// <summary>
        /// УИ
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// TOB_Scheme
        /// </summary>
        public int TobScheme { get; set; }

        /// <summary>
        /// TOB_Type
        /// </summary>
        public int TobType { get; set; }

        /// <summary>
        /// TOB_Object
        /// </summary>
        public int TobObject { get; set; }

        /// <summary>
        /// Человекочитаемое отображаемое имя (name_trace или tm_status_name или название типа элемента)
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(Name) 
            ? string.IsNullOrEmpty(TmStatusName) 
                ? ((ModusElement)TobType).GetDescription()
                : TmStatusName
            : Name;

        /// <summary>
        /// Название элемента
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Адрес телесигнала, переданный телеметрией, согласно которому определено текущее состояние оборудования. Пустая строка, если оборудование не формировано по ТС
        /// </summary>
        public string TmStatusAddr { get; set; } = string.Empty;

        /// <summary>
        /// Название телесигнала, состояние которого соответствует текущему состоянию оборудования. Пустая строка, если оборудование не формировано по ТС
        /// </summary>
        public string TmStatusName { get; set; } = string.Empty;
    }
}
