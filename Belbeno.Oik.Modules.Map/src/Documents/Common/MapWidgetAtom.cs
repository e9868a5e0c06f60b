/*
 * A point atom that holds a widget document. On load it builds the atom's child widget element
 * through DocumentLoader in the View role and keeps the result only when it is an IWidget. On save
 * it writes that widget as a widget element after the base content. Static helpers convert between
 * widget XML strings and widgets using the same element name.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using Belbeno.Oik.Modules.Map.DataServices;


namespace Belbeno.Oik.Modules.Map.Documents.Common;


public class MapWidgetAtom : MapPointAtom
{
   public override MapAtomType AtomType => MapAtomType.PointWidget;


   public IWidget? Widget { get; private set; }


   public MapWidgetAtom(MapPointEntity owner) : base(owner)
   {
      ScaleMethod = ScaleMethod.ElementTransform;
   }


   // ************************************************************************** load serialize data root


   protected override bool LoadFromXElementCore(LoadingContext context)
   {
      // Loading fails when the base load fails, the widget element is missing, or the built
      // document is not a widget; in each of these cases Widget keeps its previous value.
      if (!base.LoadFromXElementCore(context))
         return false;

      var widgetElement = context.AtomElement.Element("widget");
      if (widgetElement == null)
         return false;

      var widget = BuildWidgetFromXElement(widgetElement);
      if (widget == null)
         return false;

      Widget = widget;
      return true;
   }


   protected override void SerializeToXmlMore(XmlWriter writer)
   {
      base.SerializeToXmlMore(writer);

      if (Widget != null)
         SerializeWidgetToXmlWrite(Widget, writer, "widget");
   }


   /// <summary>
   /// Null or empty text sets Widget to null.
   /// </summary>
   public void SetWidgetFromXmlString(string text) => Widget = BuildWidgetFromXmlString(text);


   public static IWidget? BuildWidgetFromXmlString(string? text, LoadOptions options = LoadOptions.None)
   {
      if (string.IsNullOrEmpty(text))
         return null;

      var widgetElement = XDocument.Parse(text, options).Root;
      return BuildWidgetFromXElement(widgetElement);
   }


   private static IWidget? BuildWidgetFromXElement(XElement? widgetElement)
   {
      if (widgetElement == null)
         return null;

      var documentBase = DocumentLoader.BuildDocumentFromXElement(widgetElement, DocumentRole.View);
      // The as cast yields null for documents that do not implement IWidget.
      return documentBase as IWidget;
   }


   // *************************************************************************** serialize to to an XML string


   public string? SerializeWidgetToXmlString()
   {
      return Widget == null ? null : SerializeWidgetToXmlString(Widget);
   }


   public static string? SerializeWidgetToXmlString(IWidget widget)
   {
      var stringBuilder = new StringBuilder();
      // Unlike the stage-2 entity writer, this writer keeps the XML declaration.
      var settings = new XmlWriterSettings { Indent = true, IndentChars = " " };

      var writer = XmlWriter.Create(stringBuilder, settings);
      try
      {
         SerializeWidgetToXmlWrite(widget, writer, "widget");
      }
      finally
      {
         writer.Close();
      }

      return stringBuilder.ToString();
   }


   /// <summary>
   /// The element name is passed on to the widget's own serializer.
   /// </summary>
   private static void SerializeWidgetToXmlWrite(IWidget widget, XmlWriter writer, string? addElementWithName = null)
   {
      widget.Serialize(writer, DocumentRole.View, addElementWithName);
   }
}
