using System;

namespace AppBaseNs.DataServices
{
   /// <summary>
   /// Класс представляет ресурс CIM, который содержит оборудование класса <see cref="CimEquipment"/>
   /// </summary>
   public class CimEquipmentContainer : CimResource
   {
      /// <summary>
      /// Container for equipment; subclasses build their name path from their own parents.
      /// </summary>
      public CimEquipmentContainer(Guid id, int classId, string name) : base(id, classId, name)
      {

      }

      /// <summary>
      /// Возвращает иерархию наименований
      /// </summary>
      public virtual string GetPath()
      {
         // A plain container's path is just its own name.
         return Name;
      }
   }
}
