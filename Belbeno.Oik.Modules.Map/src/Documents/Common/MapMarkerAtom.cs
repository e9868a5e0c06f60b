/*
 * A point atom that shows one character as a marker, scaled by element transform with a default
 * font size of 32; Char is its only root attribute beyond MapPointAtom's.
 */
using System.Xml;
using System.Xml.Linq;
using AppBaseNs.IO;
using Belbeno.Oik.Modules.Map.DataServices;


namespace Belbeno.Oik.Modules.Map.Documents.Common;


public class MapMarkerAtom : MapPointAtom
{
   private const bool UseMyCharEncoding = false;


   public override MapAtomType AtomType => MapAtomType.PointMarker;


   public char Char { get; set; }


   public override double DefaultFontSize => 32.0;


   public MapMarkerAtom(MapPointEntity owner) : base(owner)
   {
      ScaleMethod = ScaleMethod.ElementTransform;      
      Char = '\0';
   }


   // ************************************************************************** load serialize data root


   protected override bool LoadRootAttribute(LoadingContext context, XAttribute attr)
   {
      // Only the first character is kept; an empty value is still consumed and leaves Char as
      // '\0'.
      if (attr.Name.LocalName == nameof(Char))
      {
         if (attr.Value.Length > 0)
            Char = attr.Value[0];

         return true;
      }

      return base.LoadRootAttribute(context, attr);
   }


   protected override void SerializeToXmlRootAttributes(XmlWriter writer)
   {
      base.SerializeToXmlRootAttributes(writer);

      // '\0' means no character, so nothing is written; a lone surrogate half is written as the
      // literal "X", and any other character is written as a character entity.
      if (Char != '\0')
      {
         if (char.IsSurrogate(Char))
            writer.WriteAttributeString(nameof(Char), "X");
         else
            writer.WriteAttributeCharEntity(nameof(Char), Char);
      }
   }
}
