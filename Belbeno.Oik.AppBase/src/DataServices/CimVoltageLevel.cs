using System;
using System.Linq;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Класс представляет объект CIM типа Уровень напряжения (т.е. EquipmentContainer нижнего уровня и принадлежит подстанции)
   /// </summary>
   public class CimVoltageLevel : CimEquipmentContainer
   {
      public CimVoltageLevel(Guid id, int classId, string name) : base(id, classId, name)
      {

      }

      /// <summary>
      /// Подстанция, которой принадлежит уровень напряжения
      /// </summary>
      public CimSubstation Substation { get; set; }

      public override string GetPath()
      {
         // Substation must be set, or this throws. Empty names are skipped: "S1" and "10kV" give
         // "S1\10kV"; an empty substation name gives "10kV".
         return string.Join("\\", new[] { Substation.Name, Name }.Where(it => !string.IsNullOrEmpty(it)));
      }
   }
}
