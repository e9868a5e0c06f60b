using System;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Привязка объекта схемы (oik_sch_bindings): к телепараметру, документу, процессу и т. п.
    /// </summary>
    public class TobBinding
    {
        public Guid Id { get; set; }
        public Tob Tob { get; set; }
        public TobBindingType BindingType { get; set; }
        /// <summary>Телепараметр привязки; null, если привязка не к телепараметру.</summary>
        public TmTag TmTag { get; set; }
        /// <summary>Объект, на который ссылается привязка "Ссылка на элемент".</summary>
        public Tob ParentTob { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public int OrderIx { get; set; }

        /// <summary>Адрес телепараметра, а без него - пустая строка.</summary>
        public string NameToDisplay => TmTag == null ? string.Empty : TmTag.TmAddr.ToString();

        public bool IsOperLock => BindingType == TobBindingType.TmOperLock;
        public bool IsGroundOperLock => BindingType == TobBindingType.TmGroundOperLock;
        public bool IsEmergencyDelock => BindingType == TobBindingType.TmEmergencyDelock;

        public override string ToString() => NameToDisplay;
    }
}
