using System;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Класс представляет объект CIM типа Терминал
   /// </summary>
   public class CimTerminal : CimResource
   {
      public CimTerminal(Guid id, int classId, string name) : base(id, classId, name)
      {
      }

      /// <summary>
      /// Номер терминала в оборудовании
      /// </summary>
      public int SequenceNumber { get; set; }

      /// <summary>
      /// Оборудоване, которому принадлежит терминал
      /// </summary>
      public CimConductingEquipment ConductingEquipment { get; set; }

      protected override string GetName()
      {
         // An unnamed terminal is shown by its sequence number, for example "2", so its Name is
         // never empty.
         var result = base.GetName();

         if (string.IsNullOrEmpty(result))
            result = SequenceNumber.ToString();

         return result;
      }
   }
}
