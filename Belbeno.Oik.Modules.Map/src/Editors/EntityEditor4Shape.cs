/*
 * Shared base for the shape editors: it sets the size, swaps in EntityEditor4ShapeView and builds
 * the screens every shape has from TypedData. Subclasses call base.RegisterChildScreens first and
 * then register their own screen, which they expose through the virtual SpecificScreen (null
 * here). The z screen is created but not registered, and the tags screen is registered only when
 * MemoryLeakPatch.IsEnabled.
 */
using AppBaseNs;
using AppBaseNs.Interfaces;
using static AppBaseNs.JoFeature;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.Editors.SubScreens;
using Belbeno.Oik.Modules.Map.Model;
using Belbeno.Oik.Utils;
using Serilog;

namespace Belbeno.Oik.Modules.Map.Editors;

internal abstract class EntityEditor4Shape<TData> : AppBaseNs.Ui.Editors.EditorBase<TData>, IEntityEditor4Shape
    where TData : EditableEntity4Shape
{
    public ZScreen ZScreen { get; private set; }

    public ShapeGeneralScreen ShapeGeneralScreen { get; private set; }
    public EntityGeneralScreen EntityGeneralScreen { get; private set; }
    public TagsScreen TagsScreen { get; private set; }
    public virtual InnerScreen SpecificScreen => null;
    /// <summary>
    /// Exposes the typed data as the common shape type required by IEntityEditor4Shape.
    /// </summary>
    public EditableEntity4Shape Data => TypedData;

    protected EntityEditor4Shape()
    {
        // Subclass constructors run after this one and can replace these values.
        Width = 900;
        Height = 750;
    }
    protected override void OnBaseCreated()
    {
        base.OnBaseCreated();
        OverrideViewType(typeof(EntityEditor4ShapeView));
    }
    protected override void RegisterChildScreens()
    {
        var data = TypedData;
        ZScreen = new ZScreen()
        {
            Data = data
        };
        ShapeGeneralScreen = new ShapeGeneralScreen()
        {
            Data = data
        };
        RegisterChildScreen(ShapeGeneralScreen);
        EntityGeneralScreen = new EntityGeneralScreen()
        {
            Data = data
        };
        RegisterChildScreen(EntityGeneralScreen);
        TagsScreen = new TagsScreen()
        {
            Tags = data.TooltipTags,
            AddCommand = data.AddTagCommand
        };

        // When the flag is off, the tags screen still exists as a property but is not a registered
        // child.
        if (MemoryLeakPatch.IsEnabled)
            RegisterChildScreen(TagsScreen);
    }

}
