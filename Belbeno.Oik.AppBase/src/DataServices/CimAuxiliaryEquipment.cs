using System;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Класс представляет объект CIM типа вспомогательное оборудование
   /// </summary>
   public class CimAuxiliaryEquipment : CimEquipment
   {
      /// <summary>
      /// Auxiliary equipment, kept apart from conducting equipment.
      /// </summary>
      public CimAuxiliaryEquipment(Guid id, int classId, string name) : base(id, classId, name)
      {
      }
   }
}
