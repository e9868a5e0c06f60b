/*
 * Holds one kind of document factories: a dictionary by factory id for lookup and a list for
 * enumeration, which RegisterFactory and RemoveFactory keep in step. Sort reorders only the list.
 * Each nested DocFactory is both the fluent definition, whose setters return itself, and the
 * factory that makes documents. Its SetConf action does not run when it is set. It runs later, the
 * first time GetConf is needed, fills a DocConf that is cached until ClearCache or the next
 * SetConf, and that DocConf then decides how each document is created and what it is given.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Caliburn.Micro;

namespace AppBaseNs.InfrastructureNs;

/// <summary>
/// The registered document factories of one kind (regular documents, widgets): each made from a
/// document type by IoC (MEF), a creator or an IoC type, and configured (doc id, group, view
/// context, processor) on the first document it makes. The list keeps the registration order
/// until Sort orders it by OrderIx. New factories take the service's roles.
/// </summary>
public class DocFactoryService<TBase> : IDocFactoryService<TBase>
    where TBase : class, IDocumentBase
{
    /// <summary>
    /// Dictionary.Add throws on a duplicate id. Because that happens in RegisterFactory before the
    /// list is touched, both collections stay consistent.
    /// </summary>
    private readonly Dictionary<VarKey, IDocFactory<TBase>> _factories = new Dictionary<VarKey, IDocFactory<TBase>>();
    /// <summary>
    /// Holds the same factories as _factories, in registration order or in OrderIx order after
    /// Sort. Factories registered after a Sort go to the end until the next Sort.
    /// </summary>
    private readonly List<IDocFactory<TBase>> _sortedFactories = new List<IDocFactory<TBase>>();

    /// <param name="documentRoles">The roles every factory of this service starts with.</param>
    public DocFactoryService(DocumentRoles documentRoles)
    {
        DocumentRoles = documentRoles;
    }

    public DocumentRoles DocumentRoles { get; }

    public IDocFactoryDef<TBase> RegisterFactory(VarKey factoryId, string factoryName) => RegisterFactory<TBase>(factoryId, factoryName);

    public IDocFactoryDef<T> RegisterFactory<T>(VarKey factoryId, string factoryName) where T : class, TBase
    {
        var factory = new DocFactory<T>(this) { FactoryId = factoryId, FactoryName = factoryName };
        _factories.Add(factoryId, factory);
        _sortedFactories.Add(factory);
        return factory;
    }

    public void RemoveFactory(VarKey factoryId)
    {
        // A null or unknown id does nothing. The removed factory comes out of the dictionary and
        // is then taken off the list.
        if (VarKey.IsNull(factoryId) || !_factories.Remove(factoryId, out var factory)) return;
        _sortedFactories.Remove(factory);
    }

    public void Sort()
    {
        // OrderBy is stable, so equal OrderIx values keep their current order. For example, A(2),
        // B(1), C(2) become B, A, C.
        var sorted = _sortedFactories.OrderBy(it => it.OrderIx).ToList();
        // The list is refilled in place because GetFactories hands out this same list object
        // rather than a copy.
        _sortedFactories.Clear();
        _sortedFactories.AddRange(sorted);
    }

    /// <summary>
    /// Callers get the live list, so registering, removing or sorting while it is being enumerated
    /// makes the List enumerator throw.
    /// </summary>
    public IEnumerable<IDocFactory<TBase>> GetFactories() => _sortedFactories;

    public IDocFactory<TBase> FindFactory(VarKey factoryId)
    {
        if (VarKey.IsNull(factoryId)) return null;
        return _factories.TryGetValue(factoryId, out var factory) ? factory : null;
    }

    IDocFactory IDocFactoryService.FindFactory(VarKey factoryId) => FindFactory(factoryId);

    /// <summary>
    /// Drops each registered factory's cached conf, so the next document a factory makes reruns its
    /// SetConf action.
    /// </summary>
    public void ClearCache() => _factories.Values.ForEach(it => it.ClearCache());

    public IDocFactoryDef<TBase> CreateFactoryDef() => CreateFactoryDef<TBase>();

    /// <summary>
    /// The factory made here is in neither collection, so FindFactory and GetFactories never return
    /// it. It still starts with the service's roles.
    /// </summary>
    public IDocFactoryDef<T> CreateFactoryDef<T>() where T : class, TBase => new DocFactory<T>(this);

    private sealed class DocFactory<T> : IDocFactory<T>, IDocFactoryDef<T>, IShowDocConf where T : class, TBase
    {
        private readonly DocFactoryService<TBase> _owner;
        private Action<IDocFactoryConf<T>> _confFillAction;
        private DocConf _conf;
        private OverlaysDef _overlaysDef;

        public DocFactory(DocFactoryService<TBase> owner)
        {
            _owner = owner;
            // Roles are copied once here. SetRoles can only add to them, and ClearRoles empties
            // them, including the service's initial roles.
            DocumentRoles = owner.DocumentRoles;
        }

        public VarKey FactoryId { get; set; }
        public string FactoryName { get; set; }
        public DocumentRoles DocumentRoles { get; private set; }
        public bool IsShowInLists { get; private set; } = true;
        public uint GroupId { get; set; }
        public int OrderIx { get; set; }
        public Uri IconUri { get; set; }
        public char Glyph { get; set; }
        public bool IsEmptyClass { get; set; }
        public IOverlaysDef OverlaysDef => _overlaysDef;
        public CustomDef CustomDef { get; set; }
        /// <summary>
        /// Non-null only after ConfigureShow or ConfigureShowForSplit has set a singleton service;
        /// the factory itself serves as the IShowDocConf.
        /// </summary>
        public IShowDocConf ShowDocConf => SingletonService == null ? null : this;
        public int OverlaysVersion { get; private set; }

        // IShowDocConf: a document shown through a singleton service (a singleton tab, the split panel)
        public ISingletonService SingletonService { get; private set; }
        public string SingletonId { get; private set; }
        public bool IsSplit { get; private set; }
        public Sides Side { get; private set; }
        public double BandWidth { get; private set; }

        /// <summary>
        /// A role with numeric value n tests flag bit n-1; for example, value 3 tests 1&lt;&lt;2 =
        /// 4. DocumentRole.None never matches.
        /// </summary>
        public bool HasRole(DocumentRole role) => role != DocumentRole.None && (DocumentRoles & (DocumentRoles)(1 << ((int)role - 1))) != 0;

        public void ConfigureShow(ISingletonService singletonService, string singletonId)
        {
            SingletonService = singletonService;
            SingletonId = singletonId;
            // Side and BandWidth from an earlier split configuration are left as they were; with
            // IsSplit false they are simply not used.
            IsSplit = false;
        }

        public void ConfigureShowForSplit(ISingletonService singletonService, string singletonId, Sides side, double bandWidth)
        {
            SingletonService = singletonService;
            SingletonId = singletonId;
            IsSplit = true;
            Side = side;
            BandWidth = bandWidth;
        }

        public void WriteOverlays(string xmlContent)
        {
            // A null or empty string removes the overlays. The version is bumped in either case,
            // so readers can tell that something changed.
            _overlaysDef = string.IsNullOrEmpty(xmlContent) ? null : new OverlaysDef { XmlContent = xmlContent };
            OverlaysVersion++;
        }

        public void ClearCache() => _conf = null;

        public IDocFactoryConf GetConfUnsafe() => GetConf();

        private DocConf GetConf()
        {
            // The fill action runs once per cache lifetime. ClearCache or SetConf resets it, and
            // the next document runs it again.
            if (_conf == null)
            {
                _conf = new DocConf();
                _confFillAction?.Invoke(_conf);
            }
            return _conf;
        }

        // IDocFactoryDef<T>
        public IDocFactoryDef<T> SetRoles(DocumentRoles roles) { DocumentRoles |= roles; return this; }
        public IDocFactoryDef<T> ClearRoles() { DocumentRoles = DocumentRoles.None; return this; }
        public IDocFactoryDef<T> ForOverlays() => SetRoles(DocumentRoles.Overlay);
        public IDocFactoryDef<T> ForTiles() => SetRoles(DocumentRoles.Tile);
        public IDocFactoryDef<T> ForBarItems() => SetRoles(DocumentRoles.BarItem);
        /// <summary>
        /// Clearing _conf makes the new action apply to the next document, even if an older conf
        /// was already cached.
        /// </summary>
        public IDocFactoryDef<T> SetConf(Action<IDocFactoryConf<T>> confFillAction) { _confFillAction = confFillAction; _conf = null; return this; }
        public IDocFactoryDef<T> ShowInLists(bool value) { IsShowInLists = value; return this; }
        public IDocFactoryDef<T> SetGroupId(uint value) { GroupId = value; return this; }
        public IDocFactoryDef<T> SetOrderIx(int value) { OrderIx = value; return this; }
        public IDocFactoryDef<T> SetIconUri(Uri value) { IconUri = value; return this; }
        public IDocFactoryDef<T> SetGlyph(char value) { Glyph = value; return this; }
        public IDocFactoryDef<T> SetIsEmptyClass(bool value) { IsEmptyClass = value; return this; }
        public IDocFactoryDef<T> SetOverlays(string xmlContent) { WriteOverlays(xmlContent); return this; }
        IDocFactoryDef<T> IDocFactoryDef<T>.ConfigureShow(ISingletonService singletonService, string singletonId) { ConfigureShow(singletonService, singletonId); return this; }
        IDocFactoryDef<T> IDocFactoryDef<T>.ConfigureShowForSplit(ISingletonService singletonService, string singletonId, Sides side, double bandWidth) { ConfigureShowForSplit(singletonService, singletonId, side, bandWidth); return this; }
        public IDocFactory AsFactory() => this;

        // making documents
        public T MakeDocument(VarKey docId = null, object documentContext = null, bool waitContent = false, Action<T> customSetup = null) =>
            MakeDocumentCore(docId, documentContext, waitContent, false, customSetup);

        IDocumentBase IDocFactory.MakeDocument(VarKey docId, object documentContext, bool waitContent, Action<IDocumentBase> customSetup) =>
            MakeDocumentCore(docId, documentContext, waitContent, false, customSetup);

        public TResult MakeDocument<TResult>(VarKey docId = null, object documentContext = null, bool waitContent = false, bool inLoading = false, Action<TResult> customSetup = null)
            where TResult : class, IDocumentBase
        {
            // Only this overload passes inLoading through; the other MakeDocument forms always
            // pass false.
            var document = MakeDocumentCore(docId, documentContext, waitContent, inLoading, null);
            // MakeDocumentCore never returns null, so document.GetType() in the message is always
            // safe. The check only rejects a document that is not a TResult.
            if (document is not TResult result)
            {
                throw new InvalidCastException($"Factory {FactoryId} made {document.GetType().Name}, not {typeof(TResult).Name}");
            }
            customSetup?.Invoke(result);
            return result;
        }

        /// <summary>
        /// Creates the document (creator, IoC type, else IoC of T), gives it the factory's id,
        /// roles, icon and configured doc id/group/view context, runs the processor and the
        /// caller's setup, then the document's factory customization (waited for when asked).
        /// </summary>
        private T MakeDocumentCore(VarKey docId, object documentContext, bool waitContent, bool inLoading, Action<T> customSetup)
        {
            var conf = GetConf();
            // The creation sources are tried in order: the creator, then the configured IoC type
            // and key, then IoC of T. A null result, or an instance that the `as T` cast turns
            // into null, falls through to the next source.
            var document = conf.Creator?.Invoke();
            if (document == null && conf.IocType != null)
            {
                document = IoC.GetInstance(conf.IocType, conf.IocKey) as T;
            }
            document ??= IoC.GetInstance(typeof(T), null) as T;
            if (document == null)
            {
                throw new InvalidOperationException($"Factory {FactoryId} cannot make {typeof(T).Name}");
            }

            document.FactoryId = FactoryId;
            document.PotentialDocumentRoles = DocumentRoles;
            // Icon, group and view context are assigned only when configured, so otherwise the
            // document keeps its own values.
            if (IconUri != null) document.IconUri = IconUri;
            if (conf.DocGroup != null) document.DocGroup = conf.DocGroup;
            if (conf.ViewContext != null) document.ViewContext = conf.ViewContext;

            // Precedence is the caller's docId, then the resolver's result, then the configured
            // DocId. `??` skips only null references, so a non-null key that VarKey.IsNull treats
            // as null still wins here and leaves DocId unassigned on the next line.
            var effectiveDocId = docId ?? conf.DocIdResolver?.ResolveDocId() ?? conf.DocId;
            if (!VarKey.IsNull(effectiveDocId)) document.DocId = effectiveDocId;

            // The processor runs before the caller's setup, so the setup can override what the
            // processor set.
            conf.Processor?.Invoke(document);
            customSetup?.Invoke(document);

            var customization = document.CustomizeAsync(inLoading, DocumentCustomizationPoint.Factory, effectiveDocId, documentContext);
            // Without waitContent the task is not awaited: the document may be returned before its
            // customization finishes, and exceptions from that task are not seen here. With
            // waitContent the call blocks and GetResult rethrows any exception.
            if (waitContent) customization.GetAwaiter().GetResult();
            return document;
        }

        /// <summary>
        /// Each setter stores one value and returns the same object for chaining. The values last
        /// until the owning factory's cache is cleared.
        /// </summary>
        private sealed class DocConf : IDocFactoryConf<T>, IDocFactoryConf
        {
            public VarKey DocId { get; private set; }
            public string DocGroup { get; private set; }
            public string ViewContext { get; private set; }
            public Func<T> Creator { get; private set; }
            public Type IocType { get; private set; }
            public string IocKey { get; private set; }
            public ITypeResolver IocTypeResolver { get; private set; }
            public IDocParamsResolver DocIdResolver { get; private set; }
            public Action<T> Processor { get; private set; }

            public IDocFactoryConf<T> SetDocId(VarKey docId) { DocId = docId; return this; }
            IDocFactoryConf IDocFactoryConf.SetDocId(VarKey docId) { DocId = docId; return this; }
            public IDocFactoryConf<T> SetDocGroup(string docGroup) { DocGroup = docGroup; return this; }
            public IDocFactoryConf<T> SetViewContext(string context) { ViewContext = context; return this; }
            public IDocFactoryConf<T> SetCreator(Func<T> func) { Creator = func; return this; }
            /// <summary>
            /// Resets IocKey as well, so a key left by an earlier SetCreatorByIoC call is not
            /// reused with type T.
            /// </summary>
            public IDocFactoryConf<T> SetCreatorByIoC() { IocType = typeof(T); IocKey = null; return this; }
            public IDocFactoryConf<T> SetCreatorByIoC<TIocType>() where TIocType : T { IocType = typeof(TIocType); IocKey = null; return this; }
            public IDocFactoryConf<T> SetCreatorByIoC(Type iocType, string key = null) { IocType = iocType; IocKey = key; return this; }
            public IDocFactoryConf<T> SetCreatorByIoC(Type iocType, ITypeResolver iocTypeResolver, string key = null) { IocType = iocType; IocTypeResolver = iocTypeResolver; IocKey = key; return this; }
            public IDocFactoryConf<T> SetDocIdResolver(IDocParamsResolver docIdResolver) { DocIdResolver = docIdResolver; return this; }
            public IDocFactoryConf<T> SetProcessor(Action<T> action) { Processor = action; return this; }
        }
    }
}
