/*
 * Fluent definition of a factory for documents of type T, with every setter returning the
 * definition for chaining. It sets roles and targets (overlays, tiles, bar items), configuration,
 * list visibility, group, icon, glyph, overlays and show settings. AsFactory ends the chain and
 * yields the untyped factory.
 */
using AppBaseNs.Interfaces;
using System;

namespace AppBaseNs.InfrastractureNs
{
    public interface IDocFactoryDef<T>
        where T : class, IDocumentBase
    {
        IDocFactoryDef<T> SetRoles(DocumentRoles roles);

        IDocFactoryDef<T> ClearRoles();

        IDocFactoryDef<T> ForOverlays();

        IDocFactoryDef<T> ForTiles();

        IDocFactoryDef<T> ForBarItems();

        /// <summary>
        /// Takes a callback that fills the configuration builder rather than a finished
        /// configuration object.
        /// </summary>
        IDocFactoryDef<T> SetConf(Action<IDocFactoryConf<T>> confFillAction);

        IDocFactoryDef<T> ShowInLists(bool value);

        IDocFactoryDef<T> SetGroupId(uint value);

        IDocFactoryDef<T> SetIconUri(Uri value);

        IDocFactoryDef<T> SetGlyph(char value);

        IDocFactoryDef<T> SetOverlays(OverlaysDef value);

        IDocFactoryDef<T> ConfigureShow(ISingletonService singletonService, string singletonId);

        IDocFactory AsFactory();
    }
}
