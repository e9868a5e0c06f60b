/*
 * Base model for a map object built from an XML description. LoadFromXmlStringAsync parses the
 * text and then reads root attributes, tag slots and atoms, then calls Complete, in that order,
 * all on the calling thread. Subclasses plug in through the virtual LoadRootAttribute, LoadAtom
 * and Complete hooks, and the fixed order means tag slots are known before atoms and before
 * Complete. Title, z-index and zoom range come from the shared data given to the constructor. Tag
 * slots and document keys are read from XML and raise change notifications for binding.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml.Linq;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;
using Tin.Core;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    public abstract class MapEntity : ModelBase
    {
        private List<TagSlot> _tagSlots;
        private TagSlot _mainTagSlot;
        private List<TagSlot> _tooltipTagSlots;
        private VarKey _showDocFactoryId;
        private VarKey _showDocId;

        public abstract MapEntityType EntityType { get; }

        public SharedEntityData SharedData { get; }

        public List<MapAtom> Atoms { get; } = new List<MapAtom>();

        /// <summary>
        /// Null until EnsureTagSlots adds the first valid slot; the setter notifies only when the
        /// list instance changes, not when items are added to it.
        /// </summary>
        public List<TagSlot> TagSlots
        {
            get => _tagSlots;
            private set
            {
                if (Equals(_tagSlots, value))
                    return;
                _tagSlots = value;
                NotifyOfPropertyChange(nameof(TagSlots));
            }
        }

        public TagSlot MainTagSlot
        {
            get => _mainTagSlot;
            private set
            {
                if (Equals(_mainTagSlot, value))
                    return;
                _mainTagSlot = value;
                NotifyOfPropertyChange(nameof(MainTagSlot));
            }
        }

        public virtual bool IsMovable => false;

        public ZoomRange ZoomRange => SharedData.ZoomRange;

        public int ZIndex => SharedData.ZIndex;

        public string Title => SharedData.Title;

        public string ExtraContent => SharedData.ExtraContent;

        /// <summary>
        /// True when there is a title or at least one General or MainView tag slot; a null tooltip
        /// list counts as empty.
        /// </summary>
        public virtual bool ToolTipVisible => !string.IsNullOrEmpty(Title) || TooltipTagSlots != null && TooltipTagSlots.Count > 0;

        public List<TagSlot> TooltipTagSlots
        {
            get => _tooltipTagSlots;
            // Also raises ToolTipVisible, which reads this list; this happens only when the list
            // is first created, not on later Add calls.
            private set
            {
                if (Equals(_tooltipTagSlots, value))
                    return;
                _tooltipTagSlots = value;
                NotifyOfPropertyChange(nameof(ToolTipVisible));
                NotifyOfPropertyChange(nameof(TooltipTagSlots));
            }
        }

        public VarKey ShowDocFactoryId
        {
            get => _showDocFactoryId;
            set
            {
                if (VarKey.Equals(_showDocFactoryId, value)) return;
                _showDocFactoryId = value;
                // Cursor is computed from this key, so its change is announced too.
                NotifyOfPropertyChange(nameof(Cursor));
                NotifyOfPropertyChange(nameof(ShowDocFactoryId));
            }
        }

        public VarKey ShowDocId
        {
            get => _showDocId;
            set
            {
                if (VarKey.Equals(_showDocId, value)) return;
                _showDocId = value;
                NotifyOfPropertyChange(nameof(ShowDocId));
            }
        }

        /// <summary>
        /// Shows the hand cursor only when a document factory key is set; a null key gives the
        /// default cursor.
        /// </summary>
        public virtual Cursor Cursor => VarKey.IsNull(ShowDocFactoryId) ? default : Cursors.Hand;

        protected MapEntity(SharedEntityData sharedData)
        {
            SharedData = sharedData;
        }

        /// <summary>
        /// Creates the list through the property setter on first use, so bindings are notified
        /// once, and then keeps returning the same instance.
        /// </summary>
        protected List<TagSlot> EnsureTagSlots()
        {
            return TagSlots ?? (TagSlots = new List<TagSlot>());
        }

        protected List<TagSlot> EnsureTooltipTagSlots()
        {
            return TooltipTagSlots ?? (TooltipTagSlots = new List<TagSlot>());
        }

        /// <summary>
        /// Runs synchronously on the calling thread, and XDocument.Parse throws to the caller on
        /// malformed XML. The infrastructure is resolved from the IoC container on each call.
        /// </summary>
        public void LoadFromXmlStringAsync(string text, LoadOptions options = LoadOptions.None)
        {
            var document = XDocument.Parse(text, options);
            var context = new LoadingContext() {Infr = IoC.Get<IInfrastructure>(), RootElement = document.Root};
            LoadFromXElement(context);
        }

        private void LoadFromXElement(LoadingContext context)
        {
            if (context.RootElement == null) throw new BelbenoException("ERROR");
            // Tags load before atoms because atom loading can depend on MainTagSlot. Complete runs
            // last so subclasses see the full tag and atom lists.
            LoadRootAttributes(context);
            LoadTagSlots(context);
            LoadAtoms(context);
            Complete();
        }

        protected virtual void Complete()
        {
        }

        protected void LoadRootAttributes(LoadingContext context)
        {
            foreach (var attr in context.RootElement.Attributes())
            {
                // ShowDocFactoryId and ShowDocId are consumed here and never reach subclasses;
                // every other attribute goes to LoadRootAttribute.
                switch (attr.Name.LocalName)
                {
                    case "ShowDocFactoryId":
                        ShowDocFactoryId = VarKey.Deserialize(attr.Value);
                        continue;

                    case "ShowDocId":
                        ShowDocId = VarKey.Deserialize(attr.Value);
                        continue;
                }

                LoadRootAttribute(context, attr);
            }
        }

        protected virtual void LoadRootAttribute(LoadingContext context, XAttribute attr)
        {
        }

        /// <summary>
        /// Загрузить слоты меток
        /// </summary>
        protected virtual void LoadTagSlots(LoadingContext context)
        {
            var tagsElement = context.RootElement.Element("tags");
            if (tagsElement == null) return;

            tagsElement.Elements("tag").ForEach(element => { LoadTagSlot(context, element); });
        }

        private void LoadTagSlot(LoadingContext context, XElement tagElement)
        {
            var tag = new TagSlot
            {
                TagPurpose = TagPurpose.Unknown
            };
            foreach (var attr in tagElement.Attributes())
                switch (attr.Name.LocalName)
                {
                    case "caption":
                        tag.Caption = attr.Value;
                        break;

                    case "TagPurpose":
                        tag.TagPurpose = (TagPurpose) attr.Value.Parse(0);
                        break;

                    case "adr":
                        // An address that TmAddr cannot parse leaves TmAddr unset instead of
                        // failing the whole load.
                        if (!TmAddr.TryParse(attr.Value, out var addr)) continue;
                        tag.TmAddr = addr;
                        break;
                }

            // Slots that fail IsValidDefinition are dropped without error. A valid General slot
            // goes into TagSlots and the tooltip list. A valid MainView slot goes into both lists
            // as well, and the first one also becomes MainTagSlot.
            if (!tag.IsValidDefinition()) return;
            EnsureTagSlots().Add(tag);
            if (tag.TagPurpose == TagPurpose.General || tag.TagPurpose == TagPurpose.MainView) EnsureTooltipTagSlots().Add(tag);
            if (tag.TagPurpose == TagPurpose.MainView && MainTagSlot == null) MainTagSlot = tag;
        }

        /// <summary>
        /// Загрузить определения атомов
        /// </summary>
        protected virtual void LoadAtoms(LoadingContext context)
        {
            var atomsElement = context.RootElement.Element("atoms");
            if (atomsElement == null) return;

            atomsElement.Elements("atom").ForEach(element => { LoadAtom(context, element); });
        }

        private void LoadAtom(LoadingContext context, XElement atomElement)
        {
            // Stored on the context so the virtual LoadAtom overload and the atom's own loader can
            // read the element being processed.
            context.AtomElement = atomElement;
            var atomType = MapAtomType.Unknown;
            foreach (var attr in atomElement.Attributes())
                switch (attr.Name.LocalName)
                {
                    case "AtomType":
                        atomType = (MapAtomType) attr.Value.Parse(0);
                        break;
                }

            // Atoms with no AtomType attribute, or whose value parses to Unknown, are skipped.
            if (atomType == MapAtomType.Unknown)
                return;

            LoadAtom(context, atomType);
        }

        /// <summary>
        /// The default does nothing, so a base entity keeps no atoms; subclasses create and add the
        /// concrete atom.
        /// </summary>
        protected virtual void LoadAtom(LoadingContext context, MapAtomType atomType)
        {
        }

        public virtual void OnPollExecuted()
        {
        }
    }
}
