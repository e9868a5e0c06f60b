using Belbeno.Oik.Tm.Interfaces;
using System;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Привязка устройств к оборудованию схемы
   /// </summary>
   public class CimBinding
   {
      /// <summary>
      /// ИД оборудования, к которому привязывается устройство
      /// </summary>
      public Guid EquipmentId { get; set; }

      /// <summary>
      /// Тип привязки
      /// </summary>
      public CimBindingType BindingType { get; set; }

      /// <summary>
      /// ТМ тег, связанный с этим привязывающим устройством
      /// </summary>
      public TmTag TmTag { get; set; }

      /// <summary>
      /// An unbound binding displays as an empty string rather than null.
      /// </summary>
      public string NameToDisplay => (TmTag == null) ? string.Empty : TmTag.TmAddr.ToString();

      /// <summary>
      /// These flags each test one binding type, so at most one of them is true for a binding.
      /// </summary>
      public bool IsOperLock => BindingType == CimBindingType.TmOperLock;

      public bool IsGroundOperLock => BindingType == CimBindingType.TmGroundOperLock;

      public bool IsEmergencyDelock => BindingType == CimBindingType.TmEmergencyDelock;

      public override string ToString()
      {
         return NameToDisplay;
      }
   }
}
