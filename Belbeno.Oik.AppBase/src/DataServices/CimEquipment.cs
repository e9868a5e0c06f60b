using System;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Класс представляет оборудование CIM
   /// </summary>
   public class CimEquipment : CimResource
   {
      public CimEquipment(Guid id, int classId, string name) : base(id, classId, name)
      {
         
      }

      /// <summary>
      /// Ячейка, которой принадлежит оборудование
      /// </summary>
      public CimEquipmentContainer EquipmentContainer { get; set; }

      /// <summary>
      /// Подстанция, которой принадлежит оборудование
      /// </summary>
      public CimSubstation Substation { get; set; }

      /// <summary>
      /// Уровень напряжения, используется, когда уровень принадлежит оборудованию а ячейки нет
      /// </summary>
      public CimVoltageLevel VoltageLevel { get; set; }

      /// <summary>
      /// Ячейки, которая принадлежит оборудование
      /// </summary>
      public CimBay Bay { get; set; }

      public string GetPath()
      {
         // Returns null when no container is set; only EquipmentContainer is used, and Substation,
         // VoltageLevel and Bay are ignored here.
         return EquipmentContainer?.GetPath();
      }

      public string GeFulltPath()
      {
         // With no container the null path becomes empty, so the result starts with a separator,
         // for example "\Q1".
         return GetPath() + "\\" + Name;
      }
   }
}
