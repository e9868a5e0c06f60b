/*
 * Wraps an overlay-capable document as a document of its own. Overlays, focus, names and
 * description are forwarded to the inner document. The inner document's property changes and
 * resource requests are re-raised from the decorator. Activation goes inward after the decorator's
 * base handling, and deactivation goes inward before it. On close the forwarding handlers are
 * detached. Serialization writes only the inner document.
 */
using System.ComponentModel;
using System.Xml;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;

namespace AppBaseNs.ShellServices
{
    public class WithOverlaysDecorator : Document, IWithOverlaysDecorator
    {
        private readonly IWithOverlaysDocument _document;
        IDocument IDocumentDecorator.Document => _document;
        public IWithOverlaysDocument Document => _document;
        public IObservableCollection<IOverlayDocument> Overlays => _document.Overlays;
        public IOverlayDocument FocusedOverlay
        {
            get => _document.FocusedOverlay;
            set => _document.FocusedOverlay = value;
        }
        public WithOverlaysDecorator(IWithOverlaysDocument document)
        {
            Requires.Arg.NotNull(document, nameof(document));
            _document = document;
            _document.PropertyChanged += DocumentOnPropertyChanged;
            _document.EnsureParentContextResourcesEvent.AddHandler(DocumentOnEnsureParentContextResourcesEvent);
            // When the inner document supports the internal interface, it is marked as
            // decorator-owned and reparented to this decorator.
            if (document is IDocumentBaseInternal internal1)
            {
                internal1.OwnerType = DocumentOwnerType.DocumentDecorator;
                internal1.Parent = this;
            }
        }

        private void DocumentOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raising under the same property name lets bindings on the decorator's forwarded
            // properties, such as DisplayName, update.
            this.NotifyOfPropertyChange(e.PropertyName);
        }

        private void DocumentOnEnsureParentContextResourcesEvent(int resourcesIndex, object dummy)
        {
            // The index and argument pass through unchanged, so listeners on the decorator see the
            // inner document's request.
            EnsureParentContextResourcesEvent.Raise(resourcesIndex, dummy);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            _document.Activate();
        }
        protected override void OnDeactivate(bool close)
        {
            // Handlers are removed only on close. A plain deactivation keeps forwarding so that a
            // later activation still works.
            if (close)
            {
                _document.PropertyChanged -= DocumentOnPropertyChanged;
                _document.EnsureParentContextResourcesEvent.RemoveHandler(DocumentOnEnsureParentContextResourcesEvent);
            }
            _document.Deactivate(close);
            base.OnDeactivate(close);
        }
        public override int ParentContextResourcesIndex => _document.ParentContextResourcesIndex;
        public override string DisplayName
        {
            get => _document.DisplayName;
            set => _document.DisplayName = value;
        }
        public string ShortDisplayName => _document.ShortDisplayName;
        public string FullDisplayName => _document.FullDisplayName;
        public string Description
        {
            get => _document.Description;
            set => _document.Description = value;
        }
        public override void Serialize(XmlWriter writer, DocumentRole role, string addElementWithName = null)
        {
            // Only the role is passed on; addElementWithName is ignored, and the inner document
            // writes itself.
            _document.Serialize(writer, role);
        }
    }
}
