using System;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Класс представляет объект CIM типа Подстанция (т.е. EquipmentContainer нижнего уровня)
   /// </summary>
   public class CimSubstation : CimEquipmentContainer
   {
      /// <summary>
      /// Top of the path chain; it has no parent, so its path is its own name.
      /// </summary>
      public CimSubstation(Guid id, int classId, string name): base(id, classId, name)
      {

      }
   }
}
