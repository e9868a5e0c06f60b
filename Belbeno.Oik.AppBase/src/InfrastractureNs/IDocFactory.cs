/*
 * Describes a document factory, keyed by a VarKey and named. It exposes role flags, list
 * visibility, grouping, an icon or glyph, overlay and custom definitions, and show settings that
 * ConfigureShow sets. MakeDocument builds a document, optionally for a given id and context and
 * optionally waiting for content. ClearCache resets whatever the factory keeps between calls.
 */
using AppBaseNs.Interfaces;
using System;

namespace AppBaseNs.InfrastractureNs
{
    public interface IDocFactory
    {
        VarKey FactoryId { get; }

        string FactoryName { get; }

        DocumentRoles DocumentRoles { get; }

        bool HasRole(DocumentRole role);

        bool IsShowInLists { get; }
        uint GroupId { get; set; }
        Uri IconUri { get; set; }
        char Glyph { get; set; }

        OverlaysDef OverlaysDef { get; set; }

        CustomDef CustomDef { get; set; }

        IShowDocConf ShowDocConf { get; }
        void ConfigureShow(ISingletonService singletonService, string singletonId);

        IDocFactoryConf GetConfUnsafe();

        void ClearCache();

        IDocumentBase MakeDocument(VarKey docId = null, object documentContext = null, bool waitContent = false);

        /// <summary>
        /// Only the generic overload takes inLoading. TResult must be a class implementing
        /// IDocumentBase.
        /// </summary>
        TResult MakeDocument<TResult>(VarKey docId = null, object documentContext = null, bool waitContent = false, bool inLoading = false)
            where TResult : class, IDocumentBase;
    }
}
