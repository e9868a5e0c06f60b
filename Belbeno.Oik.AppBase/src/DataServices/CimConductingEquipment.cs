using System;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Класс, представляет объект оборудование CIM, класса "оборудование внутренних схем"
   /// </summary>
   public class CimConductingEquipment : CimEquipment
   {
      /// <summary>
      /// Equipment that can own terminals, as referenced by CimTerminal.
      /// </summary>
      public CimConductingEquipment(Guid id, int classId, string name) : base(id, classId, name)
      {
         
      }
   }
}
