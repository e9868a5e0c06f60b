namespace Belbeno.Oik.Tm.Db
{
    /// <summary>
    /// Тип привязки в oik_sch_bindings.binding_type; значения - как у TobBindingType.
    /// </summary>
    public enum TmBindingType
    {
        BintTmStatus = 4,
    }

    /// <summary>
    /// Известные типы элементов схемы (oik_cim_equipment.scheme_item_type).
    /// </summary>
    public enum TypeRefKnown
    {
        /// <summary>Собственный источник питания.</summary>
        CtItemOurPower = 16,
        /// <summary>Заземлитель.</summary>
        CtItemGbb = 20,
        /// <summary>Стационарный заземлитель.</summary>
        CtItemGbbStat = 21,
    }
}
