/*
 * Base for atoms attached to a MapPointEntity, taking their location from the owner. Font size,
 * stroke and fill each have a persistent value, where NaN or null means unset, and an effective
 * value that falls back to an overridable default. LoadRootAttribute consumes this class's
 * attributes and passes the rest to the base. The serializer writes only values that differ from
 * the defaults, so unset values load back as unset. Location-change events are raised on the UI
 * thread.
 */
using System;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.Resources;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Misc;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;


namespace Belbeno.Oik.Modules.Map.Documents.Common;


public abstract class MapPointAtom : MapAtom, INotifyLocationChanged
{
   /// <summary>
   /// When both alignments equal these defaults, neither alignment attribute is written.
   /// </summary>
   public const HorizontalAlignment DefaultHorizontalAlignment = HorizontalAlignment.Left;
   public const VerticalAlignment DefaultVerticalAlignment = VerticalAlignment.Top;


   // *************************************************************************************** Owner and location


   public new MapPointEntity Owner => (MapPointEntity)base.Owner;
   /// <summary>
   /// Not stored on the atom; it always reflects the owner's current location.
   /// </summary>
   public Location Location => Owner.Location;


   // ********************************************************************************************** DefaultX


   public virtual double DefaultFontSize => 16.0;


   public virtual ResourceDescriptor DefaultStroke => StrokeDescriptors.Dark1;


   public virtual ResourceDescriptor DefaultFill => BrushDescriptors.Transparent;


   // ****************************************************************************************** X, FontSize


   public double BaseZoomLevel { get; set; }


   /// <summary>
   /// NaN means unset for BaseZoomLevel, MinScale and MaxScale, and an unparsable stored value also
   /// loads as NaN.
   /// </summary>
   public double MinScale { get; set; }


   public double MaxScale { get; set; }


   public ScaleMethod ScaleMethod { get; set; }


   /// <summary>
   /// An unset persistent size falls back to the subclass default: 16 for text, 32 for a marker.
   /// </summary>
   public double FontSize => double.IsNaN(PersistentFontSize) ? DefaultFontSize : PersistentFontSize;


   /// <summary>
   /// A null persistent value uses DefaultStroke, which MapTagAtom overrides; Fill works the same
   /// way with DefaultFill.
   /// </summary>
   public ResourceDescriptor Stroke => PersistentStroke ?? DefaultStroke;


   public ResourceDescriptor Fill => PersistentFill ?? DefaultFill;


   // ****************************************************************************************** PersistentX


   public double PersistentFontSize { get; set; }


   public ResourceDescriptor? PersistentStroke { get; set; }


   public ResourceDescriptor? PersistentFill { get; set; }


   // **************************************************************************************** Alignment


   public HorizontalAlignment HorizontalAlignment { get; set; }


   public VerticalAlignment VerticalAlignment { get; set; }


   // *************************************************************************************** construction


   protected MapPointAtom(MapPointEntity owner) : base(owner)
   {
      // Subclass constructors run after this one and replace ScaleMethod None with their own
      // method.
      BaseZoomLevel = double.NaN;
      MinScale = double.NaN;
      MaxScale = double.NaN;
      ScaleMethod = ScaleMethod.None;

      PersistentFontSize = double.NaN;

      HorizontalAlignment = DefaultHorizontalAlignment;
      VerticalAlignment = DefaultVerticalAlignment;
   }


   // ********************************************************************************** INotifyLocationChanged


   internal void OnLocationChanged(LocationChangedEventArgs eventArgs)
   {
      // The early exit avoids a UI dispatch when nobody is subscribed; the handler is re-read
      // inside the callback because subscribers can change before it runs.
      if (LocationChanged == null)
         return;

      UiUtil.OnUIThread(() =>
      {
         EventHandler<LocationChangedEventArgs> temp = LocationChanged;
         if (temp != null)
            temp(this, eventArgs);
      });
   }


   public event EventHandler<LocationChangedEventArgs>? LocationChanged;


   // ************************************************************************** load serialize data root


   protected override bool LoadRootAttribute(LoadingContext context, XAttribute attr)
   {
      // Returning true marks the attribute as consumed. The FontSize, Stroke and Fill attributes
      // fill the Persistent* properties, so the effective getters still apply their fallbacks.
      switch (attr.Name.LocalName)
      {
         // Attribute names come from nameof, so renaming any of these properties changes the
         // stored XML format.
         case nameof(BaseZoomLevel):
            BaseZoomLevel = attr.Value.ParseDoubleEx(double.NaN);
            return true;

         case nameof(MinScale):
            MinScale = attr.Value.ParseDoubleEx(double.NaN);
            return true;

         case nameof(MaxScale):
            MaxScale = attr.Value.ParseDoubleEx(double.NaN);
            return true;

         case nameof(HorizontalAlignment):
            HorizontalAlignment = attr.Value.Parse(DefaultHorizontalAlignment);
            return true;

         case nameof(VerticalAlignment):
            VerticalAlignment = attr.Value.Parse(DefaultVerticalAlignment);
            return true;

         case nameof(ScaleMethod):
            ScaleMethod = attr.Value.Parse(ScaleMethod.None);
            return true;

         case nameof(FontSize):
            PersistentFontSize = attr.Value.ParseDoubleEx(double.NaN);
            return true;

         case nameof(Stroke):
            PersistentStroke = ResourceDescriptor.Parse(attr.Value);
            return true;

         case nameof(Fill):
            PersistentFill = ResourceDescriptor.Parse(attr.Value);
            return true;

         default:
            return base.LoadRootAttribute(context, attr);
      }
   }


   protected override void SerializeToXmlRootAttributes(XmlWriter writer)
   {
      base.SerializeToXmlRootAttributes(writer);

      // The scale method is always written, None too: markers, text and widgets default to another
      // method, and a missing attribute loads as that default. Scale parameters are saved only
      // together with a scale method other than None. With None they are dropped even if set, and
      // they load back as NaN.
      writer.WriteAttributeString(nameof(ScaleMethod), ((int)ScaleMethod).ToString());
      if (ScaleMethod != ScaleMethod.None)
      {
         writer.WriteAttributeIfNotNaN(nameof(BaseZoomLevel), BaseZoomLevel);
         writer.WriteAttributeIfNotNaN(nameof(MinScale), MinScale);
         writer.WriteAttributeIfNotNaN(nameof(MaxScale), MaxScale);
      }

      // Both alignments are written together when either differs; for example, Left with Center
      // writes both attributes.
      if (HorizontalAlignment != DefaultHorizontalAlignment || VerticalAlignment != DefaultVerticalAlignment)
      {
         writer.WriteAttributeString(nameof(HorizontalAlignment), HorizontalAlignment.ToString());
         writer.WriteAttributeString(nameof(VerticalAlignment), VerticalAlignment.ToString());
      }

      // The persistent value is written, not FontSize, so a default size is never written out.
      writer.WriteAttributeIfNotNaN(nameof(FontSize), PersistentFontSize);

      writer.WriteAttributeStringIf(nameof(Stroke), PersistentStroke?.SerializeToString());
      writer.WriteAttributeStringIf(nameof(Fill), PersistentFill?.SerializeToString());
   }
}
