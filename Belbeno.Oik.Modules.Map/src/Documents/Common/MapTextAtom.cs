/*
 * A point atom that shows a string in a chosen font family and scales by font size by default;
 * Text and FontFamily are read and written as root attributes alongside MapPointAtom's.
 */
using System.Windows.Media;
using System.Xml.Linq;
using AppBaseNs.IO;
using Belbeno.Oik.Modules.Map.DataServices;
using Telerik.Windows.Controls;


namespace Belbeno.Oik.Modules.Map.Documents.Common;


public class MapTextAtom : MapPointAtom
{
   public override MapAtomType AtomType => MapAtomType.PointText;


   public FontFamily FontFamily { get; set; }


   public string? Text { get; set; }


   public override double DefaultFontSize => 16.0;


   public MapTextAtom(MapPointEntity owner) : base(owner)
   {
      ScaleMethod = ScaleMethod.FontSize;
      // This family applies unless a FontFamily attribute is loaded; a missing Text attribute
      // leaves Text null.
      FontFamily = new FontFamily("Arial Unicode MS");
   }


   // ************************************************************************** load serialize data root


   protected override bool LoadRootAttribute(LoadingContext context, XAttribute attr)
   {
      switch (attr.Name.LocalName)
      {
         case nameof(Text):
            Text = attr.Value;
            return true;

         case nameof(FontFamily):
            FontFamily = new FontFamily(attr.Value);
            return true;

         default:
            return base.LoadRootAttribute(context, attr);
      }
   }


   protected override void SerializeToXmlRootAttributes(System.Xml.XmlWriter writer)
   {
      base.SerializeToXmlRootAttributes(writer);

      writer.WriteAttributeStringIf(nameof(Text), Text);
      writer.WriteAttributeStringIf(nameof(FontFamily), FontFamily?.Source);
   }
}
