/*
 * Declares the contracts for building documents through registered factories. A service registers
 * a factory under a VarKey and a name and returns a fluent definition. The definition's SetConf
 * callback fills in a configuration, and AsFactory turns the definition into the factory whose
 * MakeDocument builds documents. Every setter on the definition and the configuration returns the
 * same interface, so a registration is written as one chained expression.
 */
using System;
using AppBaseNs.Interfaces;

namespace AppBaseNs.InfrastructureNs
{
    /// <summary>
    /// The out variance lets an IDocFactory&lt;Derived&gt; stand in for an IDocFactory&lt;Base&gt;,
    /// so a service over TBase can list factories registered through RegisterFactory&lt;T&gt; with
    /// a narrower T.
    /// </summary>
    public interface IDocFactory<out T> : IDocFactory where T : class, IDocumentBase
    {
        T MakeDocument(VarKey docId = null, object documentContext = null, bool waitContent = false, Action<T> customSetup = null);
    }

    public interface IDocFactoryConf<T> where T : class, IDocumentBase
    {
        IDocFactoryConf<T> SetDocId(VarKey docId);
        IDocFactoryConf<T> SetDocGroup(string docGroup);
        IDocFactoryConf<T> SetViewContext(string context);
        IDocFactoryConf<T> SetCreator(Func<T> func);
        IDocFactoryConf<T> SetCreatorByIoC();
        /// <summary>
        /// The TIocType : T constraint checks at compile time that the resolved type fits T; the
        /// Type-based overloads below carry no such check.
        /// </summary>
        IDocFactoryConf<T> SetCreatorByIoC<TIocType>() where TIocType : T;
        IDocFactoryConf<T> SetCreatorByIoC(Type iocType, string key = null);
        IDocFactoryConf<T> SetCreatorByIoC(Type iocType, ITypeResolver iocTypeResolver, string key = null);
        IDocFactoryConf<T> SetDocIdResolver(IDocParamsResolver docIdResolver);
        IDocFactoryConf<T> SetProcessor(Action<T> action);
    }

    public interface IDocFactoryDef<T> where T : class, IDocumentBase
    {
        IDocFactoryDef<T> SetRoles(DocumentRoles roles);
        IDocFactoryDef<T> ClearRoles();
        IDocFactoryDef<T> ForOverlays();
        IDocFactoryDef<T> ForTiles();
        IDocFactoryDef<T> ForBarItems();
        IDocFactoryDef<T> SetConf(Action<IDocFactoryConf<T>> confFillAction);
        IDocFactoryDef<T> ShowInLists(bool value);
        IDocFactoryDef<T> SetGroupId(uint value);
        IDocFactoryDef<T> SetOrderIx(int value);
        IDocFactoryDef<T> SetIconUri(Uri value);
        IDocFactoryDef<T> SetGlyph(char value);
        IDocFactoryDef<T> SetIsEmptyClass(bool value);
        IDocFactoryDef<T> SetOverlays(string xmlContent);
        IDocFactoryDef<T> ConfigureShow(ISingletonService singletonService, string singletonId);
        IDocFactoryDef<T> ConfigureShowForSplit(ISingletonService singletonService, string singletonId, Sides side, double bandWidth);

        /// <summary>
        /// AsFactory returns the untyped IDocFactory, while the service's typed FindFactory returns
        /// IDocFactory&lt;TBase&gt;.
        /// </summary>
        IDocFactory AsFactory();
    }

    public interface IDocFactoryService
    {
        IDocFactory FindFactory(VarKey factoryId);
    }

    public interface IDocFactoryService<TBase> : IDocFactoryService
        where TBase : class, IDocumentBase
    {
        DocumentRoles DocumentRoles { get; }

        IDocFactoryDef<TBase> RegisterFactory(VarKey factoryId, string factoryName);
        IDocFactoryDef<T> RegisterFactory<T>(VarKey factoryId, string factoryName) where T : class, TBase;
        void RemoveFactory(VarKey factoryId);
        void Sort();

        System.Collections.Generic.IEnumerable<IDocFactory<TBase>> GetFactories();
        /// <summary>
        /// Hides the base FindFactory; IDocFactory&lt;TBase&gt; derives from IDocFactory, so the
        /// typed result also satisfies the untyped contract.
        /// </summary>
        IDocFactory<TBase> FindFactory(VarKey factoryId);

        void ClearCache();

        IDocFactoryDef<TBase> CreateFactoryDef();       // Вспомогательный метод для создания согласованных объектов
        IDocFactoryDef<T> CreateFactoryDef<T>() where T : class, TBase;
    }

    /// <summary>
    /// Side and BandWidth match the extra arguments of ConfigureShowForSplit, and SingletonService
    /// and SingletonId match the arguments of both ConfigureShow methods.
    /// </summary>
    public interface IShowDocConf
    {
        ISingletonService SingletonService { get; }
        string SingletonId { get; }
        bool IsSplit { get; }
        Sides Side { get; }
        double BandWidth { get; }
    }
}
