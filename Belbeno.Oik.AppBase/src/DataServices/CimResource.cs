/*
 * Base for CIM objects: Id and ClassId are fixed at construction, and the Name getter goes through
 * virtual GetName so subclasses can supply a fallback. ToString and GetPresentationString show Id
 * when Name is null.
 */
using System;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.DataServices
{
   public class CimResource
   {
      private string  _name;

      public Guid     Id { get; }

      public CimClassId ClassId { get; }

      public string   Name
      {
         get => GetName();
         set => _name = value;
      }

      public          CimResource(Guid id, int classId, string name)
      {
         Id             = id;
         ClassId        = (CimClassId)classId;
         Name           = name;
      }

      protected virtual string GetName()
      {
         return _name;
      }

      public override string ToString()
      {
         return Name ?? Id.ToString();
      }

      public virtual string GetPresentationString()
      {
         return $"<{ClassId.GetDescription()}> {Name ?? Id.ToString()}";
      }
   }
}
