/*
 * A point atom that hosts a widget document built from the atom element's "widget" child. It
 * scales by element transform. Its widget is set only while loading, after the base load has
 * succeeded.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.Resources;
using Belbeno.Oik.Modules.Map.DataServices;
using JetBrains.Annotations;
using System.Xml.Linq;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    /// <summary>
    /// Виджет на точке карты. Задуман для отображения сложных структур
    /// данных на точфке.
    /// </summary>
    [PublicAPI]
    public class MapWidgetAtom : MapPointAtom
    {
        [CanBeNull] private IWidget _widget;

        /// <summary>
        /// Тип данного атома карты.
        /// </summary>
        public override MapAtomType AtomType => MapAtomType.PointWidget;

        /// <summary>
        /// Содержащийся в данном атома виджет.
        /// </summary>
        [CanBeNull]
        public IWidget Widget
        {
            get => _widget;
            // The setter is private, so Widget changes only in LoadFromXElementCore.
            private set
            {
                if (Equals(_widget, value))
                    return;
                _widget = value;
                NotifyOfPropertyChange(nameof(Widget));
            }
        }


        public MapWidgetAtom([NotNull] MapPointEntity owner)
            : base(owner)
        {
            ScaleMethod = ScaleMethod.ElementTransform;
        }


        /// <summary>
        /// The load fails if there is no "widget" child element, or if the document built from it
        /// is not an IWidget. In either case Widget keeps its earlier value.
        /// </summary>
        protected override bool LoadFromXElementCore(LoadingContext context)
        {
            if (!base.LoadFromXElementCore(context))
                return false;

            XElement widgetElement = context.AtomElement.Element("widget");
            if (widgetElement == null)
                return false;

            // The as cast turns any document that does not implement IWidget into null.
            var widget = DocumentLoader.BuildDocumentFromXElement(widgetElement, DocumentRole.Widget) as IWidget;
            if (widget == null)
                return false;

            Widget = widget;
            return true;
        }
    }
}
