/*
 * Editor document contract for a shape entity: it gives the entity being edited and the
 * sub-screens that edit it (Z, shape general, entity general, tags and a type-specific screen).
 */
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Editors;
using Belbeno.Oik.Modules.Map.Editors.SubScreens;

namespace Belbeno.Oik.Modules.Map.Interfaces;

internal interface IEntityEditor4Shape: IEditorDocument
{
    EditableEntity4Shape Data { get; }
    ZScreen ZScreen { get; }
    
    ShapeGeneralScreen ShapeGeneralScreen { get; }
    EntityGeneralScreen EntityGeneralScreen { get; }
    
    TagsScreen TagsScreen { get; }

    /// <summary>
    /// Typed as the base InnerScreen, so each shape type can supply its own screen.
    /// </summary>
    InnerScreen SpecificScreen { get; }
}
