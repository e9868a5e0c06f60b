using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.Resources;
using AppBaseNs.ShellServices;
using AppBaseNs.Ui.Editors;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>
    /// Members the documents, widgets and screens call on the infrastructure: doc-id input and
    /// editing, document decoration, widgets stored per document type, design clicks, resources
    /// and the user action in progress.
    /// </summary>
    public abstract partial class Infrastructure
    {
        #region Identity of this client

        /// <summary>The build of the running software: version and build time.</summary>
        public string SoftwareTimestamp => $"{AppBuildVersion} {AppBuildDateTime:dd.MM.yyyy HH:mm}";

        /// <summary>The first IPv4 address of this machine; null when it has none.</summary>
        public string LocalIpAddress => Dns.GetHostAddresses(Dns.GetHostName())
            .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork)?.ToString();

        /// <summary>
        /// The start of the application name every database connection of this client carries
        /// (machine and process), so the server's session list shows which sessions are its own.
        /// </summary>
        public string ConnectionIdentityPrefix { get; } = $"oik:{Environment.MachineName}:{Environment.ProcessId}:";

        #endregion

        #region Clearing the space (side panel) on a press

        /// <summary>Raised on the pressed element before a press in the shell clears the side panel; handling it keeps the panel.</summary>
        public static readonly RoutedEvent ClearSpaceSignalEvent = EventManager.RegisterRoutedEvent(
            "ClearSpaceSignal", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Infrastructure));

        /// <summary>Set on an element (inherited by its children), a press on it never clears the side panel.</summary>
        public static readonly DependencyProperty ClearSpaceSignalDisabledProperty = DependencyProperty.RegisterAttached(
            "ClearSpaceSignalDisabled", typeof(bool), typeof(Infrastructure),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetClearSpaceSignalDisabled(DependencyObject element)
            => (bool)element.GetValue(ClearSpaceSignalDisabledProperty);

        #endregion

        #region Editing an object in the property grid

        /// <summary>The object wrapped for the property grid editor with the options' captions and sizes.</summary>
        public EditableObject CreateEditableObject(object dataObject, PropertyGridEditorOptions options, DialogOptions? dialogOptions)
        {
            var editable = new EditableObject(dataObject, DataObjectEditMethod.PropertyGrid)
            {
                OkButtonContent = options.OkButtonContent,
                CancelButtonContent = options.CancelButtonContent,
                DialogWidth = options.DialogWidth,
                DialogHeight = options.DialogHeight,
                LabelColumnWidth = options.LabelColumnWidth,
            };
            if (dialogOptions.HasValue)
                editable.DialogOptions = dialogOptions.Value;
            return editable;
        }

        #endregion

        #region User action

        /// <summary>What the user is doing now (documents read it, e.g. closing a single page asks to save).</summary>
        public UserAction UserAction { get; set; }

        #endregion

        #region Doc id input and editing

        /// <summary>
        /// Asks the user for a document id the way the input method says: a TM address through the
        /// address editor, a document through the document choice, otherwise as text. Cancel gives
        /// VarKey.Empty.
        /// </summary>
        public async Task<VarKey> InputDocIdAsync(IGlobalModalService modalService, KeyInputMethod inputMethod, VarKey currentDocId)
        {
            modalService ??= WindowModalService;
            switch (inputMethod)
            {
                case KeyInputMethod.None:
                    return VarKey.Empty;

                case KeyInputMethod.TmaStatus:
                case KeyInputMethod.TmaAnalog:
                case KeyInputMethod.TmaAccum:
                {
                    var tmaType = inputMethod switch
                    {
                        KeyInputMethod.TmaStatus => TmaType.Status,
                        KeyInputMethod.TmaAnalog => TmaType.Analog,
                        _ => TmaType.Accum,
                    };
                    if (currentDocId == null || !currentDocId.TryAsTma(out var tma))
                        tma = new TmaStruct(tmaType, 0, 0, 0);
                    var (isOk, newTma) = await new TmaEditor().EditAsync(modalService, tmaType, tma);
                    return isOk ? new VarKey(newTma) : VarKey.Empty;
                }

                case KeyInputMethod.DocumentDocId:
                {
                    var options = new SelectDocumentOptions
                    {
                        Title = "Выбор документа",
                        Documents = await DbService.GetDocumentsCatalog(),
                        DefaultValueId = currentDocId?.Type == VarKeyType.Guid ? currentDocId.GuidValue : Guid.Empty,
                    };
                    return modalService.TrySelectDocument(out var id, out _, options) && id != Guid.Empty
                        ? new VarKey(id)
                        : VarKey.Empty;
                }

                default:
                {
                    var options = new PromptStringDialogOptions
                    {
                        Title = inputMethod == KeyInputMethod.TmAddrList ? "Ввод ТМ-адресов через запятую" : "Ввод идентификатора",
                        DefaultValue = VarKey.IsNull(currentDocId) ? null : currentDocId.ToString(),
                    };
                    if (!modalService.TryPrompt(out var text, options) || string.IsNullOrWhiteSpace(text))
                        return VarKey.Empty;
                    return new VarKey(text.Trim());
                }
            }
        }

        public bool EditTmaModal(TmaType restrictToTmaType, ref TmaStruct tmaStru, string caption = null, Func<TmaStruct, bool> onOk = null)
        {
            return new TmaEditor().EditModal(restrictToTmaType, ref tmaStru, caption, onOk);
        }

        public void EditTmaModal(TmaType restrictToTmaType, TmaStruct tmaStru, string caption, Func<TmaStruct, bool> onOk)
        {
            new TmaEditor().EditModal(restrictToTmaType, tmaStru, onOk, caption);
        }

        /// <summary>Edits a doc id as text; on OK the text is written back and handed to onOk.</summary>
        public bool EditDocIdModal(ref string docIdText, string title, Func<string, bool> onOk = null)
        {
            var options = new PromptStringDialogOptions { Title = title, DefaultValue = docIdText };
            if (!WindowModalService.TryPrompt(out var text, options))
                return false;
            docIdText = text;
            return onOk?.Invoke(text) ?? true;
        }

        #endregion

        #region Documents and their widgets

        /// <summary>A document carrying overlays is shown wrapped in its decorator; any other as it is.</summary>
        public IDocumentBase DecorateDocument(IDocumentBase doc)
        {
            return doc is IWithOverlaysDocument withOverlays ? new WithOverlaysDecoratorViewModel(withOverlays) : doc;
        }

        /// <summary>
        /// The widgets the user keeps over every document of one type (read from the user's file for
        /// the type); null when none were ever saved for it.
        /// </summary>
        public List<IOverlayDocument> CreateOverlaysForDocType(VarKey docFactoryId, out int count)
        {
            count = 0;
            if (VarKey.IsNull(docFactoryId)) return null;
            var path = GetOverlaysFilePath(docFactoryId);
            if (!File.Exists(path)) return null;

            var overlays = XElement.Load(path).Elements("widget")
                .Select(element => DocumentLoader.BuildDocumentFromXElement(element, DocumentRole.Overlay) as IOverlayDocument)
                .Where(overlay => overlay != null)
                .ToList();
            count = overlays.Count;
            return overlays;
        }

        /// <summary>Writes the widgets linked to all documents of the type to the user's file for the type.</summary>
        public void SaveOverlaysForDocType(VarKey docFactoryId, IEnumerable<IOverlayDocument> overlays)
        {
            if (VarKey.IsNull(docFactoryId)) return;
            var stored = (overlays ?? Enumerable.Empty<IOverlayDocument>())
                .Where(overlay => overlay.LinkType == WidgetLinkType.ToScreenPointForAllDocuments)
                .ToArray();

            using var writer = XmlWriter.Create(GetOverlaysFilePath(docFactoryId), new XmlWriterSettings { Indent = true });
            writer.WriteStartElement("widgets");
            foreach (var overlay in stored)
            {
                writer.WriteStartElement("widget");
                overlay.Serialize(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private string GetOverlaysFilePath(VarKey docFactoryId)
            => Path.Combine(EnsureDir(Path.Combine(UserDirPath, "Widgets")), ToDirName(docFactoryId.ToString()) + ".xml");

        #endregion

        #region Design clicks

        /// <summary>A widget clicked on a canvas in design mode (the shell opens its settings).</summary>
        public static event EventHandler<WidgetEventArgs> OnDesignWidgetClick;

        /// <summary>The empty canvas surface clicked in design mode.</summary>
        public static event RoutedEventHandler OnDesignCanvasClick;

        public static void RaiseDesignWidgetClick(UIElement element, IWidget widget, WidgetPlace place)
        {
            OnDesignWidgetClick?.Invoke(element, new WidgetEventArgs(element, widget, place));
        }

        public static void RaiseDesignCanvasClick(object sender)
        {
            OnDesignCanvasClick?.Invoke(sender, new RoutedEventArgs());
        }

        #endregion

        #region Resources

        /// <summary>The application resource stored under the key the expression names; null when absent.</summary>
        public object TryGetResource<TKey>(Expression<Func<TKey>> keyExpression) where TKey : ResourceKey
        {
            return Application.Current?.TryFindResource(keyExpression.Compile().Invoke());
        }

        /// <summary>
        /// The resource a descriptor names: an application resource (ArKeys) or a known colour brush.
        /// With resolveKey a descriptor without a key gets it first.
        /// </summary>
        public object TryGetResource(ResourceDescriptor descriptor, bool resolveKey = false)
        {
            if (descriptor == null) return null;
            if (descriptor.DescriptorType == ResourceDescriptorTypes.KnownColorBrush)
                return typeof(Brushes).GetProperty(descriptor.ResourceId, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            if (descriptor.ResourceKey == null && resolveKey)
                descriptor.ResourceKey = FindArKey(descriptor.ResourceId);
            return descriptor.ResourceKey == null ? null : Application.Current?.TryFindResource(descriptor.ResourceKey);
        }

        /// <summary>Fills the descriptor's key and, with resolveValue, the resource itself; false when nothing is found.</summary>
        public bool TryResolveResource(ResourceDescriptor descriptor, bool resolveValue)
        {
            if (descriptor == null) return false;
            if (descriptor.ResourceKey == null && descriptor.DescriptorType == ResourceDescriptorTypes.AppResource)
                descriptor.ResourceKey = FindArKey(descriptor.ResourceId);
            var value = TryGetResource(descriptor);
            if (resolveValue && descriptor is ResourceDescriptorEx ex)
                ex.ResolvedResource = value;
            return value != null;
        }

        /// <summary>Descriptors of every application resource (and, for brushes, every known colour) of the given type.</summary>
        public List<ResourceDescriptorEx> GetResourceDescriptorCollectionForType(Type resourceType)
        {
            var result = typeof(ArKeys).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(field => (field, attribute: field.GetCustomAttribute<WpfResourceAttribute>()))
                .Where(it => it.attribute?.ResourceType != null && resourceType.IsAssignableFrom(it.attribute.ResourceType))
                .Select(it => new ResourceDescriptorEx(ResourceDescriptorTypes.AppResource, it.field.Name)
                {
                    ResourceKey = (ResourceKey)it.field.GetValue(null),
                    ResourceType = it.attribute.ResourceType,
                    DisplayName = it.attribute.DisplayName,
                    Description = it.attribute.Description,
                    TargetType = it.attribute.TargetType,
                })
                .ToList();

            if (resourceType.IsAssignableFrom(typeof(SolidColorBrush)))
                result.AddRange(typeof(Brushes).GetProperties(BindingFlags.Public | BindingFlags.Static)
                    .Select(property => new ResourceDescriptorEx(ResourceDescriptorTypes.KnownColorBrush, property.Name)
                    {
                        ResourceType = typeof(SolidColorBrush),
                        DisplayName = property.Name,
                    }));
            return result;
        }

        private static ResourceKey FindArKey(string resourceId)
            => typeof(ArKeys).GetField(resourceId, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as ResourceKey;

        #endregion
    }
}
