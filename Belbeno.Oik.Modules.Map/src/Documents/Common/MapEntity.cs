/*
 * Base class for map entities, with a factory that maps each MapEntityType to its concrete
 * subclass. Loading parses XML text into a LoadingContext, then reads root attributes, tag slots
 * and atoms in that order, and ends with phase-1 completion so overrides see everything loaded.
 * CompletePhase2Async and CompletePhase3 are public hooks left to callers, and phase 3 is always
 * run on the UI thread. ToDto packs the common fields plus a stage-2 XML string whose shape
 * matches what the loader reads back. Disposal follows the standard finalizer/Dispose(bool)
 * pattern with two overridable release hooks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using Caliburn.Micro;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;
using Tin.Core;


namespace Belbeno.Oik.Modules.Map.Documents.Common;


public abstract class MapEntity : ModelBase, IDisposable
{
   /// <summary>
   /// Settings handed to every entity at construction; CustomizationImpl fixes design mode at
   /// creation and defaults the tooltip delay to 400.
   /// </summary>
   public interface ICustomization
   {
      bool IsDesignMode { get; }
      int ToolTipInitialShowDelay { get; }
   }


   /// <summary>
   /// Tells CompletePhase1Protected whether it follows an XML load (Load) or a user edit (Input).
   /// </summary>
   public enum ComleteContext
   {
      Load,
      Input
   }


   public class CustomizationImpl : ICustomization
   {
      public bool IsDesignMode { get; }
      public int ToolTipInitialShowDelay { get; set; } = 400;

      public CustomizationImpl(bool isDesignMode)
      {
         IsDesignMode = isDesignMode;
      }
   }


   // ************************************************************************************ EntityType (G)


   public abstract MapEntityType EntityType { get; }


   // ************************************************************************** construction through factory


   public abstract string GetTypeInfo();


   /// <summary>
   /// Each handled enum value gets its subclass built with the same customization; any other value,
   /// such as an enum member added later without a case here, throws ArgumentOutOfRangeException.
   /// </summary>
   public static MapEntity Create(ICustomization customization, MapEntityType type)
   {
      switch (type)
      {
         case MapEntityType.Point:
            return new MapPointEntity(customization);

         case MapEntityType.Rectangle:
            return new MapRectangleEntity(customization);

         case MapEntityType.Ellipse:
            return new MapEllipseEntity(customization);

         case MapEntityType.Line:
            return new MapLineEntity(customization);

         case MapEntityType.Polyline:
            return new MapPolylineEntity(customization);

         case MapEntityType.Polygon:
            return new MapPolygonEntity(customization);

         case MapEntityType.TemplatedRectangle:
            return new MapTemplatedRectangleEntity(customization);

         default:
            throw new ArgumentOutOfRangeException(nameof(type), type, null);
      }
   }


   // ************************************************************************************* GS members


   public Guid Id { get; private set; }


   /// <summary>
   /// True when the entity was built from shared data or marked by SetAsExists/SetExistsValue;
   /// SetAsNew clears it and also assigns a fresh Id.
   /// </summary>
   public bool IsExists { get; private set; }


   public ICustomization Customization { get; }


   public bool IsSelected { get; set; }


   public bool IsModified { get; set; }


   // ********************************************************************************** tag slot related


   public List<TagSlot>? TagSlots { get; private set; }


   /// <summary>
   /// The first MainView-purpose slot passed to AddTagSlot; later MainView slots never replace it,
   /// and it stays null when none was added.
   /// </summary>
   public TagSlot? MainTagSlot { get; private set; }


   // ************************************************************************************* entity props


   public virtual bool IsMovable => false;


   /// <summary>
   /// Starts as ZoomRange.Empty; ToDto writes NaN for both bounds while it is empty.
   /// </summary>
   public ZoomRange ZoomRange { get; set; }


   public int ZIndex { get; set; }


   /// <summary>
   /// ZIndex starts at this value. ToDto writes -1 when ZIndex equals it, and the constructor
   /// ignores a negative shared ZIndex, so the default survives a round trip as -1.
   /// </summary>
   public virtual int DefaultZIndex => 100;


   public string? Title { get; set; }


   public string? ExtraContent { get; set; }


   public virtual bool ToolTipVisible
   {
      // Visible when there is a title, extra content, or at least one General/MainView tag slot.
      get => !string.IsNullOrEmpty(Title) || !string.IsNullOrEmpty(ExtraContent) || TooltipTagSlots is { Count: > 0 };
   }


   public List<TagSlot>? TooltipTagSlots { get; private set; }


   public DocCallDescriptor? ShowDocDescriptor { get; set; }


   public virtual Cursor? Cursor
   {
      // A hand cursor appears only when a show-doc descriptor exists and its factory id is not
      // null.
      get => !VarKey.IsNull(ShowDocDescriptor?.FactoryId) ? Cursors.Hand : null;
   }


   /// <summary>
   /// Created lazily so the loader can set the factory id and the doc id independently, whichever
   /// attribute comes first.
   /// </summary>
   public DocCallDescriptor EnsureShowDocDescriptor() => ShowDocDescriptor ?? (ShowDocDescriptor = new DocCallDescriptor());


   // ************************************************************************************* atom related


   public List<MapAtom> Atoms { get; } = new();


   // ******************************************************************************** construction


   protected MapEntity(ICustomization customization, SharedEntityData? sharedData)
   {
      Customization = customization;

      // Defaults are set first so that shared data, when present, overrides them; without shared
      // data the entity keeps an empty Id and IsExists false.
      ZIndex = DefaultZIndex;
      ZoomRange = ZoomRange.Empty;

      if (sharedData != null)
      {
         IsExists = true;
         Id = sharedData.Id;

         ZoomRange = sharedData.ZoomRange;
         // A negative stored ZIndex keeps DefaultZIndex, which matches the -1 that ToDto writes
         // for the default.
         if (sharedData.ZIndex >= 0)
            ZIndex = sharedData.ZIndex;

         Title = sharedData.Title;
         ExtraContent = sharedData.ExtraContent;
      }
   }


   /// <summary>
   /// The hash depends only on Id, so SetId or SetAsNew changes it.
   /// </summary>
   public override int GetHashCode() => Id.GetHashCode();


   /// <summary>
   /// Setters return this so they can be chained after Create.
   /// </summary>
   public MapEntity SetId(Guid id)
   {
      Id = id;
      return this;
   }


   public MapEntity SetExistsValue(bool isExists)
   {
      IsExists = isExists;
      return this;
   }


   public MapEntity SetAsNew()
   {
      IsExists = false;
      Id = Guid.NewGuid();
      return this;
   }


   public MapEntity SetAsExists()
   {
      IsExists = true;
      return this;
   }


   /// <summary>
   /// By default an entity has no anchor; subclasses override the Can/Get/Assign trio together.
   /// </summary>
   public virtual bool CanGetAnchorCoordinates()
   {
      return false;
   }

   public virtual Location GetAnchorCoordinates()
   {
      return Location.Empty;
   }


   public virtual bool CanAssignAnchorCoordinates()
   {
      return false;
   }

   public virtual void AssignAnchorCoordinates(Location location)
   {
   }


   /// <summary>
   /// The base entity never reports an intersection.
   /// </summary>
   public virtual bool IntersectsWith(LocationRect geoRect)
   {
      return false;
   }


   // ********************************************************************************** protected utility


   protected List<TagSlot> EnsureTagSlots() => TagSlots ?? (TagSlots = new List<TagSlot>());


   protected List<TagSlot> EnsureTooltipTagSlots() => TooltipTagSlots ?? (TooltipTagSlots = new List<TagSlot>());


   // ******************************************************************************** serialize and LoadingContext


   public void LoadFromXmlStringAsync(string text, bool includeInvalidData, LoadOptions options = LoadOptions.None)
   {
      var document = XDocument.Parse(text, options);

      var context = new LoadingContext
      {
         IncludeInvalidData = includeInvalidData,
         Infr = IoC.Get<IInfrastructure>(),
         RootElement = document.Root
      };
      LoadFromXElement(context);
   }


   private void LoadFromXElement(LoadingContext context)
   {
      // A document without a root element cannot be loaded and throws.
      if (context.RootElement == null)
         throw new BelbenoException("ERROR");


      // load everithing from XML serialized data

      LoadRootAttributes(context);
      // Tags load before atoms, so AddTagSlot has already set MainTagSlot when atoms are created,
      // and phase 1 runs last over the complete data.
      LoadTagSlots(context);

      LoadAtoms(context);

      CompletePhase1AfterLoad();
   }


   private void CompletePhase1AfterLoad() => CompletePhase1Protected(ComleteContext.Load);


   public void CompletePhase1AfterEdit() => CompletePhase1Protected(ComleteContext.Input);


   protected virtual void CompletePhase1Protected(ComleteContext comleteContext) { }


   public virtual Task CompletePhase2Async(IInfrastructure infr) => Task.CompletedTask;


   /// <summary>
   /// Calls UnsafeCompletePhase3 directly when already on the UI dispatcher thread; otherwise it
   /// goes through UiUtil.OnUIThread.
   /// </summary>
   public void CompletePhase3(IInfrastructure infr)
   {
      Action<Action<IInfrastructure>, IInfrastructure> methodInvoker;
      if (UiUtil.UiDispatcher.CheckAccess())
         methodInvoker = (action, iii) => action(iii);
      else
         methodInvoker = (action, iii) => UiUtil.OnUIThread(action, iii);

      methodInvoker(UnsafeCompletePhase3, infr);
   }


   /// <summary>
   /// Overrides reached through CompletePhase3 run on the UI thread; calling this directly skips
   /// that guarantee.
   /// </summary>
   public virtual void UnsafeCompletePhase3(IInfrastructure infr)
   {
   }


   /// <summary>
   /// The two show-doc attributes are handled here, and every other root attribute goes to the
   /// virtual LoadRootAttribute; this mirrors SerializeToStage2XmlRootAttributes.
   /// </summary>
   protected void LoadRootAttributes(LoadingContext context)
   {
      foreach (XAttribute attr in context.RootElement.Attributes())
      {
         switch (attr.Name.LocalName)
         {
            case "ShowDocFactoryId":
               EnsureShowDocDescriptor().FactoryId = VarKey.Deserialize(attr.Value);
               break;

            case "ShowDocId":
               EnsureShowDocDescriptor().DocId = VarKey.Deserialize(attr.Value);
               break;

            default:
               LoadRootAttribute(context, attr);
               break;
         }
      }
   }


   protected virtual void LoadRootAttribute(LoadingContext context, XAttribute attr)
   {
      // Descendant classes can override this method if needed
   }


   /// <summary>
   /// Reads &lt;tags&gt;&lt;tag/&gt;…&lt;/tags&gt;; without a tags element TagSlots stays null.
   /// </summary>
   protected virtual void LoadTagSlots(LoadingContext context)
   {
      var tagsElement = context.RootElement.Element("tags");
      if (tagsElement == null)
         return;

      foreach (XElement tagElement in tagsElement.Elements("tag"))
         LoadTagSlot(context, tagElement);
   }


   private void LoadTagSlot(LoadingContext context, XElement tagElement)
   {
      // A tag with no TagPurpose attribute stays Unknown.
      var slot = new TagSlot
      {
         TagPurpose = TagPurpose.Unknown
      };

      foreach (XAttribute attr in tagElement.Attributes())
      {
         switch (attr.Name.LocalName)
         {
            case "TagPurpose":
               // The numeric purpose matches the serializer, which writes the enum as an int.
               slot.TagPurpose = (TagPurpose)attr.Value.Parse(0);
               break;

            case "adr":
               // An unparsable address leaves TmAddr unset instead of failing the load; the
               // validity check below decides whether such a slot is kept.
               var succfiss = TmAddr.TryParse(attr.Value, out var address);
               if (succfiss)
                  slot.TmAddr = address;
               break;

            case "caption":
               slot.Caption = attr.Value;
               break;
         }
      }

      // Slots failing IsValidDefinition are dropped unless the caller asked for invalid data, for
      // example an editor that needs to show broken tags.
      if (!context.IncludeInvalidData && !slot.IsValidDefinition())
         return;

      AddTagSlot(slot);
   }


   /// <summary>
   /// Every slot joins TagSlots; General and MainView slots also join the tooltip list. For
   /// example, adding General, MainView, MainView gives 3 slots, 3 tooltip slots, and the second
   /// slot as main.
   /// </summary>
   public void AddTagSlot(TagSlot slot)
   {
      EnsureTagSlots().Add(slot);

      if (slot.TagPurpose is TagPurpose.General or TagPurpose.MainView)
         EnsureTooltipTagSlots().Add(slot);

      if (slot.TagPurpose == TagPurpose.MainView && MainTagSlot == null)
         MainTagSlot = slot;
   }


   /// <summary>
   /// Reads &lt;atoms&gt;&lt;atom/&gt;…&lt;/atoms&gt;; a missing atoms element loads no atoms.
   /// </summary>
   protected virtual void LoadAtoms(LoadingContext context)
   {
      var atomsElement = context.RootElement.Element("atoms");
      if (atomsElement == null)
         return;

      foreach (XElement atomElement in atomsElement.Elements("atom"))
         LoadAtom(context, atomElement);
   }


   private void LoadAtom(LoadingContext context, XElement atomElement)
   {
      // Stored on the context so the atom's own loader can read child elements; MapWidgetAtom
      // reads its widget element from here.
      context.AtomElement = atomElement;

      var atomType = MapAtomType.Unknown;

      foreach (XAttribute attr in atomElement.Attributes())
         if (attr.Name.LocalName == nameof(MapAtom.AtomType))
            atomType = (MapAtomType)attr.Value.Parse(0);

      // An atom without a recognised AtomType attribute is skipped silently.
      if (atomType == MapAtomType.Unknown)
         return;

      LoadAtom(context, atomType);
   }


   /// <summary>
   /// Overrides create and load the atom for the given type; the base class loads nothing.
   /// </summary>
   protected virtual void LoadAtom(LoadingContext context, MapAtomType atomType)
   {
      // Descendant classes can override this method if needed
   }


   // ********************************************************************************* MapEntityDto


   public virtual void OnPollExecuted()
   {
   }


   /// <summary>
   /// ZIndex and zoom use sentinels: ZIndex 100 (the default) is written as -1 and ZIndex 150 as
   /// 150, and an empty zoom range is written as NaN/NaN.
   /// </summary>
   public MapEntityDto ToDto()
   {
      var dto = new MapEntityDto
      {
         Id = Id,
         EntityType = EntityType
      };

      dto.ZIndex = ZIndex != DefaultZIndex ? ZIndex : -1;
      dto.ZoomMin = ZoomRange.IsEmpty ? double.NaN : ZoomRange.Min;
      dto.ZoomMax = ZoomRange.IsEmpty ? double.NaN : ZoomRange.Max;

      dto.Title = Title;
      dto.ExtraContent = ExtraContent;

      dto.Stage2Xml = SerializeToStage2XmlString();

      // Coordinates start as NaN before FillDto, so only subclasses that override FillDto supply a
      // location.
      dto.Latitude = double.NaN;
      dto.Longitude = double.NaN;

      FillDto(dto);
      return dto;
   }


   protected virtual void FillDto(MapEntityDto dto)
   {
   }


   /// <summary>
   /// Builds &lt;root&gt; with show-doc attributes, then &lt;tags&gt; and &lt;atoms&gt; only when
   /// non-empty, matching what LoadTagSlots and LoadAtoms read back.
   /// </summary>
   private string SerializeToStage2XmlString()
   {
      var stringBuilder = new System.Text.StringBuilder();
      var settings = new System.Xml.XmlWriterSettings { Indent = true, IndentChars = " ", OmitXmlDeclaration = true };
      var writer = System.Xml.XmlWriter.Create(stringBuilder, settings);
      try
      {
         writer.WriteStartElement("root");

         SerializeToStage2XmlRootAttributes(writer);

         if (!TagSlots.IsNullOrEmpty())
         {
            writer.WriteStartElement("tags");
            foreach (var tagSlot in TagSlots)
            {
               writer.WriteStartElement("tag");
               // Purpose is written as its int value, which is what LoadTagSlot parses.
               writer.WriteAttributeString("TagPurpose", ((int)tagSlot.TagPurpose).ToString());
               writer.WriteAttributeStringIf("adr", tagSlot.TmAddr?.ToString());
               writer.WriteAttributeStringIf("caption", tagSlot.Caption);
               writer.WriteEndElement();
            }
            writer.WriteEndElement();
         }

         if (!Atoms.IsNullOrEmpty())
         {
            writer.WriteStartElement("atoms");
            foreach (var atom in Atoms)
               atom.SerializeToXmlWriter(writer);
            writer.WriteEndElement();
         }

         writer.WriteEndElement();
      }
      finally
      {
         // Closing the writer flushes its buffer into the StringBuilder; without it ToString could
         // return incomplete XML.
         writer.Close();
      }

      return stringBuilder.ToString();
   }


   /// <summary>
   /// Writes nothing when no descriptor was ever created; overrides should call this base method to
   /// keep the show-doc attributes.
   /// </summary>
   protected virtual void SerializeToStage2XmlRootAttributes(System.Xml.XmlWriter writer)
   {
      if (ShowDocDescriptor == null)
         return;

      writer.WriteAttributeStringIf("ShowDocFactoryId", ShowDocDescriptor.FactoryId?.SerializeToString());
      writer.WriteAttributeStringIf("ShowDocId", ShowDocDescriptor.DocId?.SerializeToString());
   }


   // ************************************************************************************************* resource


   // destructor
   ~MapEntity()
   {
      // The finalizer path releases only unmanaged resources.
      Dispose(false);
   }


   public void Dispose()
   {
      Dispose(true);
      GC.SuppressFinalize(this);
   }


   /// <summary>
   /// Unmanaged release runs on both paths; managed release runs only on an explicit Dispose.
   /// </summary>
   protected virtual void Dispose(bool disposing)
   {
      ReleaseUnmanagedResources();
      if (disposing)
      {
         ReleaseManagedResources();
      }
   }


   protected virtual void ReleaseManagedResources()
   {
   }


   protected virtual void ReleaseUnmanagedResources()
   {
   }
}
