/*
 * Loads a map atom's settings from an XML element in two stages. LoadFromXElement first walks the
 * root attributes: ZoomRange and ZIndex are handled here, and every other attribute goes to the
 * overridable LoadRootAttribute. Only if that succeeds does it call LoadFromXElementCore for child
 * content. A false result from either stage ends the load at once. The constructor copies the
 * owner's zoom range and z-index, so those act as defaults that the attributes can override.
 */
using System;
using System.Xml.Linq;
using Telerik.Windows.Controls.Map;
using JetBrains.Annotations;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;
using System.Windows;
using System.Windows.Input;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using Tin.Core;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    public enum TagPurpose
    {
        /// <summary>
        /// Zero value; a TagSlot with this purpose fails IsValidDefinition.
        /// </summary>
        Unknown,
        MainView,
        General=3,
        Latitude=5,
        /// <summary>
        /// Implicitly 6, one past Latitude; the values 2 and 4 are skipped.
        /// </summary>
        Longitude
    }


    [PublicAPI]
    public abstract class MapAtom : ModelBase
    {
        private bool _isXxx;

        [CanBeNull] private ZoomRange _zoomRange;

        private int _zIndex;

        /// <summary>
        /// Мягкий тип атома карты. Этот тип должен сохранятся при применении DTO данных.
        /// </summary>
        public abstract MapAtomType AtomType { get; }


        public bool IsXxx
        {
            get => _isXxx;
            set
            {
                if (_isXxx == value)
                    return;
                SetPropertyValue(ref _isXxx, value);
                NotifyOfPropertyChange(nameof(IsXxx));
            }
        }

        public MapEntity Owner { get; }

        public Cursor Cursor => Owner.Cursor;

        public ZoomRange ZoomRange
        {
            get => _zoomRange;
            set
            {
                if (ZoomRange.Equals(_zoomRange, value))
                    return;
                _zoomRange = value;
                NotifyOfPropertyChange(nameof(ZoomRange));
            }
        }

        public int ZIndex
        {
            get => _zIndex;
            set
            {
                if (_zIndex == value)
                    return;
                _zIndex = value;
                NotifyOfPropertyChange(nameof(ZIndex));
            }
        }


        /// <summary>
        /// The owner is dereferenced here, so it must not be null. Its ZoomRange and ZIndex become
        /// defaults that LoadRootAttributes may later replace.
        /// </summary>
        protected MapAtom(MapEntity owner)
        {
            Owner = owner;
            ZoomRange = owner.ZoomRange;
            ZIndex = owner.ZIndex;
        }


        /// <summary>
        /// Child content is loaded only after every root attribute has been accepted.
        /// </summary>
        public bool LoadFromXElement(LoadingContext context)
        {
            if (!LoadRootAttributes(context))
                return false;
            return LoadFromXElementCore(context);
        }

        protected bool LoadRootAttributes(LoadingContext context)
        {
            foreach (var a in context.AtomElement.Attributes())
            {
                switch (a.Name.LocalName)
                {
                    // The continue statements keep ZoomRange and ZIndex away from
                    // LoadRootAttribute, so subclasses never see these two attributes.
                    case nameof(ZoomRange):
                        ZoomRange = ZoomRange.Parse(a.Value);
                        continue;
                    case nameof(ZIndex):
                        // int.MinValue is passed as the parse default.
                        ZIndex = a.Value.Parse<int>(int.MinValue);
                        continue;
                }

                // The first attribute a subclass rejects stops the loop, and no later attributes
                // are applied.
                if (!LoadRootAttribute(context, a))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The base implementation accepts any attribute, so unrecognized names are ignored rather
        /// than failing the load.
        /// </summary>
        protected virtual bool LoadRootAttribute(LoadingContext context, XAttribute attr) => true;

        /// <summary>
        /// By default there is no child content and loading succeeds.
        /// </summary>
        protected virtual bool LoadFromXElementCore([NotNull] LoadingContext context) => true;

        public virtual void OnItemsRequest()
        {
        }
    }
}
