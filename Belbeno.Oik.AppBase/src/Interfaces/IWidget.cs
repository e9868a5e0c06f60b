using AppBaseNs.DataPresentation;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    /// <summary>A light document placed on a bar, a canvas or a tile (ShellServices/LightDocument).</summary>
    public interface IWidget : IDocumentBase
    {
        bool IsDesignMode { get; set; }
        EventHandlerCollection DesignRefreshEvent { get; }
        Task<IList<VarKeyPresentation>> GetDocIdChoicesAsync();
        Task<bool> TryChangeDocIdAsync(VarKey newId, object documentContext = null);
        WidgetEditorModel TryGenerateEditorModel(DocumentRole role);
    }

    /// <summary>A document shown as a tile of a tiles workspace.</summary>
    public interface ITileDocument : IDocumentBase
    {
        void Serialize(System.Xml.XmlWriter writer);
    }

    /// <summary>Lets a model name its view type and context instead of the naming convention.</summary>
    public interface IViewLocatorAssistant
    {
        bool Enabled { get; }
        Type ViewType { get; }
        object ViewContext { get; }
    }

    /// <summary>Marks a document type the registration scan picks up.</summary>
    public interface IAutoDiscover
    {
    }
}
