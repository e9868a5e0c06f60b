using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Map.Interfaces
{
    // The contracts the map module's documents and editors export and are opened by
    // (RegularDocument DocumentType = typeof(...), the editor type an editable model names).

    public interface IMapVzDocument : IDocument { }

    public interface IMapDesigner : IDocument { }

    internal interface IAtomEditor : IEditorDocument { }

    internal interface IEntityEditor4Point : IEditorDocument { }

    internal interface IEntityEditor4Line : IEntityEditor4Shape { }

    internal interface IEntityEditor4Polyline : IEntityEditor4Shape { }

    internal interface IEntityEditor4Polygon : IEntityEditor4Shape { }

    internal interface IEntityEditor4Rectangle : IEntityEditor4Shape { }

    internal interface IEntityEditor4Ellipse : IEntityEditor4Shape { }
}
