using System;
using System.Linq;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Класс представляет объект CIM типа Ячейка (т.е. EquipmentContainer нижнего уровня и принадлежит уровню напряжения)
   /// </summary>
   public class CimBay : CimEquipmentContainer
   {
      public CimBay(Guid id, int classId, string name) : base(id, classId, name)
      {

      }

      /// <summary>
      /// Подстанция, которой принадлежит уровень напряжения этой ячейки
      /// </summary>
      public CimSubstation Substation { get; set; }

      /// <summary>
      /// Уровень напряжения, которому принадлежит ячейка
      /// </summary>
      public CimVoltageLevel VoltageLevel { get; set; }

      public override string GetPath()
      {
         // Substation and VoltageLevel must both be set, or this throws. Empty parts are skipped,
         // so names "S1", "", "B3" give "S1\B3".
         return string.Join("\\", new[] { Substation.Name, VoltageLevel.Name, Name }.Where(it => !string.IsNullOrEmpty(it)));
      }
   }
}
