/*
 * A text atom that shows the owner entity's main tag; it overrides the default stroke and fill
 * colours and discards any stored Text attribute.
 */
using System.Xml.Linq;
using AppBaseNs.Resources;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Misc;
using Belbeno.Oik.Tm.Interfaces;


namespace Belbeno.Oik.Modules.Map.Documents.Common;


public class MapTagAtom : MapTextAtom
{
   public override MapAtomType AtomType => MapAtomType.PointTag;


   public override ResourceDescriptor DefaultStroke => StrokeDescriptors.Light1;


   public override ResourceDescriptor DefaultFill
   {
      get
      {
         var main = MainTagSlot;
         // A Status-type main address gets the status fill; no main slot, or any other address
         // type, gets the analog fill.
         return main == null || main.TmAddr.Type != TmType.Status ? FillDescriptors.TmAnalog : FillDescriptors.TmStatus;
      }
   }


   public TagSlot MainTagSlot => Owner.MainTagSlot!;


   public MapTagAtom(MapPointEntity owner) : base(owner)
   {
   }


   // ************************************************************************** load serialize data root


   protected override bool LoadRootAttribute(LoadingContext context, XAttribute attr)
   {
      // Consumed here so MapTextAtom does not assign it, which leaves Text unset after loading.
      if (attr.Name.LocalName == nameof(Text))
         return true;

      return base.LoadRootAttribute(context, attr);
   }
}
